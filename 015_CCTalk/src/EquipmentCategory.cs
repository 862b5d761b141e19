/*
 * Categories of equipment, with Unknown as the zero default value.
 */
namespace CCTalk
{
  public enum EquipmentCategory
  {
    Unknown,
    CoinAcceptor,
    Payout,
    BillValidator,
    Reel,
    CardReader,
    Display,
    Keypad,
    Dongle,
    Meter,
    Power,
    Printer,
    RNG
  }
}
