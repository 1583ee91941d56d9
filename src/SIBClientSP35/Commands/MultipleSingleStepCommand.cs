/*
 * Sends a list of up to 26 breakpoints to the board as one request under command code 0xB3 and
 * accepts only an acknowledged reply. PrepareCommand sorts the breakpoints, then builds a 53-byte
 * payload: a flag byte from usePmaFix followed by 26 two-byte slots. InterpretCommand throws when
 * the response frame is missing or is not an acknowledgement.
 */
using System;
using IxviTec.Server.Commands;

using IxviTec.Server.Communication;
using System.Threading;
using IxviTec.Client;

namespace SIBClientSP35.Commands
{
    class MultipleSingleStepCommand :Command
    {
        public const int MultipleSingleStepCommandCode = 0xB3;

        /// <summary>
        /// Array.Sort sorts this array in place, so the caller's array passed to the constructor or
        /// setter ends up in order; a null array makes Array.Sort throw.
        /// </summary>
        private int[] breakpoints;
        public int[] Breakpoints
        {
            get { return this.breakpoints; }
            set { this.breakpoints = value; }
        }

        private bool usePmaFix;
        public bool UsePmaFix
        {
            get { return this.usePmaFix; }
            set { this.usePmaFix = value; }
        }

        public MultipleSingleStepCommand(int[] breakpoints, bool usePmaFix)
            : base(1)                                                   
        {
            this.Breakpoints = breakpoints;
            this.usePmaFix = usePmaFix;
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)ResponseFrames[0];

            if (responseFrame == null)
            {
                throw new System.ApplicationException("Timeout occurred while sending 'Multiple Singlestep' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new System.ApplicationException("NAK received while sending a 'Multiple Singlestep' command.");
            }
        }

        protected override void PrepareCommand()
        {
            //sort the breakpoints
            Array.Sort(breakpoints);

            RequestFrame requestFrame;

            //The datasize is 26x2=52+1 = 53
            byte[] writeBuffer = new byte[(52 + 1)];

            // Byte 0 is 1 when usePmaFix is set, else 0.
            writeBuffer[0] = usePmaFix? (byte)0x1 : (byte)0x0;
            for (int i = 0; i < 26; i++)
            {
                //A maximum number of 26 breakpoints are supported
                //Breakpoints startig with the first breakpoint not being used have a fixed manufacturing binary value of 0xFFFF 
                int manufacturingValue;

                // Slots past the end of the array are filled with 0xFFFF, and breakpoints beyond
                // the 26th are not sent. With {0x0200, 0x0010}, sorting puts 0x0010 first, so the
                // payload after the flag starts 00 10 02 00 FF FF.
                if (i >= breakpoints.Length)
                {
                    manufacturingValue = 0xFFFF;
                }
                else
                {
                    int breakpointPMB = breakpoints[i];
                    manufacturingValue = breakpointPMB;
                }

                // Slot i occupies bytes 2i+1 and 2i+2, high byte first; only the low 16 bits of
                // each breakpoint are kept.
                writeBuffer[i * 2 + 1] = (byte)((manufacturingValue >> 8) & 0xFF);
                writeBuffer[i * 2 + 1 + 1] = (byte)(manufacturingValue & 0xFF);
            }

            requestFrame = new RequestFrame();
            requestFrame.CommandCode = MultipleSingleStepCommandCode;
            requestFrame.SetData(writeBuffer);

            this.RequestFrames[0] = requestFrame;
        }
    }
}
