/*
 * Sends one reset request under command code 0xA2 carrying an operation mode and a scan test
 * setting, and accepts only an acknowledged reply. Both values sit in settable properties, so they
 * can be changed after construction, up until PrepareCommand reads them. InterpretCommand throws
 * when no response frame arrived or when it is not an acknowledgement.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using System.Threading;
using SIBInterfaceSP35;

namespace SIBClientSP35.Commands
{
    class PMA5110ResetCommand :Command
    {
        public const int PMA5110ResetCommandCode = 0xA2;

        private OperationMode mode;
        public OperationMode Mode
        {
            get { return this.mode; }
            set { this.mode = value; }
        }

        private ScanTest scanTest;
        public ScanTest ScanTest
        {
            get { return this.scanTest; }
            set { this.scanTest = value; }
        }

        public PMA5110ResetCommand(OperationMode mode, ScanTest scanTest) : base(1) { Mode = mode; ScanTest = scanTest; }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)ResponseFrames[0];

            if (responseFrame == null)
            {
                throw new System.ApplicationException("Timeout occurred while sending 'Reset PMA5110' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new System.ApplicationException("NAK received while sending a 'Reset PMA5110' command.");
            }
        }

        protected override void PrepareCommand()
        {
            RequestFrame requestFrame;
            // The payload is two bytes: byte 0 is Mode and byte 1 is ScanTest, each cast to byte
            // so only its low eight bits are sent.
            byte[] writeBuffer = new byte[2] { (byte)Mode, (byte)ScanTest };
            requestFrame = new RequestFrame();
            requestFrame.CommandCode = PMA5110ResetCommandCode;
            requestFrame.SetData(writeBuffer);

            this.RequestFrames[0] = requestFrame;
        }
    }
}
