/*
 * Writes bytes over I2C with one framed request, where the address field chooses the frame type.
 * The one-argument constructor stores the write code there, which sends command 0x6C with the
 * buffer as it is. Any other address sends command 0x60 with the address byte placed before the
 * buffer.
 */
using System;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;
using IxviTec.Server.Connections;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class I2CWriteCommand : Command
	{
		public const int I2CWriteCommandCode = 0x6C;
		public const int GenericI2CWriteCommandCode = 0x60;

		private byte[] buffer;
		private int address;

		/// <summary>
		/// Address is set to I2CWriteCommandCode, which PrepareCommand reads as no explicit device
		/// address.
		/// </summary>
		public I2CWriteCommand(byte[] buffer)
            : this(I2CWriteCommandCode, buffer)
		{
            
		}

        public I2CWriteCommand(int address, byte[] buffer)
            : base(1)
        {
            this.address = address;
            this.buffer = buffer;
        }

		public byte[] Buffer
		{
			set
			{
				buffer = value;
			}
			get
			{
				return buffer;
			}
		}

        public int Address
        {
            set
            {
                address = value;
            }
            get
            {
                return address;
            }
        }

		protected override void InterpretCommand()
		{
			ResponseFrame response = (ResponseFrame)ResponseFrames[0];
			// Only an acknowledgement counts as success, and a missing frame is reported as a
			// timeout.
			if (response == null) {
				throw new ApplicationException("Timeout occurred while sending 'I2C Write' command.");
			} else if (response.Status != ResponseFrameStatus.Ack) {
				throw new ApplicationException("NAK received while sending a 'I2C Write' command.");
			}
		}

		protected override void PrepareCommand()
		{
            RequestFrame request;
            if (this.address == I2CWriteCommandCode)
            {
                request = new RequestFrame();
                request.CommandCode = I2CWriteCommandCode;
                request.SetData(buffer);
            }
            else
            {
                // The data is rebuilt one byte longer, and the address keeps only its low 8 bits.
                // For example, address 0x50 and buffer 0xA1 0xB2 give 0x50 0xA1 0xB2.
                byte[] requestData = new byte[buffer.Length + 1];
                requestData[0] = (byte)address;
                System.Buffer.BlockCopy(buffer, 0, requestData, 1, buffer.Length);
                request = new RequestFrame();
                request.CommandCode = GenericI2CWriteCommandCode;
                request.SetData(requestData);
            }
			
			RequestFrames[0] = request;
		}
	}
}
