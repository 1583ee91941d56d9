/*
 * Splits a write into test-mode line writes of at most 32 bytes. Each one covers the next part of
 * dataArray at the next flash address, and nothing is returned.
 */
using IxviTec.Server.Communication;
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class FlashBlockWriteTestMetaCommand : MetaCommand
	{
		private int address;
		private byte[] dataArray;
		private int offset;
		private int count;

		public FlashBlockWriteTestMetaCommand(int address, byte[] dataArray, int offset, int count)
		{
            this.address = address;
            this.dataArray = dataArray;
            this.offset = offset;
            this.count = count;
		}

		protected override void InterpretCommand()
		{
            // Nothing to do here
        }

		protected override void PrepareCommand()
		{
			// The loop works on local copies, so the stored address, offset and count keep the
			// values given to the constructor.
			int count2 = this.count;
			int address2 = this.address;
			int offset2 = this.offset;
			while (count2 >= 32) {
				SubCommands.Add(new FlashLineWriteTestMetaCommand(address2, dataArray, offset2, 32));
				address2 += 32;
				offset2 += 32;
				count2 -= 32;
			}
			// A count of zero or below adds no sub-commands at all.
			if (count2 > 0) {
				SubCommands.Add(new FlashLineWriteTestMetaCommand(address2, dataArray, offset2, count2));
			}
		}
	}
}
