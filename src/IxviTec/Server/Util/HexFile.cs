using System;
using System.Collections;
using System.IO;

namespace IxviTec.Server.Util {

    /// <summary>
    /// Represents a HEX file.
    /// </summary>
    public class HexFile {
        /// <summary>
        /// One byte per address over the 64 KiB space (0x0000 to 0xFFFF); addresses no data record
        /// wrote stay zero.
        /// </summary>
        private byte[] rawData;
        /// <summary>
        /// Bit n is set only when a data record wrote address n, so a zero byte in rawData can be
        /// told apart from a gap.
        /// </summary>
        private BitArray validityMap;

        private RawDataHelper rawDataHelper;
        private ValidityMapHelper validityMapHelper;

        /// <summary>
        /// Instances come only from Load, so both arrays always come from a parser run that found
        /// an EOF record.
        /// </summary>
        private HexFile(byte[] rawData, BitArray validityMap) {
            this.rawData = rawData;
            rawDataHelper = new RawDataHelper(this);

            this.validityMap = validityMap;
            validityMapHelper = new ValidityMapHelper(this);
        }

        public RawDataHelper RawData {
            get { return rawDataHelper; }
        }

        public ValidityMapHelper ValidityMap {
            get { return validityMapHelper; }
        }

        /// <summary>
        /// Loads a HEX file from a byte array.
        /// </summary>
        /// <param name="rawHexFile">The array with the raw HEX file data.</param>
        /// <returns>An instance of <see cref="HexFile"/> representing the HEX file on the byte array.</returns>
        public static HexFile Load(byte[] rawHexFile) {
            // The stream is opened read-only and wraps the caller's array, and it is disposed once
            // parsing ends.
            using (MemoryStream s = new MemoryStream(rawHexFile, false)) {
                return Load(s);
            }
        }

        /// <summary>
        /// Loads a HEX file from the file system.
        /// </summary>
        /// <param name="path">The path of the HEX file.</param>
        /// <returns>An instance of <see cref="HexFile"/> representing the HEX file on the given path.</returns>
        public static HexFile Load(string path) {
            // FileShare.Read lets other readers keep the file open while it is parsed.
            using (FileStream s = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                return Load(s);
            }
        }

        /// <summary>
        /// Loads a HEX file from an arbitrary read-only <see cref="Stream"/>.
        /// </summary>
        /// <param name="s">The stream to load from.</param>
        /// <returns>An instance of <see cref="HexFile"/> containing the data from the given stream.</returns>
        public static HexFile Load(Stream s) {
            // Disposing the parser also disposes its reader and so closes the stream passed in.
            using (HexFileParser p = new HexFileParser(s)) {
                p.Parse();
                // The parser's arrays pass to the new instance as they are, and nothing writes to
                // them after this point.
                return new HexFile(p.rawData, p.validityMap);
            }
        }

        /// <summary>
        /// Provides easy access to the raw data of the <see cref="HexFile"/> type.
        /// </summary>
        public class RawDataHelper {
            private HexFile parent;

            /// <param name="parent">The parent <see cref="HexFile"/>.</param>
            public RawDataHelper(HexFile parent) {
                if (parent == null) {
                    throw new ArgumentNullException("parent");
                }
                this.parent = parent;
            }

            /// <summary>
            /// Gets the raw data at the specified address.
            /// </summary>
            public byte this[int index] {
                get {
                    if ((index < 0) || (index >= parent.rawData.Length)) {
                        throw new ArgumentOutOfRangeException("index", index, "Index out of range.");
                    }
                    return parent.rawData[index];
                }
            }

            /// <summary>
            /// Gets the length of the raw data.
            /// </summary>
            public int Length {
                get { return parent.rawData.Length; }
            }

            /// <summary>
            /// Copies raw data to an array.
            /// </summary>
            /// <param name="index">The address of the data to be copied.</param>
            /// <param name="array">The array to copy into.</param>
            /// <param name="arrayIndex">The address at the target of the first element to be copied.</param>
            /// <param name="count">The quantity of elements to copy.</param>
            public void CopyTo(int index, byte[] array, int arrayIndex, int count) {
                // Ranges are checked only by Buffer.BlockCopy, which throws when index + count
                // runs past the data.
                Buffer.BlockCopy(parent.rawData, index, array, arrayIndex, count);
            }
        }

        /// <summary>
        /// Provides easy access to the validity map of the <see cref="HexFile"/>
        /// type.
        /// If a bit is true in an address, then the corresponding data is valid
        /// (i.e., it was loaded from the original file). If not, the data is invalid,
        /// but within the range reported by <see cref="UpperBound"/> and <see cref="LowerBound"/>.
        /// Invalid header data further out of this bounds might be reported as valid.
        /// </summary>
        public class ValidityMapHelper {
            private HexFile parent;
            private int lowerBound = -1;
            private int upperBound = -1;

            /// <param name="parent">The parent <see cref="HexFile"/>.</param>
            public ValidityMapHelper(HexFile parent) {
                if (parent == null) {
                    throw new ArgumentNullException("parent");
                }
                this.parent = parent;
            }

            /// <summary>
            /// Returns the validity of the byte at the specified address.
            /// </summary>
            public bool this[int index] {
                get {
                    if ((index < 0) || (index >= parent.validityMap.Length)) {
                        throw new ArgumentOutOfRangeException("index", index, "Index out of range.");
                    }
                    return parent.validityMap[index];
                }
            }

            /// <summary>
            /// Checks if there is any valid data in the <see cref="HexFile"/>
            /// within a given address and range.
            /// </summary>
            /// <param name="index">The address to start checking.</param>
            /// <param name="count">The length of target area to check.</param>
            /// <returns>True if there is any valid data in area, false if it is not.</returns>
            public bool ContainsValidData(int index, int count) {
                // The end of the range is not checked here, so index + count must stay within
                // Length (0x10000).
                while (count-- > 0) {
                    if (parent.validityMap[index++]) {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// An address to a nonzero byte in or close to the lower bounds of the
            /// <see cref="HexFile"/>. Data before this point is either invalid or zero.
            /// </summary>
            public int LowerBound {
                get {
                    // The value -1 means not yet computed, and the result is cached after the
                    // first scan.
                    if (lowerBound == -1) {
                        lowerBound = 0;
                        // The scan stops at the first set bit, so the file must hold at least one
                        // data byte.
                        while (!parent.validityMap[lowerBound]) {
                            lowerBound++;
                        }
                    }
                    return lowerBound;
                }
            }

            /// <summary>
            /// An address to a nonzero byte in or close to the upper bounds of the
            /// <see cref="HexFile"/>. Data after this point is either invalid or zero.
            /// </summary>
            public int UpperBound {
                get {
                    if (upperBound == -1) {
                        // The scan starts at the highest address, 0xFFFF, and walks down to the
                        // last set bit.
                        upperBound = 0xffff;
                        while (!parent.validityMap[upperBound]) {
                            upperBound--;
                        }
                    }
                    return upperBound;
                }
            }

            /// <summary>
            /// The size of the address space of the <see cref="HexFile"/>.
            /// </summary>
            public int Length {
                get { return parent.validityMap.Length; }
            }
        }

        private class HexFileParser : IDisposable {
            private TextReader reader;
            private int lineNumber;
            private bool eofRecordFound;

            public byte[] rawData;
            public BitArray validityMap;

            public HexFileParser(Stream s) {
                // Intel hex is plain ASCII text, so any byte outside that range cannot form a
                // valid hex digit.
                reader = new StreamReader(s, System.Text.Encoding.ASCII);
                rawData = new byte[0x10000];
                validityMap = new BitArray(0x10000);
            }

            public void Parse() {
                string line;
                while ((line = reader.ReadLine()) != null) {
                    // Counting before the record is parsed makes errors report 1-based line
                    // numbers.
                    lineNumber++;
                    // Any line after the EOF record is rejected, even an empty one.
                    if (eofRecordFound) {
                        ThrowError("EOF record found, but lines left.");
                    }
                    ParseRecord(line);
                }
                if (!eofRecordFound) {
                    ThrowError("No EOF record found.");
                }
            }

            private void ParseRecord(string line) {
                // The shortest record, ":LLAAAATTCC" with no data, has 11 characters.
                if (line.Length < 11) {
                    ThrowError("Invalid line length.");
                }
                if (line[0] != ':') {
                    ThrowError("Invalid line start symbol.");
                }
                // The checksum is checked before the length field, so a corrupt count gives a
                // checksum error first.
                CheckChecksum(line);
                int recordLength = HexStringToInt(line, 1, 1);
                // Each data byte is two hex digits, so 0x10 bytes need 16 * 2 + 11 = 43
                // characters.
                if (line.Length != (recordLength * 2 + 11)) {
                    // Minimal record has length 0x00 and total length 11 chars
                    ThrowError("Invalid line length.");
                }
                int loadOffset = HexStringToInt(line, 3, 2);
                // A record must end at or below 0xFFFF, so offset 0xFFF0 with 0x10 bytes (sum
                // 0x10000) is accepted.
                if ((loadOffset + recordLength) > 0x10000) {
                    ThrowError("Address out of range.");
                }
                int type = HexStringToInt(line, 7, 1);

                // Only data (0) and EOF (1) records are accepted here, and no extended address
                // records are allowed.
                switch (type) {
                case 0: // Data
                    for (int i = 0; i < recordLength; i++) {
                        // Overlapping records are allowed, and the later record wins.
                        rawData[loadOffset] = (byte)HexStringToInt(line, 9 + (i * 2), 1);
                        validityMap[loadOffset++] = true;
                    }
                    break;
                case 1: // EOF
                    if (recordLength != 0) {
                        ThrowError("Invalid EOF record.");
                    }
                    eofRecordFound = true;
                    break;
                default:
                    ThrowError("Invalid record type.");
                    break;
                }
            }

            private void CheckChecksum(string line) {
                uint cSum = 0;
                uint expected;
                // This sums every byte pair after the colon except the final checksum byte.
                for (int i = 1; i < line.Length - 2; i += 2) {
                    cSum += (uint)HexStringToInt(line, i, 1);
                }
                expected = (uint)HexStringToInt(line, line.Length - 2, 1);
                // The checksum is the two's complement of the low byte of the sum; for
                // ":00000001FF" the sum is 1 and ~1 + 1 masked to 0xFF gives 0xFF.
                if (((~cSum + 1) & 0xff) != expected) {
                    ThrowError("Invalid checksum.");
                }
            }

            /// <summary>
            /// count is in bytes, so count 2 reads four digits, most significant first; "1234"
            /// gives 0x1234.
            /// </summary>
            private int HexStringToInt(string s, int offset, int count) {
                int res = 0;
                while (count-- > 0) {
                    res = (res << 4) + HexCharToInt(s[offset++]);
                    res = (res << 4) + HexCharToInt(s[offset++]);
                }
                return res;
            }

            private int HexCharToInt(char c) {
                if ((c >= '0') && (c <= '9')) {
                    return c - '0';
                } else if ((c >= 'A') && (c <= 'F')) {
                    return (c - 'A') + 0xa;
                } else if ((c >= 'a') && (c <= 'f')) {
                    return (c - 'a') + 0xa;
                } else {
                    ThrowError("Invalid hex digit found.");
                    // This is never reached, because ThrowError always throws, but the compiler
                    // requires a return value.
                    return 0;
                }
            }

            private void ThrowError(string msg) {
                throw new Exception(string.Format("Error at line {0}: {1}", lineNumber, msg));
            }

            void IDisposable.Dispose() {
                reader.Dispose();
            }
        }
    }
}
