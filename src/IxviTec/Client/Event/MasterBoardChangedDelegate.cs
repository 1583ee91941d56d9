/*
 * Handler signature for master board changes, carrying the sender and a
 * MasterBoardChangedEventArgs.
 */
namespace IxviTec.Client.Event
{
	public delegate void MasterBoardChangedDelegate(object sender, MasterBoardChangedEventArgs args);
}
