/*
 * Toggles the masked GPIO lines high and then low, cycleCount times, by queuing
 * PmaGpioWriteMetaCommand and SleepCommand pairs. It passes no count to the base and appends
 * sub-commands with Add, four per cycle.
 */
using IxviTec.Client;
using IxviTec.Server.Commands;

namespace SIBClientSP35.Commands
{
    public class PmaGpioPulseMetaCommand : MetaCommand
    {
        MasterBoardPort masterBoardPort;
        int mask;
        int baudrate;
        int cycleCount;

        public PmaGpioPulseMetaCommand() 
        {
        }
        public PmaGpioPulseMetaCommand(MasterBoardPort masterBoardPort, int baudrate, int mask, int cycleCount)
        {
            this.masterBoardPort = masterBoardPort; 
            this.baudrate = baudrate; 
            this.mask = mask; 
            this.cycleCount = cycleCount;
        }

        protected override void InterpretCommand()
        {
        }

        protected override void PrepareCommand()
        {
            // Each half cycle sleeps 500000 / baudrate using integer division, so a baudrate of
            // 1000 gives 500; a baudrate of zero throws DivideByZeroException.
            int bitCycleDelay = (500000 / baudrate);

            // Runs exactly cycleCount times; zero or a negative count queues nothing.
            for (int i = cycleCount ; i-- > 0 ; )
            {
                // cycle HI
                SubCommands.Add(new PmaGpioWriteMetaCommand(masterBoardPort, mask, 0xFFFF));
                SubCommands.Add(new IxviTec.Server.Commands.SleepCommand(bitCycleDelay));
                
                // cycle LO
                SubCommands.Add(new PmaGpioWriteMetaCommand(masterBoardPort, mask, 0x0000));
                SubCommands.Add(new IxviTec.Server.Commands.SleepCommand(bitCycleDelay));
            }
        }
    }
}
