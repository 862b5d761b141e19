/*
 * Wraps a money value as a command payload whose bytes come from the value's own buffer.
 */
namespace CCTalk.Commands.SmartHopper
{
    public class MoneyPayload : ICommandPayload
    {
        public MoneyInfoBase Money { get; }
        
        public MoneyPayload(MoneyInfoBase money) => Money = money;
        
        public byte[] AsBytes() => Money.GetBuffer();
    }
}
