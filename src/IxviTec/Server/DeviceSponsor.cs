/*
 * Acts as a remoting lease sponsor for a DeviceBase. It renews the lease for two minutes while the
 * device is live and gives one last renewal after the device reports Disposed, then returns zero.
 */
using System;

using System.Runtime.Remoting.Lifetime;

namespace IxviTec.Server
{
    internal class DeviceSponsor : ISponsor
    {
        private DeviceBase device;
        /// <summary>
        /// Starts true so the first renewal after disposal still gets the default time. It is
        /// cleared then, so later calls return zero.
        /// </summary>
        private bool firstCallAfterClose;

        public DeviceSponsor(DeviceBase device)
        {
            this.device = device;
            this.firstCallAfterClose = true;
        }

        public TimeSpan Renewal(ILease lease)
        {
            TimeSpan timeSpan = TimeSpan.Zero;

            if (device.Disposed)
            {
                if (firstCallAfterClose)
                {
                    firstCallAfterClose = false;
                    timeSpan = DefaultRenewalTime;
                }
            }
            else
            {
                timeSpan = DefaultRenewalTime;
            }

            return timeSpan;
        }

        private TimeSpan DefaultRenewalTime
        {
            get
            {
                return TimeSpan.FromMinutes(2);
            }
        }
    }
}
