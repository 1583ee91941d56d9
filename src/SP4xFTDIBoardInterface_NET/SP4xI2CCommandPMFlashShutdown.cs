/*
 * Builds a one-byte command, 0xAD, for slave 0x36 with no reply and no delays, and with CRC
 * generation on for the transmit byte. It takes no parameters, so every instance is identical.
 */
namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMFlashShutdown : SP4xI2CCommand
    {
        public SP4xI2CCommandPMFlashShutdown()
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 1;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xAD; // Cmd - PMFlashShutdown
            _BytesToReceive = 0;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 0;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = false;
        }
    }
}
