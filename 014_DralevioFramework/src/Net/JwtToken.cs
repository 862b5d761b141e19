/*
 * Wraps a token string for data-contract serialization under the member name "token".
 */
using System.Runtime.Serialization;

namespace Dralevio.Framework.Net
{
  [DataContract]
  public sealed class JwtToken
  {
    private readonly string token;

    public JwtToken(string token)
    {
      this.token = token;
    }

    [DataMember(Name = "token")]
    public string Token => token;
  }
}
