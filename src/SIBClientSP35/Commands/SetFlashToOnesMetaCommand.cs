using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	/// <summary>
	/// Meta command to set the flash to all ones.
	/// </summary>
	internal class SetFlashToOnesMetaCommand : MetaCommand
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public SetFlashToOnesMetaCommand()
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
			writeBytes[0] = 0x12;

			this.SubCommands[0] = new I2CWriteCommand(writeBytes);
			// A 6000 wait after the fill command. Nothing is read back.
			this.SubCommands[1] = new SleepCommand(6000);
		}
	}
}
