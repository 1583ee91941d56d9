/*
 * Builds one Sleep request frame that carries a wait time, then checks that the board acknowledged
 * it once the reply is in.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
    /// <summary>
    /// Makes the board wait, in microseconds, before it runs the next frame.
    /// </summary>
    public class SleepCommand : Command
    {
        /// <summary>
        /// Sent as four bytes, so the whole int range fits; a negative value goes out as its
        /// two's-complement bytes.
        /// </summary>
        private int duration;

        public SleepCommand(int duration)
            : base(1)
        {
            this.duration = duration;
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

            // A missing reply at slot 0, or one that is not a ResponseFrame, is reported as a
            // timeout. Any status other than Ack, Esc included, is reported as a Nak.
            if (responseFrame == null)
                throw new IxviTecException("A timeout occurred while sending a 'Sleep' command.");
            else if (responseFrame.Status != ResponseFrameStatus.Ack)
                throw new IxviTecException("Nak received while sending a 'Sleep' command.");
        }

        protected override void PrepareCommand()
        {
            // The duration is sent as a big-endian 32-bit word.
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = (short)CommandCode.Sleep;
            // For example, 1000 microseconds gives 00 00 03 E8.
            requestFrame.SetData(new byte[] {
                (byte)(duration >> 24), (byte)(duration >> 16), (byte)(duration >> 8), (byte)duration });
            RequestFrames[0] = requestFrame;
        }
    }
}
