using System;

namespace IxviTec.Client.Event {

    /// <summary>
    /// Receives the master board manager's events across the remoting boundary. The manager calls
    /// the Fire methods by name on thread-pool threads.
    /// </summary>
    public class MasterBoardManagerListener : MarshalByRefObject {
        public event MasterBoardChangedDelegate MasterBoardConnected;

        public event MasterBoardChangedDelegate MasterBoardDisconnected;

        public void FireMasterBoardConnected(object sender, MasterBoardChangedEventArgs args) {
            MasterBoardConnected?.Invoke(sender, args);
        }

        public void FireMasterBoardDisconnected(object sender, MasterBoardChangedEventArgs args) {
            MasterBoardDisconnected?.Invoke(sender, args);
        }

        public override object InitializeLifetimeService() {
            return null;
        }
    }
}
