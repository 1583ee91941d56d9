/*
 * Sends a single framed request carrying a 16-bit baudrate value, and throws unless the one
 * response is present and acknowledged.
 */
using System;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;
using IxviTec.Server.Connections;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class I2CBaudrateCommand : Command
	{
		public const int I2CBaudrateCommandCode = 0x6b;

		private int baudrate;

		public I2CBaudrateCommand(int baudrate) : base(1)
		{
            this.baudrate = baudrate;
		}

		protected override void InterpretCommand()
		{
			ResponseFrame response = (ResponseFrame)ResponseFrames[0];
			// A missing response frame is reported as a timeout, and any non-Ack status as a NAK.
			if (response == null) {
				throw new ApplicationException("Timeout occurred while sending 'I2C Baudrate' command.");
			} else if (response.Status != ResponseFrameStatus.Ack) {
				throw new ApplicationException("NAK received while sending a 'I2C Baudrate' command.");
			}
		}

		protected override void PrepareCommand()
		{
			byte[] requestData = new byte[2];
			// The value is sent high byte first, low 16 bits only. For example, 400 gives 0x01
			// 0x90, and 0x10000 would send 0x00 0x00.
			requestData[0] = (byte)((baudrate >> 8) & 0xff);
			requestData[1] = (byte)((baudrate >> 0) & 0xff);

			RequestFrame request = new RequestFrame();
			request.CommandCode = I2CBaudrateCommandCode;
			request.SetData(requestData);
			RequestFrames[0] = request;
		}
	}
}
