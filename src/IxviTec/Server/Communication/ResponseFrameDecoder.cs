namespace IxviTec.Server.Communication {
    using System;
    using System.Collections;
    using System.Text;
    using System.IO;

    //
    //	Deserializes ResponseFrames from a byte array protocol.
    //
    internal class ResponseFrameDecoder {
        private Util.CrcCcitt crcCalc;
        private DataLinkEscapeFilterStream fs;
        private bool useCrc = true;

        //
        // ASCII constants.
        //
        private const byte ASCII_DLE = 0x10;
        private const byte ASCII_SOH = 0x01;
        private const byte ASCII_EOT = 0x04;
        private const int FrameHeaderLength = 6; //02x + 02x + 02x

        public ResponseFrameDecoder() {
            this.crcCalc = new Util.CrcCcitt();
            this.fs = new DataLinkEscapeFilterStream();
        }

        public bool UseCRC {
            set { this.useCrc = value; }
        }

        //
        // Reads as many frames from the buffer as possible
        // and returns the bytes consumed by the frames
        // through an out parameter. Additional data in the buffer
        // which is not part of a frame, but part of an unfinished one
        // will not be interpreted but be rejected by decoder.
        // Prefixed data that does not belong to a frame is skipped.
        // Position of the buffer is updated and reflects the
        // offset of the data that can be safely removed.
        //
        public IList DecodeFrames(byte[] buffer, out int bytesProcessed) {
            MemoryStream ms = new MemoryStream(buffer, false);
            // 13 bytes per frame is only a capacity guess.
            IList frames = new ArrayList(buffer.Length / 13);
            bool done = false;

            // Initial size should suffice in most cases. In cases we need
            // more array memory, automatic expansion will ensure memory is
            // available for us.
            while (done == false) {
                long preScanPosition = ms.Position;
                // If scanning fails due to not seeing a start marker,
                // we are sure we have decoded all frames we could and dare.
                if (this.ScanToFrameStart(ms)) {
                    try {
                        // Null means the buffer ended inside a frame; the position is rewound to
                        // before the scan so those bytes are kept for the next call.
                        ResponseFrame frame = this.DecodeFrame(ms);

                        if (frame != null)
                            frames.Add(frame);
                        else {
                            done = true;
                            // Output the bytes consumed by processing
                            ms.Position = preScanPosition;
                        }
                    }
                    catch { // Skip the broken frame and continue scanning for the next start marker.
                    }
                }
                else {
                    done = true;
                    // Trailing bytes without a start marker are not counted as processed.
                    ms.Position = preScanPosition;
                }
            }

            // Bytes processed reach up to the end of the last complete frame or the last discarded
            // broken one.
            bytesProcessed = (int)ms.Position;
            return frames;
        }

        //
        // Scans a stream for a frame start marker. Returns true if one is
        // found and sets the stream position to the DLE of the marker.
        //
        private bool ScanToFrameStart(Stream s) {
            bool gotDle = false;
            int readByte;

            while ((readByte = s.ReadByte()) != -1) {
                // A doubled DLE toggles back off, so an escaped DLE followed by SOH is not taken
                // as a start marker.
                if (readByte == ASCII_DLE)
                    gotDle = !gotDle;
                else if (gotDle == true && readByte == ASCII_SOH) {
                    // Seek back to the DLE, so the start marker is read again.
                    s.Position = s.Position - 2;
                    return true;
                }
                else
                    gotDle = false;
            }

            return false;
        }

        private ResponseFrame DecodeFrame(Stream s) {
            this.fs.InnerStream = s;
            this.fs.MaskingEnabled = false;

            int readByte;

            // Skip START.
            if ((readByte = this.fs.ReadByte()) == -1)
                return null;

            CheckValue(readByte, ResponseFrameDecoder.ASCII_DLE, s.Position);

            if ((readByte = this.fs.ReadByte()) == -1)
                return null;

            CheckValue(readByte, ResponseFrameDecoder.ASCII_SOH, s.Position);

            this.fs.MaskingEnabled = true;

            // Read frame header
            byte[] frameHeader = new byte[ResponseFrameDecoder.FrameHeaderLength];
            // The header is read with masking, so escaped DLEs in it count as one byte.
            if (this.fs.Read(frameHeader, 0, ResponseFrameDecoder.FrameHeaderLength) != ResponseFrameDecoder.FrameHeaderLength)
                return null;

            int frameNumber =
              (int)(((uint)frameHeader[0] << 8) | (uint)frameHeader[1]);
            int commandCode =
              (int)(((uint)frameHeader[2] << 8) | (uint)frameHeader[3]);
            int remaining =
              (int)(((uint)frameHeader[4] << 8) | (uint)frameHeader[5]);

            // Read frame status.
            if ((readByte = this.fs.ReadByte()) == -1)
                return null;

            switch (readByte) {
                case 0x06: // ACK
                case 0x15: // NACK
                case 0x1B: // ESC
                    ResponseFrameStatus status = (ResponseFrameStatus)readByte;

                    // Read in payload.
                    remaining--; // Account for frame status.
                    byte[] data = new byte[remaining];
                    if (this.fs.Read(data, 0, remaining) != remaining)
                        return null;

                    // Read in CRC.
                    if ((readByte = this.fs.ReadByte()) == -1)
                        return null;
                    int readCrc = readByte;

                    if ((readByte = this.fs.ReadByte()) == -1)
                        return null;
                    // CRC arrives high byte first, matching the encoder.
                    readCrc = (readCrc << 8) | readByte;

                    // The CRC covers header, status and payload, in the order they arrived.
                    if (useCrc == true) {
                        this.crcCalc.ClearCrc();
                        this.crcCalc.UpdateCrc(frameHeader);
                        this.crcCalc.UpdateCrc((byte)status);
                        this.crcCalc.UpdateCrc(data);

                        if (this.crcCalc.Crc != readCrc)
                            throw new IxviTec.Client.IxviTecException(String.Format(
                              "CRC mismatch: 0x{0:X4} expected but 0x{1:X4} calculated.", readCrc, this.crcCalc.Crc));
                    }

                    // The end marker is read unmasked so its DLE is not taken as an escape.
                    this.fs.MaskingEnabled = false;
                    // Read END.
                    if ((readByte = this.fs.ReadByte()) == -1)
                        return null;
                    CheckValue(readByte, ResponseFrameDecoder.ASCII_DLE, s.Position);

                    if ((readByte = this.fs.ReadByte()) == -1)
                        return null;
                    CheckValue(readByte, ResponseFrameDecoder.ASCII_EOT, s.Position);

                    this.fs.MaskingEnabled = true;

                    return new ResponseFrame(commandCode, frameNumber, status, data);

                default: // Unknown frame status code.
                    throw new IxviTec.Client.IxviTecException(String.Format(
                      "{0} is not a valid frame status code at offset 0x{1:X4}.", readByte, s.Position - 1));
            }
        }

        private static void CheckValue(int val, int expected, long position) {
            if (val != expected)
                throw new IxviTec.Client.IxviTecException(String.Format(
                  "Unexpected character found at offset 0x{0:X4}. Expected: 0x{1:X2}; Encountered: 0x{2:X2}.",
                  position - 1, expected, val));
        }

        private static string GetStringRepresentation(byte[] arr) {
            string s;

            if (arr == null)
                s = "<null>";
            else if (arr.Length == 0)
                s = "<empty>";
            else {
                StringBuilder sb = new StringBuilder();

                foreach (byte b in arr)
                    sb.AppendFormat("{0:X2} ", b);

                s = sb.ToString();
            }

            return s;
        }
    }
}
