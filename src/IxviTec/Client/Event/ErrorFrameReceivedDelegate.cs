/*
 * Handler signature for error frame events, carrying the sender and an ErrorFrameEventArgs.
 */
namespace IxviTec.Client.Event
{
	public delegate void ErrorFrameReceivedDelegate(object sender, ErrorFrameEventArgs args);
}
