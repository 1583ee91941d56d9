using System;
using IxviTec.Client.Eeprom;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Event data for a push button that went up or down.
    /// </summary>
    [Serializable()]
    public class PushButtonEventArgs : EventArgs {
        PushButtonEntry pushButton;

        public PushButtonEventArgs(PushButtonEntry pushButton) {
            this.pushButton = pushButton;
        }

        public PushButtonEntry PushButton {
            get { return pushButton; }
        }
    }
}
