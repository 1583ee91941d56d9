/*
 * Builds a one-byte command, 0xAA, for slave 0x36 that reads seven reply bytes after a 1200 µs
 * wait. CRC is generated on transmit and checked on receive; there are no parameters, so every
 * instance is identical.
 */
namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMMeasureTemperature : SP4xI2CCommand
    {
        public SP4xI2CCommandPMMeasureTemperature()
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 1;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xAA; // Cmd - MeasureTemperature
            _BytesToReceive = 7;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 1200;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = true;
        }
    }
}
