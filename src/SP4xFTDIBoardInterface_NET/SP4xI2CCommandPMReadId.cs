/*
 * Builds a one-byte command, 0xAC, for slave 0x36 that reads eight reply bytes after a 170 µs
 * wait. CRC is generated on transmit and checked on receive, and the constructor takes no
 * parameters.
 */
namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMReadId : SP4xI2CCommand
    {
        public SP4xI2CCommandPMReadId()
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 1;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xAC; // Cmd - ReadUCSId
            _BytesToReceive = 8;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 170;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = true;
        }
    }
}
