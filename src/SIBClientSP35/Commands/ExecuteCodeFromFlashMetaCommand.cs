/*
 * Sends the single byte 0x1b as one I2C write and reads nothing back, so no return value is set.
 */
using IxviTec.Server.CommGate;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
	class ExecuteCodeFromFlashMetaCommand : MetaCommand
	{
		public ExecuteCodeFromFlashMetaCommand()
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
			request[0] = 0x1b;
			SubCommands[0] = new I2CWriteCommand(request);
		}
	}
}
