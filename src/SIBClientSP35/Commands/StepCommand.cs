/*
 * Sends one 0xB2 request frame with a single flag byte and succeeds only if the device answers
 * with an Ack.
 */
namespace SIBClientSP35.Commands
{
    using System;
    using IxviTec.Server.Commands;
    using IxviTec.Server.Communication;

    /// <summary>
    /// The responsibility of this class is to encapsulate
    /// instances of 'Step' command.
    /// </summary>
    internal class StepCommand : Command
    {
        public const int StepCommandCode = 0xB2;
        /// <summary>
        /// Chosen at construction and fixed afterwards; sent as 1 when true and 0 when false.
        /// </summary>
        bool usePmaFix;

        /// <summary>
        /// Initializes a new instance of the StepCommand class.
        /// </summary>
        public StepCommand(bool usePmaFix)
            : base(1)
        {
            this.usePmaFix = usePmaFix;
        }

        #region Command implementation
        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)(ResponseFrames[0]);
            // A null first response frame is reported as a timeout and any status other than Ack
            // as a NAK; both throw ApplicationException.
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'Step' command.");
            }

            if (responseFrame.Status != ResponseFrameStatus.Ack)
            {
                throw new ApplicationException("NAK received while sending a 'Step' command.");
            }
        }

        protected override void PrepareCommand()
        {
            // A fresh frame is built on each call and stored in slot 0 of RequestFrames.
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = StepCommandCode;
            // The payload is always exactly one byte.
            byte[] temp = new byte[1];
            temp[0] = (byte)(usePmaFix ? 1 : 0);
            requestFrame.SetData(temp);
            RequestFrames[0] = requestFrame;
        }
        #endregion Command implementation
    }
}
