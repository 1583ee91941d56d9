/*
 * Writes a two-byte request (0x18 and the sector value cut to one byte), then pauses. No reply is
 * read, and the return value is always -1.
 */
using IxviTec.Server.Communication;
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class CheckErasedTestMetaCommand : MetaCommand
	{
		private int sectors;

		public CheckErasedTestMetaCommand(int sectors) : base(2)
		{
            this.sectors = sectors;
		}

		protected override void InterpretCommand()
		{
			internalReturnValue = -1;
		}

		protected override void PrepareCommand()
		{
			byte[] request = new byte[2];
			request[0] = 0x18;
			request[1] = (byte)sectors;
			SubCommands[0] = new I2CWriteCommand(request);
			SubCommands[1] = new SleepCommand(50000);
		}
	}
}
