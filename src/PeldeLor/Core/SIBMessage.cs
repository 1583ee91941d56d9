using System;
using System.Collections.Generic;

namespace PeldeLor.Core
{
    /// <summary>
    /// One message of the UWLink board's serial protocol (port B).
    /// On the wire: DLE SOH | FrameID(2) CMDType(1) Length(2) Content(Length) CRC(2) | 0x55 DLE EOT.
    /// Numbers are big-endian; a DLE (0x10) between the markers is sent twice. The CRC is
    /// crc16_ccitt(0xFFFF) over FrameID..Content before escaping. The trailer 0x55 DLE EOT is the
    /// end-of-message marker CUWLink waits for.
    /// A reply carries its status in Content[0] (0x06 = acknowledged, 0x15 = not acknowledged),
    /// followed by its data; a refused request has an error code in Content[1] (0x01 = board ID not
    /// found).
    /// </summary>
    public class SIBMessage
    {
        public enum CMDTypes : byte
        {
            GetMainboardID = 1,
            GetSubboardID,
            GetBoardInfo,
            GetFWInfo,
            WriteEeprom,
            I2CWrite,
            I2CRead,
            SetPort,
            EnableSerial,
            DisableSerial
        }

        private const byte DLE = 0x10, SOH = 0x01, EOT = 0x04, EOM = 0x55, ACK = 0x06;

        private CMDTypes CMDType;

        public ushort FrameID { get; private set; }

        /// <summary>
        /// True only for a received message with a correct CRC whose status byte is ACK.
        /// </summary>
        public bool Acknowledged { get; private set; }

        public byte[] Content { get; private set; }

        public DateTime ReceptionTimeStamp { get; private set; }

        public SIBMessage(ushort id, CMDTypes type, byte[] data)
        {
            FrameID = id;
            CMDType = type;
            Content = data ?? new byte[0];
        }

        /// <summary>
        /// Parses the last complete frame in raw. A frame that is cut, has a wrong length or a bad
        /// CRC keeps the FrameID from its header (so the waiting request gets it) but stays not
        /// acknowledged with empty Content.
        /// </summary>
        public SIBMessage(byte[] raw)
        {
            ReceptionTimeStamp = DateTime.Now;
            Content = new byte[0];

            List<byte> frame = null, body = null;
            for (int i = 0; i < raw.Length; i++)
            {
                if (raw[i] != DLE)
                {
                    if (body != null) body.Add(raw[i]);
                    continue;
                }
                if (++i == raw.Length) break;
                if (raw[i] == SOH) body = new List<byte>();
                else if (raw[i] == EOT && body != null) { frame = body; body = null; }
                else if (raw[i] == DLE && body != null) body.Add(DLE);
            }
            if (frame == null || frame.Count < 5) return;

            byte[] f = frame.ToArray();
            FrameID = (ushort)(f[0] << 8 | f[1]);
            CMDType = (CMDTypes)f[2];
            int len = f[3] << 8 | f[4];
            if (f.Length != len + 8 || f[len + 7] != EOM) return;
            if (crc16_ccitt(0xFFFF, f, len + 5) != (f[len + 5] << 8 | f[len + 6])) return;

            Content = new byte[len];
            Array.Copy(f, 5, Content, 0, len);
            Acknowledged = len > 0 && Content[0] == ACK;
        }

        public byte[] ToRawByteArray()
        {
            List<byte> frame = new List<byte> { (byte)(FrameID >> 8), (byte)FrameID, (byte)CMDType, (byte)(Content.Length >> 8), (byte)Content.Length };
            frame.AddRange(Content);
            ushort crc = crc16_ccitt(0xFFFF, frame.ToArray(), frame.Count);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);

            List<byte> raw = new List<byte> { DLE, SOH };
            foreach (byte b in frame)
            {
                if (b == DLE) raw.Add(DLE);
                raw.Add(b);
            }
            raw.AddRange(new byte[] { EOM, DLE, EOT });
            return raw.ToArray();
        }

        public void RemoveContentByteAt(int index)
        {
            List<byte> content = new List<byte>(Content);
            content.RemoveAt(index);
            Content = content.ToArray();
        }

        /// <summary>
        /// CRC-16/CCITT: polynomial 0x1021, MSB first, not reflected, no final XOR, over data[0..len).
        /// </summary>
        public static ushort crc16_ccitt(ushort init, byte[] data, int len)
        {
            return HexFileInterpreter.crc16_ccitt(init, data, len);
        }
    }
}
