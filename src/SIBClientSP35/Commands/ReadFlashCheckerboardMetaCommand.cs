using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	/// <summary>
	/// Meta command to run the flash checkerboard read.
	/// </summary>
	internal class ReadFlashCheckerboardMetaCommand : MetaCommand
	{
        /// <summary>
        /// Inversion selection.
        /// </summary>
        private SIBInterfaceSP35.InversionSelection inv;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReadFlashCheckerboardMetaCommand(SIBInterfaceSP35.InversionSelection inv)
            : base(2)
        {
            this.inv = inv;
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
			// Opcode 0x0F followed by the inversion enum value, which is truncated to a byte.
			byte[] writeBytes = new byte[2];
			writeBytes[0] = (byte)0x0F;

            // Inversion selection
            writeBytes[1] = (byte)inv;

			this.SubCommands[0] = new I2CWriteCommand(writeBytes);
			// A fixed wait of 80000 (80 ms if SleepCommand takes microseconds, as the reset timing
			// comments suggest). Nothing is read back, so the result has to be fetched by a
			// separate command.
			this.SubCommands[1] = new SleepCommand(80000);
		}
	}
}
