/*
 * Splits a flash range into 32-byte test-mode line reads, passing isReduced on to each one. It
 * then joins the first 32 bytes of each line's reply, in sub-command order, into a single array.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
	class FlashBlockReadTestMetaCommand : MetaCommand
	{
		private int address;
		private int count;
        private bool isReduced;

		public FlashBlockReadTestMetaCommand(int address, int count, bool isReduced)
		{
			this.Address = address;
			this.Count = count;
            this.IsReduced = isReduced;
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

        public bool IsReduced
        {
            get { return isReduced; }
            set { isReduced = value; }
        }

		protected override void InterpretCommand()
		{
			int subCommandCount = SubCommands.Count;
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
				SubCommands.Add(new FlashLineReadTestMetaCommand(address, isReduced));
				address += 32;
				count2 -= 32;
			}
			// A remainder under 32 still costs a whole line read. For example, a count of 40 gives
			// two reads, at address and at address + 32, and a 64-byte result.
			if (count2 > 0) {
				SubCommands.Add(new FlashLineReadTestMetaCommand(address, isReduced));
			}
		}
	}
}
