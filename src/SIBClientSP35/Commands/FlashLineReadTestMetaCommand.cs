/*
 * Reads one flash line in test mode by writing an address request, pausing, and reading 32 bytes.
 * No CRC check is made on the reply.
 */
using IxviTec.Server.Commands;
using IxviTec.Server.CommGate;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
	class FlashLineReadTestMetaCommand : MetaCommand
	{
		private int address;
        private bool isReduced;

		public FlashLineReadTestMetaCommand(int address, bool isReduced) : base(3)
		{
			this.Address = address;
            this.IsReduced = isReduced;
		}

		public int Address
		{
			get { return address; }
			set { address = value; }
		}

        public bool IsReduced
        {
            get { return this.isReduced; }
            set { this.isReduced = value; }
        }

		protected override void InterpretCommand()
		{
			// Just return whatever the target sent back to us.
			internalReturnValue = (byte[])SubCommands[2].ReturnValue;
		}

		protected override void PrepareCommand()
		{
            byte[] flashReadRequest;
            // The reduced request is the bare 16-bit address, while the full request puts 0x36 in
            // front of it. For example, address 0x1240 gives 0x12 0x40 or 0x36 0x12 0x40.
            if (this.isReduced)
            {
                flashReadRequest = new byte[2];
                flashReadRequest[0] = (byte)((address >> 8) & 0xff);
                flashReadRequest[1] = (byte)((address >> 0) & 0xff);
            }
            else
            {
                flashReadRequest = new byte[3];
                flashReadRequest[0] = 0x36;
                flashReadRequest[1] = (byte)((address >> 8) & 0xff);
                flashReadRequest[2] = (byte)((address >> 0) & 0xff);
            }

			SubCommands[0] = new I2CWriteCommand(flashReadRequest);
			SubCommands[1] = new SleepCommand(300);
			// Exactly 32 bytes are read, which matches the 32-byte step the block read uses when
			// it joins the lines.
			SubCommands[2] = new I2CReadCommand(32);
		}
	}
}
