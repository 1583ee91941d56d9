/*
 * Handler signature for slave-mode data receipt, carrying a SlaveModeDataReceivedEventArgs.
 */
namespace SIBInterfaceSP35
{
	public delegate void SlaveModeDataReceivedHandler(object sender, SlaveModeDataReceivedEventArgs args);
}
