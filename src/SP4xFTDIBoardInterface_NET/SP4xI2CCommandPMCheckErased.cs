/*
 * Builds a two-byte command for slave 0x36 made of command byte 0xA5 and a caller-chosen sector
 * selector. It expects a three-byte reply and has CRC generation and checking both enabled.
 */
namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMCheckErased : SP4xI2CCommand
    {
        public SP4xI2CCommandPMCheckErased(byte SectorSel)
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 2;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xA5; // Cmd - PMCheckErased
            // SectorSel is copied unchecked, so any byte value from 0 to 255 is accepted.
            _TransmitBuffer[1] = SectorSel;
            _BytesToReceive = 3;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 75000;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = true;
        }
    }
}
