/*
 * Sends byte 0xA4 with a CRC over I2C, reads three bytes back, checks their CRC and decodes the
 * first byte into a Status object.
 */
using System;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	/// <summary>
	/// I2C command to read the status.
	/// </summary>
	internal class ReadStatusMetaCommand : MetaCommand
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ReadStatusMetaCommand()
			: base(2)
		{
		}

		/// <summary>
		/// Interpret the command.
		/// </summary>
		protected override void InterpretCommand()
		{
			byte[] response = (byte[])((Command)(this.SubCommands[1])).ReturnValue;
            // The low 16 bits of the CRC over all three received bytes must be zero. Only byte 0
            // carries status fields.
            if ((CrcUtil.CalculateCrc(response, 3) & 0xFFFF) != 0)
            {
                throw new ApplicationException("CRC sent by target in function ReadStatus is incorrect!");
            }

            SIBInterfaceSP35.Status status = new SIBInterfaceSP35.Status();

            // Example: 0x35 gives CrcFail true, LengthExecError false, ErrorCount 1 and
            // CommandCount 3.
            status.CrcFail = ((response[0] & 0x01) == 0x01);
            status.LengthExecError = ((response[0] & 0x02) == 0x02);
            status.ErrorCount = ((response[0] >> 2) & 0x03);
            status.CommandCount = ((response[0] >> 4) & 0x0F);

			this.internalReturnValue = status;
		}

		/// <summary>
		/// Prepare the command.
		/// </summary>
		protected override void PrepareCommand()
		{
			byte[] writeBytes = new byte[3];
			writeBytes[0] = 0xA4;

			// The CRC covers only the command byte and is appended high byte first.
			UInt32 crc = CrcUtil.CalculateCrc(writeBytes, 1);
			writeBytes[1] = (byte)((crc >> 8) & 0xFF);
			writeBytes[2] = (byte)((crc >> 0) & 0xFF);

			this.SubCommands[0] = new I2CWriteCommand(writeBytes);
			this.SubCommands[1] = new I2CReadCommand(3);
		}
	}
}
