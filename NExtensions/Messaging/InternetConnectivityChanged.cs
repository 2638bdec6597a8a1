/*
 * A data-free message type; only its type identifies it.
 */
using NExtensions.Connectivity;


namespace NExtensions.Messaging
{
	public class InternetConnectivityChanged
	{
		public InternetConnectivityChanged()
		{ }
	}
}
