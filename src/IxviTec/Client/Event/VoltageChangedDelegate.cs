/*
 * Handler signature for voltage changes, carrying the sender and a VoltageChangedEventArgs.
 */
namespace IxviTec.Client.Event
{
	public delegate void VoltageChangedDelegate(object sender, VoltageChangedEventArgs args);
}
