using System;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;

namespace EWS
{
	// The half of TokenRefresher that the other file names but does not hold, written from its callers.
	internal partial class TokenRefresher
	{
		// Gets an access token for (appKey, mailbox); the token source lies outside this code.
		private readonly Func<ulong, string, string> m_acquireToken;

		public TokenRefresher(ExchangeService exchangeService, TimeSpan tokenExpirationSpan, string mailbox, ulong appKey, Func<ulong, string, string> acquireToken)
		{
			m_acquireToken = acquireToken;
			m_tokenData = new TokenData { exchangeService = exchangeService, tokenExpirationSpan = tokenExpirationSpan, mailbox = mailbox, lockObj = new object(), appKey = appKey, running = true };
		}

		/// <summary>Sets a fresh token on the service once per expiration span until stopped.</summary>
		private void ResetServiceToken(object tokenData)
		{
			var data = (TokenData)tokenData;
			for (;;)
			{
				using (new msclr.@lock(data.lockObj))
				{
					if (!data.running)
						return;
					data.exchangeService.Credentials = new OAuthCredentials(m_acquireToken(data.appKey, data.mailbox));
				}
				Thread.Sleep(data.tokenExpirationSpan);
			}
		}
	}
}
