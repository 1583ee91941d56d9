/*
 * Sends the one-byte request 0x21 as a single I2C write. Nothing is read back, and
 * InterpretCommand sets no return value.
 */
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class ExecuteMemoryMappedSfrMetaCommand : MetaCommand
	{
		public ExecuteMemoryMappedSfrMetaCommand()
			: base(1)
		{			
		}

		protected override void InterpretCommand()
		{
            // Nothing to do here
        }

		protected override void PrepareCommand()
		{
			byte[] request = new byte[1];
			request[0] = 0x21;
			SubCommands[0] = new I2CWriteCommand(request);
		}
	}
}
