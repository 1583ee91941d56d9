/*
 * Handler signature for GPIO pin changes, carrying the sender and an IOPinEventArgs.
 */
namespace IxviTec.Client.Event
{
	public delegate void GpioPinChangedDelegate(object sender, IOPinEventArgs args);
}
