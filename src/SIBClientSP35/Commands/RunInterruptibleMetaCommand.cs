using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	/// <summary>
	/// Meta command to run the target in interruptible mode.
	/// </summary>
	internal class RunInterruptibleMetaCommand : MetaCommand
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public RunInterruptibleMetaCommand()
			: base(1)
		{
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
			byte[] writeBytes = new byte[1];
			// A single opcode write with no reply. After this the target runs until it is halted
			// by other means.
			writeBytes[0] = 0x15;

			this.SubCommands[0] = new I2CWriteCommand(writeBytes);
		}
	}
}
