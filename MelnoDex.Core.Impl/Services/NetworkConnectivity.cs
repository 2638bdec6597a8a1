/*
 * Polls a public connectivity-check URL on a timer and keeps a flag other services read, sending
 * InternetConnectivityChanged through the registered IMessenger whenever the flag flips.
 */
using System;
using System.Net;
using System.Windows.Threading;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using NExtensions.Messaging;
using GalaSoft.MvvmLight.Messaging;

namespace MelnoDex.Core.Impl.Services
{
	[Singleton]
	public class NetworkConnectivity : INetworkConnectivity
	{
		private const int TIMER_PERIOD = 4;
		private DispatcherTimer pingTimer;
		private bool hasInternetAccess;

		public bool HasInternetAccess 
		{
			get { return hasInternetAccess; }
			set
			{
				if (hasInternetAccess != value)
				{
					// A change is stored only while an IMessenger is registered, so every stored
					// change is announced; before that, the flag keeps its old value.
					if (!IoC.IsRegistered<IMessenger>())
						return;

					hasInternetAccess = value;
					IoC.Get<IMessenger>().Send(new InternetConnectivityChanged());
				}
			}
		}

		public void Start()
		{
			hasInternetAccess = true; // Initial assumption
			pingTimer = new DispatcherTimer();
			pingTimer.Tick += PingNcsi;
			pingTimer.Interval = TimeSpan.FromSeconds(TIMER_PERIOD);
			pingTimer.Start();
		}

		private async void PingNcsi(object sender, EventArgs e)
		{
			// The timer is paused during the request and restarted in finally, so pings never
			// overlap and each starts four seconds after the last ends.
			if (pingTimer.IsEnabled)
				pingTimer.Stop();

			var client = new WebClient();

			try
			{
				try
				{
					var result = await client.DownloadStringTaskAsync(new Uri("http://www.msftncsi.com/ncsi.txt?id=" + Guid.NewGuid()));
					this.HasInternetAccess = result == "Microsoft NCSI";
				}
				catch (Exception)
				{
					this.HasInternetAccess = false;
				}
			}
			finally
			{
				pingTimer.Start();
			}
		}
	}
}
