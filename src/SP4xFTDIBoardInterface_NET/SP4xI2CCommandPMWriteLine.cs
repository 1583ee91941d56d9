/*
 * Builds a 35-byte line-write command for slave 0x36: command byte 0xA1, a 16-bit address sent
 * high byte first, then 32 data bytes. No reply is read, a 6000 µs delay follows the command, and
 * CRC generation is on.
 */
using System;

namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xI2CCommandPMWriteLine : SP4xI2CCommand
    {
        public SP4xI2CCommandPMWriteLine(UInt16 Address, byte[] Data)
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 35;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0xA1; // Cmd - PMWriteLine
            _TransmitBuffer[1] = (byte)((Address >> 8) & 0xFF);
            _TransmitBuffer[2] = (byte)((Address >> 0) & 0xFF);

            // All 32 data slots are filled every time. Null or short data is padded with zeros,
            // and any bytes past index 31 are not copied; for example, a 10-byte array yields its
            // 10 bytes followed by 22 zeros.
            for (int i = 0; i < 32; i++)
            {
                // write pmw data (32 byte) to transmit buffer or fill with zeros:
                if ((Data == null) || (Data.Length < i + 1))
                    _TransmitBuffer[i + 3] = 0;
                else
                    _TransmitBuffer[i + 3] = Data[(i + 0)];
            }

            _BytesToReceive = 0;

            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 0;
            _DelayAfterCommandUs = 6000;

            _GenerateCRCForTransmitBytes = true;
            _CheckCRCOfReceiveBytes = false;
        }
    }
}
