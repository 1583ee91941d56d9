/*
 * Configures slave mode with an address sent in one framed request, and throws unless the response
 * is present and acknowledged.
 */
using System;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;
using IxviTec.Server.Connections;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class I2CSlaveModeConfigureCommand : Command
	{
		public const int I2CSlaveModeConfigureCommandCode = 0x6E;

		private int address;

		public I2CSlaveModeConfigureCommand(int address) : base(1)
		{
			this.address = address;
		}

		protected override void InterpretCommand()
		{
			ResponseFrame response = (ResponseFrame)ResponseFrames[0];
			if (response == null) {
				throw new ApplicationException("Timeout occurred while sending 'I2C Slave Mode Configure' command.");
			} else if (response.Status != ResponseFrameStatus.Ack) {
				throw new ApplicationException("NAK received while sending a 'I2C Slave Mode Configure' command.");
			}
		}

		protected override void PrepareCommand()
		{
			byte[] requestData;
			// Addresses up to 255 go out as one byte, and larger ones as two bytes, high byte
			// first. For example, 0x50 gives 0x50 and 0x1A5 gives 0x01 0xA5. Negative values take
			// the one-byte branch and keep their low 8 bits.
			if (address > 255) {
				requestData = new byte[2];
				requestData[0] = (byte)((address >> 8) & 0xff);
				requestData[1] = (byte)((address >> 0) & 0xff);
			} else {
				requestData = new byte[1];
				requestData[0] = (byte)address;
			}

			RequestFrame request = new RequestFrame();
			request.CommandCode = I2CSlaveModeConfigureCommandCode;
			request.SetData(requestData);
			RequestFrames[0] = request;
		}
	}
}
