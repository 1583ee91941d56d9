/*
 * Handler signature for push button changes, carrying the sender and a PushButtonEventArgs.
 */
namespace IxviTec.Client.Event
{
	public delegate void PushButtonChangedDelegate(object sender, PushButtonEventArgs args);
}
