/*
 * Builds a five-byte command for slave 0x36 that sends command byte 0xA7, then a 16-bit address
 * and a 16-bit length. Five reply bytes are read after a 100000 µs wait, with CRC generation and
 * checking both on.
 */
using System;

namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMFlashCheckCRC : SP4xI2CCommand
    {
        public SP4xI2CCommandPMFlashCheckCRC(UInt16 Address, UInt16 Length)
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 5;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xA7; // Cmd - PMFlashCheckCRC
            // Address and Length are each split high byte first. For example, Address 0x0120 and
            // Length 0x0040 are sent as 0x01 0x20 0x00 0x40.
            _TransmitBuffer[1] = (byte)((Address >> 8) & 0xFF);
            _TransmitBuffer[2] = (byte)((Address >> 0) & 0xFF);
            _TransmitBuffer[3] = (byte)((Length >> 8) & 0xFF);
            _TransmitBuffer[4] = (byte)((Length >> 0) & 0xFF);
            _BytesToReceive = 5;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 100000;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = true;
        }
    }
}
