/*
 * Turns the system's network-availability notifications into one static NetworkError event, raised
 * with a null sender and null arguments only when the network becomes unavailable.
 */
using System;
using System.Net.NetworkInformation;

namespace Galdebex.Updater
{
    public class NetworkMonitor
    {
        public static event EventHandler NetworkError;
        static NetworkMonitor()
        {
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        private static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (!e.IsAvailable)
            {
                if (NetworkError != null)
                {
                    NetworkError(null, null);
                }
            }
        }
    }
}
