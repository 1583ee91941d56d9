/*
 * Handler signature for slave-mode read requests, carrying a SlaveModeReadRequestedEventArgs.
 */
namespace SIBInterfaceSP35
{
	public delegate void SlaveModeReadRequestedHandler(object sender, SlaveModeReadRequestedEventArgs args);
}
