/*
 * Builds a one-byte command, 0xA6, for slave 0x36 that reads three reply bytes after a 100 µs
 * wait. CRC is generated on transmit and checked on receive, and the constructor takes no
 * parameters.
 */
namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMReadStatus : SP4xI2CCommand
    {
        public SP4xI2CCommandPMReadStatus()
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 1;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xA6; // Cmd - ReadUCSStatus
            _BytesToReceive = 3;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 100;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = true;
        }
    }
}
