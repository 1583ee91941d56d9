/*
 * Builds a line-read command for slave 0x36: command byte 0xA2 followed by a 16-bit address. A
 * 34-byte reply is then read after a 500 µs wait, with CRC generated on transmit and checked on
 * receive.
 */
using System;

namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMReadLine : SP4xI2CCommand
    {
        public SP4xI2CCommandPMReadLine(UInt16 Address)
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 3;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xA2; // Cmd - PMReadLine
            // The address is sent high byte first, so 0x0A40 goes out as 0x0A and then 0x40.
            _TransmitBuffer[1] = (byte)((Address >> 8) & 0xFF);
            _TransmitBuffer[2] = (byte)((Address >> 0) & 0xFF);
            _BytesToReceive = 34;   // 32 bytes data + 2 byte CRC
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 500;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = true;
        }
    }

}
