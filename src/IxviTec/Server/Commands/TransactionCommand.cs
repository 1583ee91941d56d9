/*
 * Builds the single frame that opens or closes a transaction on the board, then checks that the
 * board acknowledged it.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
    /// <summary>
    /// Marks the begin or the end of a transaction's frames.
    /// </summary>
    internal class TransactionCommand : Command
    {
        private bool start;

        public TransactionCommand(bool start)
            : base(1)
        {
            this.start = start;
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

            // Slot 0 holds no ResponseFrame after a timeout. Any status other than Ack throws.
            if (responseFrame == null)
                throw new IxviTecException("A timeout occurred while sending a 'Transaction' command.");
            else if (responseFrame.Status != ResponseFrameStatus.Ack)
                throw new IxviTecException("Nak received while sending a 'Transaction' command.");
        }

        protected override void PrepareCommand()
        {
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = (short)CommandCode.Transaction;
            // The flag travels as one byte: 1 opens the transaction and 0 closes it.
            requestFrame.SetData(new byte[] { (byte)(start ? 1 : 0) });
            RequestFrames[0] = requestFrame;
        }
    }
}
