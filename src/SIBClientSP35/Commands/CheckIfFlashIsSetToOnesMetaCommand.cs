/*
 * Sends the one-byte request 0x15 as an I2C write and then pauses. Nothing is read back, and
 * InterpretCommand sets no return value.
 */
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class CheckIfFlashIsSetToOnesMetaCommand : MetaCommand
	{
		public CheckIfFlashIsSetToOnesMetaCommand()
			: base(2)
		{			
		}

		protected override void InterpretCommand()
		{
            // Nothing to do here
        }

		protected override void PrepareCommand()
		{
			byte[] request = new byte[1];
			request[0] = 0x15;
			SubCommands[0] = new I2CWriteCommand(request);
			SubCommands[1] = new SleepCommand(65000);
		}
	}
}
