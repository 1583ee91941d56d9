using System;

namespace SP4xFTDIBoardInterface_NET
{
    /// <summary>
    /// One I2C command for SP4xFTDIBoardInterface_Manager.SP40Board_ExecuteMulI2CCommands. The
    /// subclasses fill the protected fields; the Manager reads them through the properties, copies
    /// the reply into ReceiveBuffer and sets CommandStatus. CRC generation and checking are done by
    /// the board DLL from the two flags.
    /// </summary>
    public class SP4xI2CCommand
    {
        protected byte _SlaveAdress;
        protected UInt32 _BytesToTransmit;
        protected byte[] _TransmitBuffer;
        protected UInt32 _BytesToReceive;
        protected byte[] _ReceiveBuffer;
        protected UInt32 _DelayTransmitToReceiveUs;
        protected UInt32 _DelayAfterCommandUs;
        protected bool _GenerateCRCForTransmitBytes;
        protected bool _CheckCRCOfReceiveBytes;

        public byte SlaveAdress { get { return _SlaveAdress; } }
        public UInt32 BytesToTransmit { get { return _BytesToTransmit; } }
        public byte[] TransmitBuffer { get { return _TransmitBuffer; } }
        public UInt32 BytesToReceive { get { return _BytesToReceive; } }
        public byte[] ReceiveBuffer { get { return _ReceiveBuffer; } }
        public UInt32 DelayTransmitToReceiveUs { get { return _DelayTransmitToReceiveUs; } }
        public UInt32 DelayAfterCommandUs { get { return _DelayAfterCommandUs; } }
        public bool GenerateCRCForTransmitBytes { get { return _GenerateCRCForTransmitBytes; } }
        public bool CheckCRCOfReceiveBytes { get { return _CheckCRCOfReceiveBytes; } }
        public FT_STATUS CommandStatus { get; set; }

        /// <summary>
        /// CRC-16/CCITT as the sensor uses it; the one implementation is HexFileInterpreter's.
        /// </summary>
        protected static ushort crc16_ccitt(UInt16 init, byte[] data, int len)
        {
            return PeldeLor.Core.HexFileInterpreter.crc16_ccitt(init, data, len);
        }
    }
}
