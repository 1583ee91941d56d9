using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	/// <summary>
	/// I2C command to write the Program Counter.
	/// </summary>
	internal class SetPcMetaCommand : MetaCommand
	{
		/// <summary>
		/// Program Counter value.
		/// </summary>
		private int pc;

		/// <summary>
		/// Constructor.
		/// </summary>
		public SetPcMetaCommand(int pc)
			: base(1)
		{
			this.pc = pc;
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
			writeBytes[0] = 0x0C;
			// The program counter goes out big-endian in 16 bits, and higher bits are dropped.
			writeBytes[1] = (byte)((this.pc >> 8) & 0xFF);
			writeBytes[2] = (byte)((this.pc >> 0) & 0xFF);

			this.SubCommands[0] = new I2CWriteCommand(writeBytes);
		}
	}
}
