/*
 * Writes a four-byte erase request over I2C, follows it with a pause, and reports 0 without
 * reading anything back.
 */
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;

namespace SIBClientSP35.Commands
{
	class EraseSectorsProgramMetaCommand : MetaCommand
	{
		private int sectors;

		public EraseSectorsProgramMetaCommand(int sectors) : base(2)
		{
			this.sectors = sectors;
		}

		protected override void InterpretCommand()
		{
			internalReturnValue = 0;// Nothing to interpret. 
		}

		protected override void PrepareCommand()
		{
			byte[] eraseSectorsRequest = new byte[4];
			eraseSectorsRequest[0] = 0xa2;
			eraseSectorsRequest[1] = (byte)sectors;
			// The CRC covers only the code byte and the sector byte, and it is appended high byte
			// first.
			uint crc = CrcUtil.CalculateCrc(eraseSectorsRequest, 2);
			eraseSectorsRequest[2] = (byte)((crc >> 8) & 0xff);
			eraseSectorsRequest[3] = (byte)((crc >> 0) & 0xff);

			SubCommands[0] = new I2CWriteCommand(eraseSectorsRequest);
			SubCommands[1] = new SleepCommand(200000);
		}
	}
}
