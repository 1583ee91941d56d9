using IxviTec.Client;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    public class PmaGpioReadBlockMetaCommand : MetaCommand
    {
        MasterBoardPort masterBoardPort;
        int count;
        int baudrate;

        public PmaGpioReadBlockMetaCommand() { }
        public PmaGpioReadBlockMetaCommand(MasterBoardPort masterBoardPort, int baudrate, int count)
        {
            this.masterBoardPort = masterBoardPort;
            this.baudrate = baudrate;
            this.count = count;
        }

        protected override void InterpretCommand()
        {
            // create the read buffer that wil be passed as the result
            short[] returnBuffer = new short[count];

            // copy the data from the sub command into the result buffer
            for (int i = 0; i < count; i ++)
            {
                // The subcommands alternate between read and sleep, so bit i's read is at index
                // 2i.
                returnBuffer[i] = (short)(int)((Command)SubCommands[i * 2]).ReturnValue;
            }
            
            // pass the result
            this.internalReturnValue = returnBuffer;
        }

        protected override void PrepareCommand()
        {
            int cnt;
            // One bit period is the delay, and baudrate must be nonzero.
            int bitCycleDelay = (1000000 / baudrate);

            // this logic will add blocks of [(ReadSub, SleepSub), (ReadSub, SleepSub), ...] for each bit

            // loop parameters
            cnt = count;

            // create a loop statement to clock the inputs in
            while (cnt-- > 0)
            {
                // [Input]
                // This command block will read the gpio state.
                SubCommands.Add(new PmaGpioReadMetaCommand(masterBoardPort));

                // [Wait]
                // It is neccessary to delay for a full baud clock cycle.
                SubCommands.Add(new IxviTec.Server.Commands.SleepCommand(bitCycleDelay));
            }
        }
    }
}
