using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	/// <summary>
	/// Meta command to run the target until a breakpoint address.
	/// </summary>
	internal class RunUntilBreakpointMetaCommand : MetaCommand
    {
        /// <summary>
        /// Breaking address.
        /// </summary>
        private int address;

		/// <summary>
		/// Constructor.
		/// </summary>
		public RunUntilBreakpointMetaCommand(int address)
			: base(1)
		{
            this.address = address;
		}

		/// <summary>
		/// Interpret the command.
		/// </summary>
		protected override void InterpretCommand()
		{
		}

		/// <summary>
		/// Prepare the command.
		/// </summary>
		protected override void PrepareCommand()
		{
			byte[] writeBytes = new byte[3];
            writeBytes[0] = 0x18;
            // The breakpoint address goes out big-endian in 16 bits. For example, 0x1234 is sent
            // as 0x12 0x34.
            writeBytes[1] = (byte)((this.address >> 8) & 0xFF);
            writeBytes[2] = (byte)((this.address >> 0) & 0xFF);

			this.SubCommands[0] = new I2CWriteCommand(writeBytes);
		}
	}
}
