/*
 * Wraps another stream and applies DLE byte stuffing. With masking on, each 0x10 written goes out
 * as two 0x10 bytes, and each doubled pair read back yields one. With masking off, bytes pass
 * through unchanged; framing code uses this to write or read the DLE-led start and end markers.
 * The inner stream and the mode can be swapped between frames, so one instance can be reused.
 * Seeking, Length and Position are not supported.
 */
namespace IxviTec.Server.Communication {

    using System;
    using System.IO;

    //
    // Classic DLE-copying stream.
    //
    internal class DataLinkEscapeFilterStream : Stream {
        private const byte ASCII_DLE = 0x10;
        private const byte ASCII_SOH = 0x01;
        private const byte ASCII_EOT = 0x04;

        private Stream innerStream;
        private bool maskingEnabled;

        //
        // Constructors
        //
        public DataLinkEscapeFilterStream()
            : this(null) {
        }

        public DataLinkEscapeFilterStream(Stream stream) {
            this.innerStream = stream;
            // Masking starts enabled, so a fresh instance stuffs and unstuffs until told
            // otherwise.
            this.maskingEnabled = true;
        }

        //
        // Properties
        //
        public Stream InnerStream {
            get { return this.innerStream; }
            set { this.innerStream = value; }
        }

        public bool MaskingEnabled {
            get { return this.maskingEnabled; }
            set { this.maskingEnabled = value; }
        }

        public override bool CanRead {
            get { return this.innerStream.CanRead; }
        }

        public override bool CanSeek {
            get { return this.innerStream.CanSeek; }
        }

        public override bool CanWrite {
            get { return this.innerStream.CanWrite; }
        }

        public override long Length {
            get { throw new NotSupportedException(); }
        }

        public override long Position {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        //
        // IO operations
        //
        public override long Seek(long offset, SeekOrigin origin) {
            throw new NotSupportedException();
        }

        public override void SetLength(long value) {
            throw new NotSupportedException();
        }

        public override void Flush() {
            this.innerStream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count) {
            if (this.maskingEnabled) {
                int readByte;
                int readCount = 0;

                // Bytes go through ReadByte one at a time so each DLE pair collapses. Reading 3
                // bytes from 10 10 41 42 consumes 4 raw bytes and yields 10 41 42. It stops early
                // at end of stream, returning fewer than count.
                while (readCount < count && ((readByte = this.ReadByte()) != -1)) {
                    buffer[offset++] = (byte)readByte;
                    ++readCount;
                }

                return readCount;
            }

            return this.innerStream.Read(buffer, offset, count);
        }

        public override int ReadByte() {
            int data = this.innerStream.ReadByte();

            // A DLE must be followed by a second DLE, and any other byte raises IxviTecException.
            // End of stream right after the DLE returns -1.
            if (data != -1 && data == ASCII_DLE && this.maskingEnabled == true) {
                data = this.innerStream.ReadByte();

                if (data != -1 && data != ASCII_DLE)
                    throw new IxviTec.Client.IxviTecException(String.Format(
                        "Unexpected character found. Expected: ASCII_DLE; Encountered: 0x{0:X2}.", data));
            }

            return data;
        }

        public override void Write(byte[] buffer, int offset, int count) {
            if (this.maskingEnabled) {
                // Example: writing 41 10 42 puts 41 10 10 42 on the inner stream.
                while (count-- > 0) {
                    byte octet = buffer[offset++];

                    if (octet == ASCII_DLE)
                        this.innerStream.WriteByte(ASCII_DLE);

                    this.innerStream.WriteByte(octet);
                }
            }
            else
                this.innerStream.Write(buffer, offset, count);
        }

        public override void WriteByte(byte value) {
            if (value == ASCII_DLE && this.maskingEnabled == true)
                this.innerStream.WriteByte(ASCII_DLE);

            this.innerStream.WriteByte(value);
        }
    }
}
