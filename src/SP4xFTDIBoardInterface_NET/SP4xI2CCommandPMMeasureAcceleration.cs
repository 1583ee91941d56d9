using System;

namespace SP4xFTDIBoardInterface_NET
{
    /// <summary>
    /// Config is split into the two bytes after the opcode; the nine reply bytes are three data
    /// bytes followed by six CRC bytes.
    /// </summary>
    public class SP4xI2CCommandPMMeasureAcceleration : SP4xI2CCommand
    {
        public SP4xI2CCommandPMMeasureAcceleration(UInt16 Config)
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 3;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xA9; // Cmd - MeasureAcceleration
            _TransmitBuffer[1] = (byte)((Config >> 8) & 0xFF);
            // The high byte of Config is sent first, then the low byte; for example,
            // 0x1234 goes out as 0x12 0x34.
            _TransmitBuffer[2] = (byte)(Config & 0xFF);
            _BytesToReceive = 9;   // 3 data bytes + 6 CRC bytes
            _ReceiveBuffer = new byte[_BytesToReceive];
            // Ten milliseconds covers the shorter configurations; the own note says some need up
            // to 30 ms.
            _DelayTransmitToReceiveUs = 10000; // Note This time can get increased to up to 30ms based on the configuration. 
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = true;
        }
    }
}
