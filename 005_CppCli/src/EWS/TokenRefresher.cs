/*
 * Runs a background thread that keeps an Exchange service token refreshed using one shared
 * TokenData object. Disposing clears that object's running flag and aborts the thread while
 * holding its lock object.
 */
using System;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;

namespace EWS
{
	internal class TokenData
	{
		public ExchangeService exchangeService;
		public TimeSpan tokenExpirationSpan;
		public string mailbox;
		public object lockObj;
		public ulong appKey;
		public bool running;
	}

	internal partial class TokenRefresher : IDisposable
	{
		private Thread m_refresherThread;
		private TokenData m_tokenData;

		private void StopRefreshing()
		{
			using (new msclr.@lock(m_tokenData.lockObj))
			{
				m_tokenData.running = false;
				m_refresherThread.Abort();
			}
		}

		public void StartRunning()
		{
			m_refresherThread = new Thread(new ParameterizedThreadStart(ResetServiceToken));
			// The thread receives this same TokenData instance, so the flag that StopRefreshing
			// clears is the one the thread reads.
			m_refresherThread.Start(m_tokenData);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				StopRefreshing();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
