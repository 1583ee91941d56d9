/*
 * Relays device notifications to subscribers: breakpoints, I2C and SPI slave-mode read requests
 * and received data, and UART data. Each public Fire method passes sender and arguments unchanged
 * to a protected virtual On method, which raises the matching event. A subclass can override an On
 * method to filter or extend a notification while callers still go through Fire.
 */
using IxviTec.Client.Event;

namespace SIBInterfaceSP35
{
	public class PmaListener : DeviceListener
	{
		public event BreakpointReachedHandler BreakpointReached;
		
		public event SlaveModeReadRequestedHandler I2CSlaveModeReadRequested;
		
		public event SlaveModeDataReceivedHandler I2CSlaveModeDataReceived;

		public event SlaveModeReadRequestedHandler SPISlaveModeReadRequested;
		
		public event SlaveModeDataReceivedHandler SPISlaveModeDataReceived;

		public event UartDataReceivedHandler UartDataReceived;



		/// <summary>
		/// This is the entry point for code that detects the condition; it adds nothing to the
		/// arguments.
		/// </summary>
		public void FireBreakpointReached(object sender, BreakpointReachedEventArgs args)
		{
			OnBreakpointReached(sender, args);
		}

		public void FireI2CSlaveModeReadRequested(object sender, SlaveModeReadRequestedEventArgs args)
		{
			OnI2CSlaveModeReadRequested(sender, args);
		}

		public void FireI2CSlaveModeDataReceived(object sender, SlaveModeDataReceivedEventArgs args)
		{
			OnI2CSlaveModeDataReceived(sender, args);
		}

		public void FireSPISlaveModeReadRequested(object sender, SlaveModeReadRequestedEventArgs args)
		{
			OnSPISlaveModeReadRequested(sender, args);
		}

		public void FireSPISlaveModeDataReceived(object sender, SlaveModeDataReceivedEventArgs args)
		{
			OnSPISlaveModeDataReceived(sender, args);
		}

		public void FireUartDataReceived(object sender, UartDataReceivedEventArgs args)
		{
			OnUartDataReceived(sender, args);
		}



		protected virtual void OnBreakpointReached(object sender, BreakpointReachedEventArgs args)
		{
			// The null-conditional invoke reads the event field once, so with no subscribers
			// nothing happens and nothing throws. Every On method below works the same way.
			BreakpointReached?.Invoke(sender, args);
		}

		protected virtual void OnI2CSlaveModeReadRequested(object sender, SlaveModeReadRequestedEventArgs args)
		{
			I2CSlaveModeReadRequested?.Invoke(sender, args);
		}

		protected virtual void OnI2CSlaveModeDataReceived(object sender, SlaveModeDataReceivedEventArgs args)
		{
			I2CSlaveModeDataReceived?.Invoke(sender, args);
		}

		protected virtual void OnSPISlaveModeReadRequested(object sender, SlaveModeReadRequestedEventArgs args)
		{
			SPISlaveModeReadRequested?.Invoke(sender, args);
		}

		protected virtual void OnSPISlaveModeDataReceived(object sender, SlaveModeDataReceivedEventArgs args)
		{
			SPISlaveModeDataReceived?.Invoke(sender, args);
		}

		protected virtual void OnUartDataReceived(object sender, UartDataReceivedEventArgs args)
		{
			UartDataReceived?.Invoke(sender, args);
		}
	
	}
}
