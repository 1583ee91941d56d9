using System;

namespace SP4xFTDIBoardInterface_NET
{
    /// <summary>
    /// Same frame layout as the acceleration command, but with opcode 0xA8 and a nine-byte reply.
    /// </summary>
    public class SP4xI2CCommandPMMeasurePressure : SP4xI2CCommand
    {
        public SP4xI2CCommandPMMeasurePressure(UInt16 Config)
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 3;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xA8; // Cmd - MeasurePressure
            _TransmitBuffer[1] = (byte)((Config >> 8) & 0xFF);
            // Byte 1 carries Config's high byte and byte 2 carries its low byte.
            _TransmitBuffer[2] = (byte)(Config & 0xFF);
            _BytesToReceive = 9;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 10000; // Note This time can get increased to upper to 30ms based on the configuration. 
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = true;
        }
    }
}
