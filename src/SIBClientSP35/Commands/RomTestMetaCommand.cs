using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	/// <summary>
	/// Meta command to run the ROM test.
	/// </summary>
	internal class RomTestMetaCommand : MetaCommand
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public RomTestMetaCommand()
			: base(2)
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
			// Opcode 0x03 followed by a 40000 wait. Nothing is read back.
			writeBytes[0] = 0x03;

			this.SubCommands[0] = new I2CWriteCommand(writeBytes);
			this.SubCommands[1] = new SleepCommand(40000);
		}
	}
}
