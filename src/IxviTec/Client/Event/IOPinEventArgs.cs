using System;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Event data for a GPIO port whose value changed under the event mask.
    /// </summary>
    [Serializable()]
    public class IOPinEventArgs : EventArgs {
        GpioPort port;
        int portValue;

        public IOPinEventArgs(GpioPort port, int portValue) {
            this.port = port;
            this.portValue = portValue;
        }

        public GpioPort Port {
            get { return port; }
        }

        public int PortValue {
            get { return portValue; }
        }
    }
}
