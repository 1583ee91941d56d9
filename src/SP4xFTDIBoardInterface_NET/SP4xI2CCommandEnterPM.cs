/*
 * Defines three commands that each address slave 0x36 with a fixed two-byte payload, expect no
 * reply bytes and use zero delays. Each constructor fills the inherited fields in the same order:
 * address, transmit count, a transmit buffer sized from that count, receive count and buffer, the
 * two delays, then the two CRC flags. The three differ only in their two payload bytes.
 */
using System;

namespace SP4xFTDIBoardInterface_NET
{
    /// <summary>
    /// Takes no arguments, so every instance carries identical bytes and settings.
    /// </summary>
    public class SP4xI2CCommandEnterPM : SP4xI2CCommand
    {
        public SP4xI2CCommandEnterPM()
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 2;
            // The buffer length comes from _BytesToTransmit, so the count must be assigned first;
            // the two indexed writes below then fill exactly its two slots.
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0x1F;
            _TransmitBuffer[1] = 0x5A;
            _BytesToReceive = 0;
            // When no reply is expected, the receive buffer is a zero-length array rather than
            // null, which matches the receive count of zero.
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 0;
            _DelayAfterCommandUs = 0;

            // Both CRC flags are false in these three commands, while every command in the other
            // files sets CRC generation to true.
            _GenerateCRCForTransmitBytes = false;
            _CheckCRCOfReceiveBytes = false;

            if (_CheckCRCOfReceiveBytes == true)
            {
                // set crc value (from index 1 to byte (n) - 2):

                ushort CRCvalue = crc16_ccitt((UInt16)0xFFFF, _TransmitBuffer, 1);

                _TransmitBuffer[_BytesToTransmit - 2] = (byte)((CRCvalue >> 8) & 0xFF);
                _TransmitBuffer[_BytesToTransmit - 1] = (byte)((CRCvalue >> 0) & 0xFF);
            }
        }
    }

    public class SP4xI2CCommandEnterTM : SP4xI2CCommand
    {
        public SP4xI2CCommandEnterTM()
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 2;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0x75;
            _TransmitBuffer[1] = 0x71;
            _BytesToReceive = 0;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 0;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = false;
            _CheckCRCOfReceiveBytes = false;

            if (_CheckCRCOfReceiveBytes == true)
            {
                // set crc value (from index 1 to byte (n) - 2):

                ushort CRCvalue = crc16_ccitt((UInt16)0xFFFF, _TransmitBuffer, 1);

                _TransmitBuffer[_BytesToTransmit - 2] = (byte)((CRCvalue >> 8) & 0xFF);
                _TransmitBuffer[_BytesToTransmit - 1] = (byte)((CRCvalue >> 0) & 0xFF);
            }
        }
    }

    public class SP4xI2CCommandEnterNM : SP4xI2CCommand
    {
        public SP4xI2CCommandEnterNM()
        {
            // set command data/times:
            _SlaveAdress = 0x36;
            _BytesToTransmit = 2;
            _TransmitBuffer = new byte[_BytesToTransmit];
            _TransmitBuffer[0] = 0x98;
            _TransmitBuffer[1] = 0x76;
            _BytesToReceive = 0;
            _ReceiveBuffer = new byte[_BytesToReceive];
            _DelayTransmitToReceiveUs = 0;
            _DelayAfterCommandUs = 0;

            _GenerateCRCForTransmitBytes = false;
            _CheckCRCOfReceiveBytes = false;

            if (_CheckCRCOfReceiveBytes == true)
            {
                // set crc value (from index 1 to byte (n) - 2):

                ushort CRCvalue = crc16_ccitt((UInt16)0xFFFF, _TransmitBuffer, 1);

                _TransmitBuffer[_BytesToTransmit - 2] = (byte)((CRCvalue >> 8) & 0xFF);
                _TransmitBuffer[_BytesToTransmit - 1] = (byte)((CRCvalue >> 0) & 0xFF);
            }
        }
    }

}
