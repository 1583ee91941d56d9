namespace SIBInterfaceSP35
{
	/// <summary>
	/// Raised when UART data is received.
	/// </summary>
	public delegate void UartDataReceivedHandler(object sender, UartDataReceivedEventArgs args);
}
