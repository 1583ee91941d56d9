/*
 * Handler signature for unrecognised events, carrying the sender and an
 * UnknownMasterBoardEventArgs.
 */
namespace IxviTec.Client.Event
{
	public delegate void UnknownEventReceivedDelegate(object sender, UnknownMasterBoardEventArgs args);
}
