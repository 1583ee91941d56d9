/*
 * Sends one framed request whose only data byte is the I2CBusStatus value. It then requires an
 * acknowledged response, throwing on a missing frame or on any other status.
 */
using System;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;
using IxviTec.Server.Connections;
using IxviTec.Server.Commands;
using SIBInterfaceSP35;

namespace SIBClientSP35.Commands
{
	class I2CEnableCommand : Command
	{
		public const int I2CEnableCommandCode = 0x6a;
		
		private I2CBusStatus status;

		public I2CEnableCommand(I2CBusStatus status) : base(1)
		{
			this.status = status;
		}

		protected override void InterpretCommand()
		{
			ResponseFrame response = (ResponseFrame)ResponseFrames[0];
			// A null response slot is treated as a timeout.
			if (response == null)
			{
				throw new ApplicationException("Timeout occurred while sending 'I2C Enable' command.");
			}
			else if (response.Status != ResponseFrameStatus.Ack)
			{
				throw new ApplicationException("NAK received while sending a 'I2C Enable' command.");
			}
		}

		protected override void PrepareCommand()
		{
			byte[] requestData = new byte[1];
			// The enum is cast straight to a byte, so only its low 8 bits reach the frame.
			requestData[0] = (byte)status;

			RequestFrame request = new RequestFrame();
			request.CommandCode = I2CEnableCommandCode;
			request.SetData(requestData);

			RequestFrames[0] = request;
		}
	}
}
