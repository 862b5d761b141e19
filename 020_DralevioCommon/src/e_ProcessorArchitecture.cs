/*
 * Processor architecture codes stored as ushort. X64 and X86 are aliases of AMD64 and Intel, and
 * Unknown and Undefined sit at the top of the range.
 */
namespace Dralevio.Common
{
  public enum e_ProcessorArchitecture : ushort
  {
    Unknown = 0xFFFF,
    Undefined = 0xFFFE,
    Intel = 0,    
    MIPS = 1,
    Alpha = 2,
    PPC = 3,
    SHX = 4,
    ARM = 5,
    IA64 = 6,
    Alpha64 = 7,
    MSIL = 8,
    AMD64 = 9,
    IA32OnWin64 = 10,
    ARM64 = 12,
    
    X64 = AMD64,
    X86 = Intel,    
    MaxValue = 1,
  }
}
