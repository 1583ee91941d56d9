/*
 * Writes a slice of dataArray to flash as 32-byte line writes, one sub-command per line. The flash
 * address and the array offset advance together.
 */
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
	class FlashBlockWriteProgramMetaCommand : MetaCommand
	{
		private int address;
		private byte[] dataArray;
		private int offset;
		private int count;

		public FlashBlockWriteProgramMetaCommand(int address, byte[] dataArray, int offset, int count)
		{
			this.address = address;
			this.dataArray = dataArray;
			this.offset = offset;
			this.count = count;
		}

		protected override void InterpretCommand()
		{
		}

		protected override void PrepareCommand()
		{
			int count2 = count;
			int address2 = address;
			int offset2 = offset;
			while (count2 >= 32) {
				SubCommands.Add(new FlashLineWriteProgramMetaCommand(address2, dataArray, offset2, 32));
				address2 += 32;
				offset2 += 32;
				count2 -= 32;
			}
			// The last line carries only the remaining bytes. For example, count 70 from offset 0
			// gives lines of 32, 32 and 6 bytes at address, address + 32 and address + 64.
			if (count2 > 0) {
				SubCommands.Add(new FlashLineWriteProgramMetaCommand(address2, dataArray, offset2, count2));
			}
		}
	}
}
