/*
 * Reads a number of bytes over I2C through one framed request and returns them as a byte array.
 * The address field selects the frame type. The one-argument constructor stores the read code
 * there, which sends command 0x6D with just the count. Any other address sends command 0x61 with
 * the address and the count.
 */
using System;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;
using IxviTec.Server.Connections;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class I2CReadCommand : Command
	{
		public const int I2CReadCommandCode = 0x6D;
		public const int GenericI2CReadCommandCode = 0x61;

		private int count;
		private int address;

		/// <summary>
		/// Address defaults to I2CReadCommandCode, which PrepareCommand treats as meaning no
		/// explicit device address.
		/// </summary>
		public I2CReadCommand(int count) : this(I2CReadCommandCode, count)
		{
            
		}

        public I2CReadCommand(int address, int count)
            : base(1)
        {
            this.count = count;
            this.address = address;
        }

		public int Count
		{
			set
			{
				count = value;
			}
			get
			{
				return count;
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
			if (response == null) {
				throw new ApplicationException("Timeout occurred while sending 'I2C Read' command.");
			} else if (response.Status == ResponseFrameStatus.Ack) {
				byte[] result = response.GetData();
				// The reply must be exactly count bytes long. A shorter or longer reply is an
				// error, not a partial result.
				if (result.Length != count) {
					throw new ApplicationException("Error while sending a 'I2C Read' command.");
				}
				internalReturnValue = result;
			} else {
				throw new ApplicationException("NAK received while sending a 'I2C Read' command.");
			}
		}

		protected override void PrepareCommand()
		{
            RequestFrame request;
            if (this.address == I2CReadCommandCode)
            {
                byte[] requestData = new byte[1];
                requestData[0] = (byte)count;
                request = new RequestFrame();
                request.CommandCode = I2CReadCommandCode;
                request.SetData(requestData);
            }
            else
            {
                byte[] requestData = new byte[2];
                // Address and count each go out as a single byte, keeping their low 8 bits. For
                // example, address 0x50 and count 4 give 0x50 0x04.
                requestData[0] = (byte)address;
                requestData[1] = (byte)count;
                request = new RequestFrame();
                request.CommandCode = GenericI2CReadCommandCode;
                request.SetData(requestData);
            }
			
			RequestFrames[0] = request;
		}
	}
}
