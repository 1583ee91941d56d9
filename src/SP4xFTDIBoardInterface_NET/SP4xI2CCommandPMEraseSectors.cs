/*
 * Builds the sector-erase command for slave 0x36: command byte 0xA4 plus a caller-chosen sector
 * selector. No reply is read, and CRC generation is on for the transmit bytes.
 */
namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMEraseSectors : SP4xI2CCommand
    {
        public SP4xI2CCommandPMEraseSectors(byte SectorSel)
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 2;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xA4; // Cmd - PMEraseSector
            _TransmitBuffer[1] = SectorSel;
            _BytesToReceive = 0;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 0;
            // Only the after-command delay is nonzero here; 100000 µs equals 100 ms.
            _DelayAfterCommandUs = 100000; // Note: delay in Microseconds for done status in EEPROM!

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = false;
        }
    }
}
