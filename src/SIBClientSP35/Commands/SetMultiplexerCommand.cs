/*
 * Sends command code 0xA1 with one data byte holding the multiplexer value, and only checks that
 * the reply is an acknowledgement.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
    internal class SetMultiplexerCommand : Command
    {
        // Command code for set multiplexer.
        public const int SetMultiplexerCommandCode = 0xA1;

        /// <summary>
        /// Backing field for MultiplexerValue; PrepareCommand reads it directly.
        /// </summary>
        private int multiplexerValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SetMultiplexerCommand(int multiplexerValue)
            : base(1)
        {
            this.MultiplexerValue = multiplexerValue;
        }

        #region Public properties.

        /// <summary>
        /// The public setter lets the value change after construction; the byte sent is whatever
        /// the field holds when PrepareCommand runs.
        /// </summary>
        public int MultiplexerValue
        {
            get { return multiplexerValue; }
            set { multiplexerValue = value; }
        }

        #endregion

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)this.ResponseFrames[0];
            // A null response means a timeout, and any status but Ack throws as a NAK. Ack sets no
            // return value.
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'Set Multiplexer' command.");
            }
            else
                switch ((ResponseFrameStatus)responseFrame.Status)
                {
                    case ResponseFrameStatus.Ack:
                        break;

                    default:
                        throw new ApplicationException("NAK received while sending a 'Set Multiplexer' command.");
                }
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            RequestFrame message = new RequestFrame();
            message.CommandCode = SetMultiplexerCommandCode;
            // The value is cast to byte, so only its low 8 bits are sent: 0x1FF sends 0xFF.
            message.SetData(new byte[] { (byte)(this.multiplexerValue) });
            this.RequestFrames[0] = message;
        }
    }
}
