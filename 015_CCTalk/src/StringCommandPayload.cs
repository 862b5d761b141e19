using System.Text;

namespace CCTalk
{
    /// <summary>
    /// Sends Value as ASCII bytes; non-ASCII characters become '?' and a null Value throws.
    /// </summary>
    public class StringCommandPayload : ICommandPayload
    {
        public string Value;

        public byte[] AsBytes()
        {
            return Encoding.ASCII.GetBytes(Value);
        }
    }
}
