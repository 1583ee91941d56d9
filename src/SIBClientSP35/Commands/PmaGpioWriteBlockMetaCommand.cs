using IxviTec.Server.Commands;
using IxviTec.Client;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Meta command to write a block of values to GPIO
    /// </summary>
    public class PmaGpioWriteBlockMetaCommand : MetaCommand
    {
        /// <summary>
        /// Master board Port
        /// </summary>
        private MasterBoardPort masterBoardPort;

        /// <summary>
        /// GPIO mask
        /// </summary>
        private int mask;

        /// <summary>
        /// Values to write
        /// </summary>
        private short[] buffer;

        /// <summary>
        /// Starting position
        /// </summary>
        private int offset;

        /// <summary>
        /// number of values to write
        /// </summary>
        private int count;

        /// <summary>
        /// baud rate
        /// </summary>
        private int baudrate;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PmaGpioWriteBlockMetaCommand()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PmaGpioWriteBlockMetaCommand(MasterBoardPort masterBoardPort, int baudrate, int mask, short[] buffer, int offset, int count)
        {
            this.masterBoardPort = masterBoardPort;
            this.baudrate = baudrate;
            this.mask = mask;
            this.buffer = buffer;
            this.offset = offset;
            this.count = count;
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
            // Delay in microseconds per value: 1000000 / baudrate, so 9600 gives 104. A baudrate
            // of zero throws DivideByZeroException, and rates above 1000000 give a delay of 0.
            int delay = 1000000 / baudrate;
            int i;
            int k;

            i = this.offset;
            k = this.count;

            // Adds one write and one sleep per value, so the list ends up with 2 * count entries.
            // A count of zero or less adds nothing, and offset + count must stay within the buffer
            // or an IndexOutOfRangeException is thrown.
            while (k-- > 0)
            {
                // The short is widened with sign extension, but PmaGpioWriteMetaCommand only looks
                // at bits 0 to 9.
                this.SubCommands.Add(new PmaGpioWriteMetaCommand(this.masterBoardPort, this.mask, (int)(this.buffer[i++])));
                this.SubCommands.Add(new SleepCommand(delay));
            }
        }
    }
}
