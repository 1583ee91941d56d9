/*
 * Handler signature for Vadj error flag changes, carrying the sender and a VoltageSourceEventArgs.
 */
namespace IxviTec.Client.Event
{
	public delegate void VadjErrorFlagChangedDelegate(object sender, VoltageSourceEventArgs args);
}
