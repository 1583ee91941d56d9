using System;
using System.Windows.Forms;

namespace IxviTec.Server.Util {
    /// <summary>
    /// This class extends the default <see cref="NativeWindow"/> to add a event to get notified
    /// when a USB device has been changed.
    /// </summary>
    class MessageFilter : NativeWindow {
        /// <summary>
        /// Occurs when a USB device has been added or removed to/from the system.
        /// </summary>
        public event EventHandler DevicesChanged;

        /// <summary>
        /// Processes window messages and raises <see cref="DevicesChanged"/> when the OS
        /// reports a change of the attached devices.
        /// </summary>
        protected override void WndProc(ref Message m) {
            // Default processing runs first, so subscribers react only after the window has
            // handled the message.
            base.WndProc(ref m);

            // Filter only WM_DEVICECHANGE messages
            if (m.Msg == 0x219) {
                // And this constants as described in MSDN documentation, points out the system
                // hardware has changed (either connected or disconnected)
                if (m.WParam == (IntPtr)0x7 || m.WParam == (IntPtr)0x8000 || m.WParam == (IntPtr)0x8004)
                    OnDevicesChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the <see cref="DevicesChanged"/> event.
        /// </summary>
        protected virtual void OnDevicesChanged(EventArgs args) {
            // Copying the delegate first keeps a subscriber that unsubscribes on another thread
            // from making the call hit null.
            EventHandler e = DevicesChanged;
            if (e != null)
                e(this, args);
        }
    }
}
