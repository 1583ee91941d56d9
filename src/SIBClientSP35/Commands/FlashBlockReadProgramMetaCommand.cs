/*
 * Reads a flash range as a series of 32-byte line reads, one sub-command per line. Their results
 * are joined into one array in sub-command order.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
	class FlashBlockReadProgramMetaCommand : MetaCommand
	{
		private int address;
		private int count;

		public FlashBlockReadProgramMetaCommand(int address, int count)
		{
			this.Address = address;
			this.Count = count;
		}

		public int Address
		{
			get { return address; }
			set { address = value; }
		}

		public int Count
		{
			get { return count; }
			set { count = value; }
		}

		protected override void InterpretCommand()
		{
			int subCommandCount = SubCommands.Count;
			// The result length is always a whole number of lines. A count of 70 gives three lines
			// and 96 bytes, and a count of 0 or less adds no sub-commands and gives an empty
			// array.
			byte[] result = new byte[subCommandCount * 32];

			for (int i = 0; i < subCommandCount; i++) {
				Buffer.BlockCopy((byte[])SubCommands[i].ReturnValue, 0, result, i * 32, 32);
			}

			internalReturnValue = result;
		}

		protected override void PrepareCommand()
		{
			int count2 = count;
			while (count2 >= 32) {
				SubCommands.Add(new FlashLineReadProgramMetaCommand(address));
				address += 32;
				count2 -= 32;
			}
			if (count2 > 0) {
				SubCommands.Add(new FlashLineReadProgramMetaCommand(address));
			}
		}
	}
}
