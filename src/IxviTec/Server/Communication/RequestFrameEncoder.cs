/*
 * Turns RequestFrame objects into one wire buffer. Each frame becomes DLE SOH, a 6-byte header,
 * the internal prefix, the payload, a two-byte checksum and DLE EOT. Content bytes pass through
 * the stuffing stream, so a 0x10 inside them is doubled and cannot look like a marker; the markers
 * are written with stuffing off. The MemoryStream and checksum object are reused across calls, so
 * calls on one instance must not overlap.
 */
namespace IxviTec.Server.Communication {
    using System.Collections;
    using System.IO;

    //
    //	Serializes RequestFrames into a byte array protocol.
    //
    internal class RequestFrameEncoder {
        //
        // ASCII constants.
        //
        private const byte ASCII_DLE = 0x10;
        private const byte ASCII_SOH = 0x01;
        private const byte ASCII_EOT = 0x04;
        private const int FrameHeaderLength = 6;//02x + 02x + 02x
        //
        // Member variables.
        //
        private MemoryStream ms;
        private DataLinkEscapeFilterStream fs;	// Output stream with character masking
        private Util.CrcCcitt crcCalc;

        public RequestFrameEncoder() {
            this.ms = new MemoryStream(8192); // Make sure we have enough capacity so that toggling
            // is never necessary.
            this.fs = new DataLinkEscapeFilterStream(this.ms);
            this.crcCalc = new Util.CrcCcitt();
        }

        //
        // Encodes an IList of frames of type RequestFrame into a byte array.
        //
        public byte[] EncodeFrames(IList frames) {
            // Truncating the shared stream first means the result holds only this call's frames,
            // in list order.
            this.ms.SetLength(0);

            foreach (RequestFrame frame in frames)
                this.EncodeFrame(frame);

            return this.ms.ToArray();
        }

        private void EncodeFrame(RequestFrame frame) {
            byte[] frameDataAdditional = frame.GetAdditionalData();
            byte[] frameData = frame.GetData();
            byte[] frameHeader = new byte[RequestFrameEncoder.FrameHeaderLength];

            int messageLength = frameDataAdditional.Length + frameData.Length;

            // Header fields are big-endian. For example, frame 0x0102, command 0x0010 and 3
            // payload bytes give 01 02 00 10 00 03, and that 0x10 byte is sent as 10 10.
            frameHeader[0] = (byte)((frame.FrameNumber >> 8) & 0xff);
            frameHeader[1] = (byte)(frame.FrameNumber & 0xff);
            frameHeader[2] = (byte)((frame.CommandCode >> 8) & 0xff);
            frameHeader[3] = (byte)(frame.CommandCode & 0xff);
            frameHeader[4] = (byte)((messageLength >> 8) & 0xff);
            frameHeader[5] = (byte)(messageLength & 0xff);

            // The checksum covers the header, prefix and payload as plain bytes, before any
            // doubling.
            this.crcCalc.ClearCrc();
            this.crcCalc.UpdateCrc(frameHeader);
            this.crcCalc.UpdateCrc(frameDataAdditional);
            this.crcCalc.UpdateCrc(frameData);

            this.fs.MaskingEnabled = false;
            // Write START.
            this.fs.WriteByte(RequestFrameEncoder.ASCII_DLE);
            this.fs.WriteByte(RequestFrameEncoder.ASCII_SOH);

            this.fs.MaskingEnabled = true;
            // Write frame header.
            this.fs.Write(frameHeader, 0, frameHeader.Length);
            // Write payload.
            this.fs.Write(frameDataAdditional, 0, frameDataAdditional.Length);
            this.fs.Write(frameData, 0, frameData.Length);
            // Write CRC.
            this.fs.WriteByte((byte)((this.crcCalc.Crc >> 8) & 0xff));
            this.fs.WriteByte((byte)(this.crcCalc.Crc & 0xff));

            this.fs.MaskingEnabled = false;
            // Write END.
            this.fs.WriteByte(RequestFrameEncoder.ASCII_DLE);
            this.fs.WriteByte(RequestFrameEncoder.ASCII_EOT);

            this.fs.MaskingEnabled = true;
        }
    }
}
