using System;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Receives a device's events across the remoting boundary. The device calls the Fire methods
    /// by name on thread-pool threads.
    /// </summary>
    public class DeviceListener : MarshalByRefObject {
        public event VoltageChangedDelegate VoltageChanged;

        public void FireVoltageChanged(object sender, VoltageChangedEventArgs args) {
            VoltageChanged?.Invoke(sender, args);
        }

        public override object InitializeLifetimeService() {
            return null;
        }
    }
}
