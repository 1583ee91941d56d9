/*
 * Sends a bare request frame with command code 0xD1 and turns the acknowledged reply into a 16-bit
 * counter value. PrepareCommand fills RequestFrames[0]. InterpretCommand then reads
 * ResponseFrames[0] and throws on a timeout, a NAK, or a reply that is not two bytes long.
 */
using System;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;

namespace SIBClientSP35.Commands
{
    /// <summary>
    /// Read PP2 Counter Command.
    /// </summary>
    internal class ReadPp2CounterCommand : Command
    {
        /// <summary>
        /// Read PP2 Counter command code.
        /// </summary>
        public const int ReadPp2CounterCommandCode = 0xD1;
            
        /// <summary>
        /// Constructor.
        /// </summary>
        public ReadPp2CounterCommand()
            : base(1)
        {
        }

        /// <summary>
        /// Interpret the command.
        /// </summary>
        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = (ResponseFrame)this.ResponseFrames[0];
            // A null response frame is treated as a timeout.
            if (responseFrame == null)
            {
                throw new ApplicationException("Timeout occurred while sending 'Read PP2 Counter' command.");
            }
            else switch ((ResponseFrameStatus)responseFrame.Status)
                {
                    case ResponseFrameStatus.Ack:
                        byte[] result = responseFrame.GetData();
                        // Exactly two data bytes are accepted; any other length, including none,
                        // throws.
                        if (result.Length != 2)
                        {
                            throw new ApplicationException("Error while sending a 'Read PP2 Counter' command.");
                        }
                        else
                        {
                            // The first byte is the high byte, so data {0x01, 0x2C} gives 300.
                            this.internalReturnValue = ((result[0] << 8) | result[1]);
                        }
                        break;

                    // Every status other than Ack is reported as a NAK.
                    default:
                        throw new ApplicationException("NAK received while sending a 'Read PP2 Counter' command.");
                }
        }

        /// <summary>
        /// Prepare the command.
        /// </summary>
        protected override void PrepareCommand()
        {
            // No data is set; the command code alone forms the request.
            RequestFrame message = new RequestFrame();
            message.CommandCode = ReadPp2CounterCommandCode;
            this.RequestFrames[0] = message;
        }
    }
}
