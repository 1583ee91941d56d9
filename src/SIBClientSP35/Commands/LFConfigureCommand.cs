/*
 * Sends one LF configuration request to the board and accepts only an acknowledged reply. The
 * constructor stores the configuration, PrepareCommand packs it into a ten-byte payload under
 * command code 0xD8, and InterpretCommand checks the single response frame, throwing when it is
 * missing or not an acknowledgement.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using System.Threading;
using SIBInterfaceSP35;

namespace SIBClientSP35.Commands
{
    class LFConfigureCommand : Command
    {
        public const int LFConfigureCommandCode = 0xD8;
        /// <summary>
        /// Read only in PrepareCommand, so a null configuration surfaces there as a
        /// NullReferenceException rather than in the constructor.
        /// </summary>
        private LFConfiguration configuration;

        public LFConfigureCommand(LFConfiguration configuration) : base (1) 
        { 
            this.configuration = configuration;
        }

        protected override void InterpretCommand()
        {
            // Slot 0 is the one frame requested through base(1); a null entry here is reported as
            // a timeout.
            ResponseFrame responseFrame = (ResponseFrame)ResponseFrames[0];

            if (responseFrame == null)
            {
                throw new System.ApplicationException("Timeout occurred while sending 'SPI Configure' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new System.ApplicationException("NAK received while sending a 'SPI Configure' command.");
            }
        }

        protected override void PrepareCommand()
        {
            RequestFrame requestFrame;

            // Layout: bytes 0-3 hold DataRate and bytes 4-7 hold DutyCycle, each most significant
            // byte first, then one byte each for DutyCycleType and ValidBits. For a DataRate of
            // 0x1F40 the first four bytes are 00 00 1F 40.
            byte[] arr = new byte[10];
            arr[0] = (byte)(configuration.DataRate >> 24 & 0xFF);
            arr[1] = (byte)(configuration.DataRate >> 16 & 0xFF);
            arr[2] = (byte)(configuration.DataRate >> 8 & 0xFF);
            arr[3] = (byte)(configuration.DataRate & 0xFF);
            arr[4] = (byte)(configuration.DutyCycle >> 24 & 0xFF);
            arr[5] = (byte)(configuration.DutyCycle >> 16 & 0xFF);
            arr[6] = (byte)(configuration.DutyCycle >> 8 & 0xFF);
            arr[7] = (byte)(configuration.DutyCycle & 0xFF);
            // Only the low eight bits of DutyCycleType and ValidBits survive the byte casts.
            arr[8] = (byte)configuration.DutyCycleType;
            arr[9] = (byte)configuration.ValidBits;
            
            requestFrame = new RequestFrame();
            requestFrame.CommandCode = LFConfigureCommandCode;
            requestFrame.SetData(arr);

            RequestFrames[0] = requestFrame;

        }
    }
}
