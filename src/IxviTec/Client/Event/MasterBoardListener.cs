/*
 * Turns a master board's remote callbacks into local .NET events. Each Fire method raises its
 * matching event with the sender and arguments unchanged, and does nothing when no handler is
 * attached.
 */
using System;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Receives a master board's events across the remoting boundary. The board calls the Fire
    /// methods by name on thread-pool threads.
    /// </summary>
    public class MasterBoardListener : MarshalByRefObject {
        /// <summary>
        /// Each event pairs with one Fire method below. The board calls those methods by name, so
        /// renaming one stops delivery of that event.
        /// </summary>
        public event SubboardChangedDelegate SubboardConnected;
        public event SubboardChangedDelegate SubboardDisconnected;
        public event EventHandler MasterBoardStatusChanged;
        public event PushButtonChangedDelegate PushButtonUp;
        public event PushButtonChangedDelegate PushButtonDown;
        public event VadjErrorFlagChangedDelegate VadjErrorFlagUp;
        public event VadjErrorFlagChangedDelegate VadjErrorFlagDown;
        public event GpioPinChangedDelegate GpioPinValueChanged;
        public event UnknownEventReceivedDelegate UnknownEventOccurred;
        public event ErrorFrameReceivedDelegate ErrorFrameReceived;
        public event VoltageChangedDelegate VoltageChanged;

        public void FireSubboardConnected(object sender, SubboardChangedEventArgs args) {
            // The null-conditional invoke reads the delegate once. A handler removed on another
            // thread between the check and the call therefore cannot cause a
            // NullReferenceException.
            SubboardConnected?.Invoke(sender, args);
        }

        public void FireSubboardDisconnected(object sender, SubboardChangedEventArgs args) {
            SubboardDisconnected?.Invoke(sender, args);
        }

        public void FireMasterBoardStatusChanged(object sender, EventArgs args) {
            MasterBoardStatusChanged?.Invoke(sender, args);
        }

        public void FirePushButtonUp(object sender, PushButtonEventArgs args) {
            PushButtonUp?.Invoke(sender, args);
        }

        public void FirePushButtonDown(object sender, PushButtonEventArgs args) {
            PushButtonDown?.Invoke(sender, args);
        }

        public void FireVadjErrorFlagUp(object sender, VoltageSourceEventArgs args) {
            VadjErrorFlagUp?.Invoke(sender, args);
        }

        public void FireVadjErrorFlagDown(object sender, VoltageSourceEventArgs args) {
            VadjErrorFlagDown?.Invoke(sender, args);
        }

        public void FireGpioPinValueChanged(object sender, IOPinEventArgs args) {
            GpioPinValueChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// An exception thrown by a handler skips the handlers after it and leaves the Fire method,
        /// reaching the remote caller.
        /// </summary>
        public void FireUnknownEventOccurred(object sender, UnknownMasterBoardEventArgs args) {
            UnknownEventOccurred?.Invoke(sender, args);
        }

        public void FireErrorFrameReceived(object sender, ErrorFrameEventArgs args) {
            ErrorFrameReceived?.Invoke(sender, args);
        }

        public void FireVoltageChanged(object sender, VoltageChangedEventArgs args) {
            VoltageChanged?.Invoke(sender, args);
        }

        /// <summary>
        /// Returning null gives this remoting object an infinite lease. The listener then stays
        /// reachable for as long as the board holds it, instead of being disconnected when a
        /// default lease runs out.
        /// </summary>
        public override object InitializeLifetimeService() {
            return null;
        }
    }
}
