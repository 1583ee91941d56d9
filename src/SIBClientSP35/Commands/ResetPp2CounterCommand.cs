/*
 * Sends a bare request frame with command code 0xD0 and only checks that it was acknowledged; no
 * return value is set. PrepareCommand fills RequestFrames[0], and InterpretCommand inspects
 * ResponseFrames[0] after the exchange.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Reset PP2 Counter Command.
    /// </summary>
    internal class ResetPp2CounterCommand : Command
    {
        /// <summary>
        /// Reset PP2 Counter command code.
        /// </summary>
        public const int ResetPp2CounterCommandCode = 0xD0;
            
        /// <summary>
        /// Constructor.
        /// </summary>
        public ResetPp2CounterCommand()
            : base(1)
        {
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)this.ResponseFrames[0];
            // A null response frame means no reply arrived and is reported as a timeout.
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'Reset PP2 Counter' command.");
            }
            else switch ((ResponseFrameStatus)responseFrame.Status)
                {
                    // Ack is the only status that passes; the reset carries no reply data to read.
                    case ResponseFrameStatus.Ack:
                        break;

                    // Any other status throws, so a caller sees the failure as an
                    // ApplicationException.
                    default:
                        throw new ApplicationException("NAK received while sending a 'Reset PP2 Counter' command.");
                }
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            RequestFrame message = new RequestFrame();
            message.CommandCode = ResetPp2CounterCommandCode;
            this.RequestFrames[0] = message;
        }
    }
}
