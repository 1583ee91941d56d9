using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	/// <summary>
	/// Meta command to run the flash diagonal read.
	/// </summary>
	internal class ReadFlashDiagMetaCommand : MetaCommand
	{
        /// <summary>
        /// Diagonal selection.
        /// </summary>
        private SIBInterfaceSP35.Diagonal diag;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ReadFlashDiagMetaCommand(SIBInterfaceSP35.Diagonal diag)
            : base(2)
        {
            this.diag = diag;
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
			// Opcode 0x09 followed by the diagonal enum value, which is truncated to a byte.
			byte[] writeBytes = new byte[2];
			writeBytes[0] = (byte)0x09;

            // Diagonal selection
            writeBytes[1] = (byte)diag;

			this.SubCommands[0] = new I2CWriteCommand(writeBytes);
            // A fixed 40000 wait that lets the diagonal read finish. There is no readback.
            this.SubCommands[1] = new SleepCommand(40000);
		}
	}
}
