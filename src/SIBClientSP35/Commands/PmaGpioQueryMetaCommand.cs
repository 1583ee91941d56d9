using IxviTec.Client;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    public class PmaGpioQueryMetaCommand : MetaCommand
    {
        MasterBoardPort masterBoardPort;
        int mask;
        int baudrate;
        short[] buffer;
        int offset, count;

        public PmaGpioQueryMetaCommand() { }
        public PmaGpioQueryMetaCommand(MasterBoardPort masterBoardPort, int baudrate, int mask, short[] buffer, int offset, int count)
        {
            this.masterBoardPort = masterBoardPort;
            this.baudrate = baudrate;
            this.mask = mask;
            this.buffer = buffer;
            this.offset = offset;
            this.count = count;
        }

        protected override void InterpretCommand()
        {
            // create the read buffer that wil be passed as the result
            short[] returnBuffer = new short[count];

            // copy the data from the sub command into the result buffer
            for (int i = 0; i < count; i++)
            {
                // Each bit takes up three subcommands, so its read is at index 3i+2.
                returnBuffer[i] = (short)(int)((Command)SubCommands[i * 3 + 2]).ReturnValue;
            }
            
            // pass the result
            this.internalReturnValue = returnBuffer;
        }

        protected override void PrepareCommand()
        {
            int offs, cnt;
            // A full bit period is 1000000/baudrate; for baudrate 1000 that is 1000. Zero baudrate
            // throws.
            int bitCycleDelay = (1000000 / baudrate);

            // this logic will add blocks of [WriteSub, SleepSub, ReadSub] for each bit

            // loop parameters
            offs = offset;
            cnt = count;

            // create a loop statement to set the output bits and clock them out (in the transmit)
            // and clock the inputs back in (in the receive)
            while (cnt-- > 0)
            {   
                // [Output]
                // This command block will write a bit to the gpios.
                SubCommands.Add(new PmaGpioWriteMetaCommand(masterBoardPort, mask, (int)buffer[offs++]));

                // [Wait]
                // The write is immediate, so it is neccessary to delay for a full baud clock cycle.
                SubCommands.Add(new IxviTec.Server.Commands.SleepCommand(bitCycleDelay));

                // [Input]
                // This command block will read the gpio state.
                SubCommands.Add(new PmaGpioReadMetaCommand(masterBoardPort));
            }
        }
    }
}
