/*
 * Builds one Start Program frame holding a 16-bit start address and an optional firmware image,
 * then checks the reply for an Ack.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
    /// <summary>
    /// Starts the board firmware at an address, optionally after loading an image.
    /// </summary>
    public class StartProgramCommand : Command
    {
        private int address;
        private byte[] data;

        /// <summary>
        /// Chains to the other constructor with an empty image, so the frame holds only the two
        /// address bytes.
        /// </summary>
        public StartProgramCommand(int address)
            : this(address, new byte[0])
        {
        }

        public StartProgramCommand(int address, byte[] data)
            : base(1)
        {
            this.address = address;
            this.data = data;
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

            // Esc and Nak replies both take the second branch.
            if (responseFrame == null)
                throw new IxviTecException("A timeout occurred while sending a 'Start Program' command.");
            else if (responseFrame.Status != ResponseFrameStatus.Ack)
                throw new IxviTecException("Nak received while sending a 'Start Program' command.");
        }

        protected override void PrepareCommand()
        {
            // The start address goes first as a big-endian 16-bit word, then the image.
            byte[] frameData = new byte[data.Length + 2];
            // Only the low 16 bits of the address are sent: 0x12345 becomes 23 45, and the 1 is
            // dropped.
            frameData[0] = (byte)(address >> 8);
            frameData[1] = (byte)address;
            // The image follows unchanged from offset 2, and its length sets the payload length: a
            // 100-byte image gives a 102-byte payload.
            data.CopyTo(frameData, 2);

            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = (short)CommandCode.StartProgram;
            requestFrame.SetData(frameData);
            RequestFrames[0] = requestFrame;
        }
    }
}
