// Stands in for the Exchange web-services client library (not served by the package registry):
// only the service object and the OAuth credentials that the token refresher sets on it.
namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ExchangeCredentials { }

    public sealed class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token) { Token = token; }

        public string Token { get; private set; }
    }

    public class ExchangeService
    {
        public ExchangeCredentials Credentials { get; set; }
    }
}
