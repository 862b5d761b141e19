/*
 * Processor type codes stored as uint, each a distinct number, with Unknown at the uint maximum
 * 0xFFFFFFFF. No member is zero, so default(e_ProcessorType) has no name.
 */
namespace Dralevio.Common
{
  public enum e_ProcessorType : uint
  {
    Intel_386 = 386,
    Intel_486 = 486,
    Intel_PENTIUM = 586,
    Intel_IA64 = 2200,
    AMD_X8664 = 8664,
    MIPS_R4000 = 4000,
    Alpha_21064 = 21064,
    PPC_601 = 601,
    PPC_603 = 603,
    PPC_604 = 604,
    PPC_620 = 620,
    Hitachi_SH3 = 10003,
    Hitachi_SH3E = 10004,
    Hitachi_SH4 = 10005,
    Motorola_821 = 821,
    SHx_SH3 = 103,
    SHx_SH4 = 104,
    StrongARM = 2577,
    ARM720 = 1824,
    ARM820 = 2080,
    ARM920 = 2336,
    ARM_7TDMI = 70001,
    Unknown = 0xFFFFFFFF,
  }
}
