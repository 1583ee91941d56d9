using System;

namespace SIBInterfaceSP35
{
	/// <summary>
	/// Defines the structure that STORES THE ARGUMENT FOR UART'S DATA RECEIVED EVENT
	/// </summary>
	[Serializable]
	public class UartDataReceivedEventArgs : System.EventArgs
	{
		private byte[] data;

		/// <summary>
		/// CONSTRUCTOR THAT ASSIGNS THE GIVEN DATA TO THE PRIVATE DATA MEMBER
		/// </summary>
		/// <param name="data"></param>
		public UartDataReceivedEventArgs(byte[] data)
		{
			// The array is kept by reference, so the caller's later changes to it show through
			// GetData.
			this.data = data;
		}	

		/// <summary>
		/// RETURNS THE PRIVATE DATA KEPT BY THE INSTANCE
		/// </summary>
		/// <returns></returns>
		public byte[] GetData()
		{
			// Each call returns a new copy, so callers cannot alter the stored bytes; a null array
			// gives null.
			if (data != null) { return (byte[])this.data.Clone(); }
			return null;  // NO DATA WAS RECEIVED
		}

	}
}
