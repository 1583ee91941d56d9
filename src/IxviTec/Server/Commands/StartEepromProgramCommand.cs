/*
 * Builds one request frame that tells the board to start the image at an EEPROM address. A missing
 * or unacknowledged reply becomes an IxviTecException.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
    /// <summary>
    /// Starts a firmware image stored in the board EEPROM.
    /// </summary>
    public class StartEepromProgramCommand : Command
    {
        private int eepromAddress;

        public StartEepromProgramCommand(int eepromAddress)
            : base(1)
        {
            this.eepromAddress = eepromAddress;
        }

        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

            // The reply slot is empty, or holds another type, on a timeout. An Esc status is
            // handled the same as a Nak.
            if (responseFrame == null)
                throw new IxviTecException("A timeout occurred while sending a 'Start EEPROM Program' command.");
            else if (responseFrame.Status != ResponseFrameStatus.Ack)
                throw new IxviTecException("Nak received while sending a 'Start EEPROM Program' command.");
        }

        protected override void PrepareCommand()
        {
            // The EEPROM address is sent as a big-endian 32-bit word.
            RequestFrame requestFrame = new RequestFrame();
            requestFrame.CommandCode = (short)CommandCode.StartEepromProgram;
            // For example, address 0x00012000 is sent as 00 01 20 00; each cast keeps only the low
            // byte of its shift.
            requestFrame.SetData(new byte[] {
                (byte)(eepromAddress >> 24), (byte)(eepromAddress >> 16), (byte)(eepromAddress >> 8), (byte)eepromAddress });
            RequestFrames[0] = requestFrame;
        }
    }
}
