/*
 * Sends a slice of a caller's buffer as the data of one framed request, and requires an
 * acknowledged response.
 */
using System;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;
using IxviTec.Server.Connections;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class I2CSlaveStoreDataCommand : Command
	{
		public const int I2CSlaveStoreDataCommandCode = 0x6F;

		private byte[] buffer;

		public I2CSlaveStoreDataCommand(byte[] buffer, int offset, int count) : base(1)
		{
			// A partial slice is copied into a new array. When offset is 0 and count equals the
			// full length, the caller's own array is kept, so changes made to it before
			// PrepareCommand runs are what gets sent. A null buffer throws here on buffer.Length.
			if ((offset != 0) || (count != buffer.Length)) {
				this.buffer = new byte[count];
				Buffer.BlockCopy(buffer, offset, this.buffer, 0, count);
			} else {
				this.buffer = buffer;
			}
		}

		protected override void InterpretCommand()
		{
			ResponseFrame response = (ResponseFrame)ResponseFrames[0];
			if (response == null) {
				throw new ApplicationException("Timeout occurred while sending 'I2C Slave Store Data' command.");
			} else if (response.Status != ResponseFrameStatus.Ack) {
				throw new ApplicationException("NAK received while sending a 'I2C Slave Store Data' command.");
			}
		}

		protected override void PrepareCommand()
		{
			RequestFrame request = new RequestFrame();
			request.CommandCode = I2CSlaveStoreDataCommandCode;
			request.SetData(buffer);
			RequestFrames[0] = request;
		}
	}
}
