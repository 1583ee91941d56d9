/*
 * Builds a one-byte command, 0xA3, for slave 0x36 that expects no reply and uses no delays. CRC
 * generation is on for the transmit byte, and every instance is identical.
 */
namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMSetUCSLock : SP4xI2CCommand
    {
        public SP4xI2CCommandPMSetUCSLock()
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 1;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xA3; // Cmd - PMSetUCSLock
            _BytesToReceive = 0;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 0;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = false;
        }
    }
}
