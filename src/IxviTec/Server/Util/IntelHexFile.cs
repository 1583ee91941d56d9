/*
 * Parses Intel HEX text into a flat byte image held in a MemoryStream, and records the start
 * addresses and the lowest address written. Each constructor hands a stream to Reset, which sets
 * up all state and runs Parse, so the whole file is read inside the constructor and any error
 * surfaces there as an IxviTecException. Parse reads line by line, ParseLine checks framing and
 * checksum, and ParseRecord applies each record. The baseAddress set by an extended address record
 * carries over to every later data record.
 */
using System;
using System.IO;

namespace IxviTec.Server.Util {
    public class IntelHexFile {
        private const int DataRecord = 0x00;
        private const int EndOfFileRecord = 0x01;
        private const int ExtendedSegmentAddressRecord = 0x02;
        private const int StartSegmentAddressRecord = 0x03;
        private const int ExtendedLinearAddressRecord = 0x04;
        private const int StartLinearAddressRecord = 0x05;

        private StreamReader sourceReader;
        private MemoryStream outputStream;
        private long baseAddress;
        private bool endFound;
        private long startLinearAddress;
        private long startSegmentAddress;
        private long startOffset;
        private int currentLineNumber;

        public IntelHexFile(string path)
        {
            if(path == null)
            {
                throw new ArgumentNullException("path");
            }

            // The file stream is disposed as soon as Reset returns, which works because Reset
            // reads the whole stream before returning.
            using(Stream s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Reset(s);
            }
        }

        public IntelHexFile(byte[] data)
        {
            if(data == null)
            {
                throw new ArgumentNullException("data");
            }

            using(Stream s = new MemoryStream(data, false))
            {
                Reset(s);
            }
        }

        public IntelHexFile(Stream s)
        {
            if(s == null)
            {
                throw new ArgumentNullException("s");
            }

            Reset(s);
        }

        /// <summary>
        /// The lowest address any data record wrote to, or long.MaxValue if the file had no data
        /// records.
        /// </summary>
        public long StartOffset
        {
            get
            {
                return this.startOffset;
            }
        }

        public long StartLinearAddress
        {
            get
            {
                return this.startLinearAddress;
            }
        }

        public long StartSegmentAddress
        {
            get
            {
                return this.startSegmentAddress;
            }
        }

        /// <summary>
        /// Returns the live stream, not a copy, so writes through it change what GetProgramData
        /// returns.
        /// </summary>
        public MemoryStream GetInternalBuffer()
        {
            return this.outputStream;
        }

        /// <summary>
        /// ToArray copies from address 0 regardless of Position, so the array includes the
        /// zero-filled gap below StartOffset. Data at 0x08000000 yields an array longer than
        /// 0x08000000 bytes.
        /// </summary>
        public byte[] GetProgramData()
        {
            return this.outputStream.ToArray();
        }

        private void Reset(Stream s)
        {
            if(s == null)
            {
                throw new ArgumentNullException("s");
            }

            // With the last argument true, a byte order mark in the input overrides the ASCII
            // encoding.
            this.sourceReader = new StreamReader(s, System.Text.Encoding.ASCII, true);
            this.outputStream = new MemoryStream(32768);
            this.baseAddress = 0;
            this.endFound = false;
            // A value of -1 means no start address record has been seen.
            this.startLinearAddress = -1;
            this.startSegmentAddress = -1;
            // Starting at the maximum means the first data record's address always replaces it
            // through the minimum test in ParseRecord.
            this.startOffset = long.MaxValue;
            // Line numbers are 1-based and are incremented after ParseLine, so an error reports
            // the line being parsed.
            this.currentLineNumber = 1;

            Parse();
        }

        private void Parse()
        {
            string line;

            while((line = this.sourceReader.ReadLine()) != null)
            {
                // Any line after the EOF record is rejected, including an empty one.
                if(this.endFound)
                {
                    ThrowError("EOF record found, but lines left.");
                }

                ParseLine(line);

                this.currentLineNumber++;
            }

            if(!this.endFound)
            {
                ThrowError("No EOF record found.");
            }
        }

        private void ParseLine(string line)
        {
            // 11 characters is the colon plus two digits each for length, type and checksum and
            // four for the offset.
            if(line.Length < 11)
            {
                ThrowError("Invalid line length.");
            }

            if(line[0] != ':')
            {
                ThrowError("Invalid line start symbol.");
            }

            CheckChecksum(line);

            int recordLength = HexStringToInt(line, 1, 1);

            // A length byte of 0x10 needs 0x10 * 2 + 11 = 43 characters.
            if(line.Length != ((recordLength * 2) + 11)) // Minimal record has length 0x00 and total length 11 chars
            {
                ThrowError("Invalid line length.");
            }

            int loadOffset = HexStringToInt(line, 3, 2);

            int type = HexStringToInt(line, 7, 1);

            ParseRecord(line, loadOffset, recordLength, type);
        }

        private void ParseRecord(string line, int loadOffset, int contentLength, int type)
        {
            if(type == DataRecord)
            {
                // After an extended linear record of 0x0800 and a load offset of 0x0100, bytes go
                // to 0x08000100.
                long recordOffset = this.baseAddress + loadOffset;
                if(this.startOffset > recordOffset)
                {
                    this.startOffset = recordOffset;
                }
                // Writing past the end of a MemoryStream zero-fills the gap, and overlapping
                // records overwrite earlier bytes.
                this.outputStream.Position = recordOffset;
                // The loop covers the digits between the type field and the checksum, so it writes
                // exactly recordLength bytes because of the length check in ParseLine.
                for(int i = 9; i < line.Length - 2; i += 2)
                {
                    byte b = (byte)HexStringToInt(line, i, 1);
                    this.outputStream.WriteByte(b);
                }
            }
            else
            {
                // Every record type other than data must carry a load offset of zero.
                if(loadOffset != 0)
                {
                    ThrowError("Invalid load offset.");
                }

                switch(type)
                {
                    case EndOfFileRecord:
                    {
                        CheckContentLength(contentLength, 0);
                        this.endFound = true;
                        break;
                    }

                    case ExtendedSegmentAddressRecord:
                    {
                        CheckContentLength(contentLength, 2);
                        // A segment value of 0x1000 becomes a base of 0x10000.
                        this.baseAddress = HexStringToInt(line, 9, 2) << 4;
                        break;
                    }

                    case ExtendedLinearAddressRecord:
                    {
                        CheckContentLength(contentLength, 2);
                        this.baseAddress = HexStringToInt(line, 9, 2) << 16;
                        break;
                    }

                    case StartLinearAddressRecord:
                    {
                        CheckContentLength(contentLength, 4);
                        // Reads four data bytes most significant first into one value.
                        this.startLinearAddress = HexStringToInt(line, 9, 4);
                        break;
                    }

                    case StartSegmentAddressRecord:
                    {
                        CheckContentLength(contentLength, 4);
                        // CS ends up in the upper 16 bits and IP in the lower 16, following the
                        // byte order of the record.
                        this.startSegmentAddress = HexStringToInt(line, 9, 4);
                        break;
                    }

                    default:
                        ThrowError("Invalid record type.");
                        break;
                }
            }

        }

        private void CheckChecksum(string line)
        {
            uint cSum = 0;

            // Sums every byte from the length field through the data, skipping the colon and the
            // checksum byte.
            for(int i = 1; i < (line.Length - 2); i += 2)
            {
                cSum += (uint)HexStringToInt(line, i, 1);
            }

            int expected = HexStringToInt(line, line.Length - 2, 1);
            // The two's complement of the low sum byte must equal the checksum. For ":00000001FF"
            // the sum is 0x01 and (~1 + 1) & 0xFF is 0xFF, which matches.
            if((int)((~cSum + 1) & 0xFF) != expected)
            {
                ThrowError("Invalid checksum.");
            }
        }

        private void CheckContentLength(int actual, int expected)
        {
            if(actual != expected)
            {
                ThrowError("Invalid content length descriptor.");
            }
        }

        /// <summary>
        /// The count is in bytes, and each byte takes two digits, most significant first, so "1F40"
        /// with a count of 2 gives 0x1F40.
        /// </summary>
        private int HexStringToInt(string s, int offset, int count)
        {
            int res = 0;
            while(count-- > 0)
            {
                res = (res << 4) + HexCharToInt(s[offset++]);
                res = (res << 4) + HexCharToInt(s[offset++]);
            }
            return res;
        }

        private int HexCharToInt(char c)
        {
            if((c >= '0') && (c <= '9'))
            {
                return c - '0';
            }
            else if((c >= 'A') && (c <= 'F'))
            {
                return (c - 'A') + 0xA;
            }
            else if((c >= 'a') && (c <= 'f'))
            {
                return (c - 'a') + 0xA;
            }
            else
            {
                ThrowError("Invalid hex digit found.");
                // This line is never reached because ThrowError always throws, but every path must
                // still return a value.
                return 0;
            }
        }

        private void ThrowError(string msg)
        {
            throw new IxviTec.Client.IxviTecException(string.Format("Error at line {0}: {1}", this.currentLineNumber, msg));
        }

    }
}
