using System;
using IxviTec.Client.Eeprom;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Event data for a voltage source that was set; 0 means switched off, 0xFFFF switched on at
    /// its present level.
    /// </summary>
    [Serializable()]
    public class VoltageChangedEventArgs : EventArgs {
        VoltageSourceEntry voltageSource;
        int value;

        public VoltageChangedEventArgs(VoltageSourceEntry voltageSource, int value) {
            this.voltageSource = voltageSource;
            this.value = value;
        }

        public VoltageSourceEntry VoltageSource {
            get { return voltageSource; }
        }

        public int Value {
            get { return value; }
        }
    }
}
