/*
 * Event data that carries one voltage-source entry to event handlers; the entry is set once in the
 * constructor and is only read afterwards.
 */
using System;

namespace IxviTec.Client.Event {

    [Serializable()]
    public class VoltageSourceEventArgs : EventArgs {
        IxviTec.Client.Eeprom.VoltageSourceEntry   voltageSource;

        public VoltageSourceEventArgs(IxviTec.Client.Eeprom.VoltageSourceEntry voltageSource) {
            // No null check is made, so a null entry is stored and returned by VoltageSource as
            // is.
            this.voltageSource = voltageSource;

        } //VoltageSourceEventArgs (IxviTec.Client.VoltageSourceEntry)

        public IxviTec.Client.Eeprom.VoltageSourceEntry   VoltageSource {
            get {
                return voltageSource;

            } //VoltageSource (get)

        } //VoltageSource

    } //class VoltageSourceEventArgs

} //IxviTec.Client.Event
