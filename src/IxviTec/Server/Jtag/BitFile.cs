using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace IxviTec.Server.Jtag
{
  /// <summary>
  /// Holds the content of a bit file for an FPGA (.bit file).
  /// </summary>
  /// <remarks>
  /// A Bit file is the serialization of a FPGA configuration
  /// file (BIT file).<para/>
  /// The file is structured like this:<para/>
  /// - Unknown header always equal to '00 09 0F F0 0F F0 0F F0 0F F0 00 00 01'<para/>
  /// - 'a' byte<para/>
  /// - Short - Length of next string in bytes<para/>
  /// - String - Design name and version, in format
  /// &lt;design name&gt;;Version=&lt;version&gt;,  NULL terminated<para/>
  /// - 'b' byte<para/>
  /// - Short - Length of next string in bytes<para/>
  /// - String - Device name, NULL terminated<para/>
  /// - 'c' byte<para/>
  /// - Short - Length of next string in bytes<para/>
  /// - String - Creation date in "yyyy/M/d" format, NULL terminated<para/>
  /// - 'd' byte<para/>
  /// - Short - Length of next string in bytes<para/>
  /// - String - Creation time in "H:m:s" format, NULL terminated<para/>
  /// - 'e' byte<para/>
  /// - Int - Length of bitstream in bytes<para/>
  /// - Bitstream, n bytes.
  /// <para/>
  /// </remarks>
  internal class BitFile
  {
    private static readonly byte[] reverseBitsTable;

    private string designName;

    private DateTime creationDate;

    private string partName;
    private byte[] bitStream;

    static BitFile()
    {
      // Lookup table from a byte value to the same byte with its bit order reversed, indexed 0 to
      // 255. Bit 0 swaps with bit 7, bit 1 with bit 6, and so on, so 0x01 maps to 0x80 and 0x03
      // maps to 0xC0. Palindromic patterns such as 0x00, 0x18 and 0xFF map to themselves. Every
      // entry has to be present and correct, because the bitstream loop in ParseBitFile indexes
      // this table with every byte it reads.
      reverseBitsTable = new byte[256];
      reverseBitsTable[0x00] = 0x00;
      reverseBitsTable[0x01] = 0x80;
      reverseBitsTable[0x02] = 0x40;
      reverseBitsTable[0x03] = 0xC0;
      reverseBitsTable[0x04] = 0x20;
      reverseBitsTable[0x05] = 0xA0;
      reverseBitsTable[0x06] = 0x60;
      reverseBitsTable[0x07] = 0xE0;
      reverseBitsTable[0x08] = 0x10;
      reverseBitsTable[0x09] = 0x90;
      reverseBitsTable[0x0A] = 0x50;
      reverseBitsTable[0x0B] = 0xD0;
      reverseBitsTable[0x0C] = 0x30;
      reverseBitsTable[0x0D] = 0xB0;
      reverseBitsTable[0x0E] = 0x70;
      reverseBitsTable[0x0F] = 0xF0;

      reverseBitsTable[0x10] = 0x08;
      reverseBitsTable[0x11] = 0x88;
      reverseBitsTable[0x12] = 0x48;
      reverseBitsTable[0x13] = 0xC8;
      reverseBitsTable[0x14] = 0x28;
      reverseBitsTable[0x15] = 0xA8;
      reverseBitsTable[0x16] = 0x68;
      reverseBitsTable[0x17] = 0xE8;
      reverseBitsTable[0x18] = 0x18;
      reverseBitsTable[0x19] = 0x98;
      reverseBitsTable[0x1A] = 0x58;
      reverseBitsTable[0x1B] = 0xD8;
      reverseBitsTable[0x1C] = 0x38;
      reverseBitsTable[0x1D] = 0xB8;
      reverseBitsTable[0x1E] = 0x78;
      reverseBitsTable[0x1F] = 0xF8;

      reverseBitsTable[0x20] = 0x04;
      reverseBitsTable[0x21] = 0x84;
      reverseBitsTable[0x22] = 0x44;
      reverseBitsTable[0x23] = 0xC4;
      reverseBitsTable[0x24] = 0x24;
      reverseBitsTable[0x25] = 0xA4;
      reverseBitsTable[0x26] = 0x64;
      reverseBitsTable[0x27] = 0xE4;
      reverseBitsTable[0x28] = 0x14;
      reverseBitsTable[0x29] = 0x94;
      reverseBitsTable[0x2A] = 0x54;
      reverseBitsTable[0x2B] = 0xD4;
      reverseBitsTable[0x2C] = 0x34;
      reverseBitsTable[0x2D] = 0xB4;
      reverseBitsTable[0x2E] = 0x74;
      reverseBitsTable[0x2F] = 0xF4;

      reverseBitsTable[0x30] = 0x0C;
      reverseBitsTable[0x31] = 0x8C;
      reverseBitsTable[0x32] = 0x4C;
      reverseBitsTable[0x33] = 0xCC;
      reverseBitsTable[0x34] = 0x2C;
      reverseBitsTable[0x35] = 0xAC;
      reverseBitsTable[0x36] = 0x6C;
      reverseBitsTable[0x37] = 0xEC;
      reverseBitsTable[0x38] = 0x1C;
      reverseBitsTable[0x39] = 0x9C;
      reverseBitsTable[0x3A] = 0x5C;
      reverseBitsTable[0x3B] = 0xDC;
      reverseBitsTable[0x3C] = 0x3C;
      reverseBitsTable[0x3D] = 0xBC;
      reverseBitsTable[0x3E] = 0x7C;
      reverseBitsTable[0x3F] = 0xFC;

      reverseBitsTable[0x40] = 0x02;
      reverseBitsTable[0x41] = 0x82;
      reverseBitsTable[0x42] = 0x42;
      reverseBitsTable[0x43] = 0xC2;
      reverseBitsTable[0x44] = 0x22;
      reverseBitsTable[0x45] = 0xA2;
      reverseBitsTable[0x46] = 0x62;
      reverseBitsTable[0x47] = 0xE2;
      reverseBitsTable[0x48] = 0x12;
      reverseBitsTable[0x49] = 0x92;
      reverseBitsTable[0x4A] = 0x52;
      reverseBitsTable[0x4B] = 0xD2;
      reverseBitsTable[0x4C] = 0x32;
      reverseBitsTable[0x4D] = 0xB2;
      reverseBitsTable[0x4E] = 0x72;
      reverseBitsTable[0x4F] = 0xF2;

      reverseBitsTable[0x50] = 0x0A;
      reverseBitsTable[0x51] = 0x8A;
      reverseBitsTable[0x52] = 0x4A;
      reverseBitsTable[0x53] = 0xCA;
      reverseBitsTable[0x54] = 0x2A;
      reverseBitsTable[0x55] = 0xAA;
      reverseBitsTable[0x56] = 0x6A;
      reverseBitsTable[0x57] = 0xEA;
      reverseBitsTable[0x58] = 0x1A;
      reverseBitsTable[0x59] = 0x9A;
      reverseBitsTable[0x5A] = 0x5A;
      reverseBitsTable[0x5B] = 0xDA;
      reverseBitsTable[0x5C] = 0x3A;
      reverseBitsTable[0x5D] = 0xBA;
      reverseBitsTable[0x5E] = 0x7A;
      reverseBitsTable[0x5F] = 0xFA;

      reverseBitsTable[0x60] = 0x06;
      reverseBitsTable[0x61] = 0x86;
      reverseBitsTable[0x62] = 0x46;
      reverseBitsTable[0x63] = 0xC6;
      reverseBitsTable[0x64] = 0x26;
      reverseBitsTable[0x65] = 0xA6;
      reverseBitsTable[0x66] = 0x66;
      reverseBitsTable[0x67] = 0xE6;
      reverseBitsTable[0x68] = 0x16;
      reverseBitsTable[0x69] = 0x96;
      reverseBitsTable[0x6A] = 0x56;
      reverseBitsTable[0x6B] = 0xD6;
      reverseBitsTable[0x6C] = 0x36;
      reverseBitsTable[0x6D] = 0xB6;
      reverseBitsTable[0x6E] = 0x76;
      reverseBitsTable[0x6F] = 0xF6;

      reverseBitsTable[0x70] = 0x0E;
      reverseBitsTable[0x71] = 0x8E;
      reverseBitsTable[0x72] = 0x4E;
      reverseBitsTable[0x73] = 0xCE;
      reverseBitsTable[0x74] = 0x2E;
      reverseBitsTable[0x75] = 0xAE;
      reverseBitsTable[0x76] = 0x6E;
      reverseBitsTable[0x77] = 0xEE;
      reverseBitsTable[0x78] = 0x1E;
      reverseBitsTable[0x79] = 0x9E;
      reverseBitsTable[0x7A] = 0x5E;
      reverseBitsTable[0x7B] = 0xDE;
      reverseBitsTable[0x7C] = 0x3E;
      reverseBitsTable[0x7D] = 0xBE;
      reverseBitsTable[0x7E] = 0x7E;
      reverseBitsTable[0x7F] = 0xFE;

      reverseBitsTable[0x80] = 0x01;
      reverseBitsTable[0x81] = 0x81;
      reverseBitsTable[0x82] = 0x41;
      reverseBitsTable[0x83] = 0xC1;
      reverseBitsTable[0x84] = 0x21;
      reverseBitsTable[0x85] = 0xA1;
      reverseBitsTable[0x86] = 0x61;
      reverseBitsTable[0x87] = 0xE1;
      reverseBitsTable[0x88] = 0x11;
      reverseBitsTable[0x89] = 0x91;
      reverseBitsTable[0x8A] = 0x51;
      reverseBitsTable[0x8B] = 0xD1;
      reverseBitsTable[0x8C] = 0x31;
      reverseBitsTable[0x8D] = 0xB1;
      reverseBitsTable[0x8E] = 0x71;
      reverseBitsTable[0x8F] = 0xF1;

      reverseBitsTable[0x90] = 0x09;
      reverseBitsTable[0x91] = 0x89;
      reverseBitsTable[0x92] = 0x49;
      reverseBitsTable[0x93] = 0xC9;
      reverseBitsTable[0x94] = 0x29;
      reverseBitsTable[0x95] = 0xA9;
      reverseBitsTable[0x96] = 0x69;
      reverseBitsTable[0x97] = 0xE9;
      reverseBitsTable[0x98] = 0x19;
      reverseBitsTable[0x99] = 0x99;
      reverseBitsTable[0x9A] = 0x59;
      reverseBitsTable[0x9B] = 0xD9;
      reverseBitsTable[0x9C] = 0x39;
      reverseBitsTable[0x9D] = 0xB9;
      reverseBitsTable[0x9E] = 0x79;
      reverseBitsTable[0x9F] = 0xF9;

      reverseBitsTable[0xA0] = 0x05;
      reverseBitsTable[0xA1] = 0x85;
      reverseBitsTable[0xA2] = 0x45;
      reverseBitsTable[0xA3] = 0xC5;
      reverseBitsTable[0xA4] = 0x25;
      reverseBitsTable[0xA5] = 0xA5;
      reverseBitsTable[0xA6] = 0x65;
      reverseBitsTable[0xA7] = 0xE5;
      reverseBitsTable[0xA8] = 0x15;
      reverseBitsTable[0xA9] = 0x95;
      reverseBitsTable[0xAA] = 0x55;
      reverseBitsTable[0xAB] = 0xD5;
      reverseBitsTable[0xAC] = 0x35;
      reverseBitsTable[0xAD] = 0xB5;
      reverseBitsTable[0xAE] = 0x75;
      reverseBitsTable[0xAF] = 0xF5;

      reverseBitsTable[0xB0] = 0x0D;
      reverseBitsTable[0xB1] = 0x8D;
      reverseBitsTable[0xB2] = 0x4D;
      reverseBitsTable[0xB3] = 0xCD;
      reverseBitsTable[0xB4] = 0x2D;
      reverseBitsTable[0xB5] = 0xAD;
      reverseBitsTable[0xB6] = 0x6D;
      reverseBitsTable[0xB7] = 0xED;
      reverseBitsTable[0xB8] = 0x1D;
      reverseBitsTable[0xB9] = 0x9D;
      reverseBitsTable[0xBA] = 0x5D;
      reverseBitsTable[0xBB] = 0xDD;
      reverseBitsTable[0xBC] = 0x3D;
      reverseBitsTable[0xBD] = 0xBD;
      reverseBitsTable[0xBE] = 0x7D;
      reverseBitsTable[0xBF] = 0xFD;

      reverseBitsTable[0xC0] = 0x03;
      reverseBitsTable[0xC1] = 0x83;
      reverseBitsTable[0xC2] = 0x43;
      reverseBitsTable[0xC3] = 0xC3;
      reverseBitsTable[0xC4] = 0x23;
      reverseBitsTable[0xC5] = 0xA3;
      reverseBitsTable[0xC6] = 0x63;
      reverseBitsTable[0xC7] = 0xE3;
      reverseBitsTable[0xC8] = 0x13;
      reverseBitsTable[0xC9] = 0x93;
      reverseBitsTable[0xCA] = 0x53;
      reverseBitsTable[0xCB] = 0xD3;
      reverseBitsTable[0xCC] = 0x33;
      reverseBitsTable[0xCD] = 0xB3;
      reverseBitsTable[0xCE] = 0x73;
      reverseBitsTable[0xCF] = 0xF3;

      reverseBitsTable[0xD0] = 0x0B;
      reverseBitsTable[0xD1] = 0x8B;
      reverseBitsTable[0xD2] = 0x4B;
      reverseBitsTable[0xD3] = 0xCB;
      reverseBitsTable[0xD4] = 0x2B;
      reverseBitsTable[0xD5] = 0xAB;
      reverseBitsTable[0xD6] = 0x6B;
      reverseBitsTable[0xD7] = 0xEB;
      reverseBitsTable[0xD8] = 0x1B;
      reverseBitsTable[0xD9] = 0x9B;
      reverseBitsTable[0xDA] = 0x5B;
      reverseBitsTable[0xDB] = 0xDB;
      reverseBitsTable[0xDC] = 0x3B;
      reverseBitsTable[0xDD] = 0xBB;
      reverseBitsTable[0xDE] = 0x7B;
      reverseBitsTable[0xDF] = 0xFB;

      reverseBitsTable[0xE0] = 0x07;
      reverseBitsTable[0xE1] = 0x87;
      reverseBitsTable[0xE2] = 0x47;
      reverseBitsTable[0xE3] = 0xC7;
      reverseBitsTable[0xE4] = 0x27;
      reverseBitsTable[0xE5] = 0xA7;
      reverseBitsTable[0xE6] = 0x67;
      reverseBitsTable[0xE7] = 0xE7;
      reverseBitsTable[0xE8] = 0x17;
      reverseBitsTable[0xE9] = 0x97;
      reverseBitsTable[0xEA] = 0x57;
      reverseBitsTable[0xEB] = 0xD7;
      reverseBitsTable[0xEC] = 0x37;
      reverseBitsTable[0xED] = 0xB7;
      reverseBitsTable[0xEE] = 0x77;
      reverseBitsTable[0xEF] = 0xF7;

      reverseBitsTable[0xF0] = 0x0F;
      reverseBitsTable[0xF1] = 0x8F;
      reverseBitsTable[0xF2] = 0x4F;
      reverseBitsTable[0xF3] = 0xCF;
      reverseBitsTable[0xF4] = 0x2F;
      reverseBitsTable[0xF5] = 0xAF;
      reverseBitsTable[0xF6] = 0x6F;
      reverseBitsTable[0xF7] = 0xEF;
      reverseBitsTable[0xF8] = 0x1F;
      reverseBitsTable[0xF9] = 0x9F;
      reverseBitsTable[0xFA] = 0x5F;
      reverseBitsTable[0xFB] = 0xDF;
      reverseBitsTable[0xFC] = 0x3F;
      reverseBitsTable[0xFD] = 0xBF;
      reverseBitsTable[0xFE] = 0x7F;
      reverseBitsTable[0xFF] = 0xFF;
    }

    /// <summary>
    /// Creates a new instance of the <see cref="BitFile"/> type.
    /// </summary>
    /// <param name="path">File path of bit file.</param>
    /// <exception cref="ArgumentNullException"><paramref name="path"/> is <see langword="null" />.</exception>
    public BitFile(string path)
    {
      if (path == null)
      {
        throw new ArgumentNullException("path");
      }
            
      // FileShare.Read lets other readers open the file while it is being parsed. The file is
      // closed again as soon as parsing finishes.
      using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
      {
        ParseBitFile(stream);
      }
    }

    /// <summary>
    /// Creates a new instance of the <see cref="BitFile"/> type.
    /// </summary>
    /// <param name="bitFile">The content of a bit file.</param>
    /// <exception cref="ArgumentNullException"><paramref name="bitFile"/> is <see langword="null" />.</exception>
    public BitFile(byte[] bitFile)
    {
      if (bitFile == null)
      {
        throw new ArgumentNullException("bitFile");
      }
            
      // The stream is created read-only and is not written to. It is not disposed here.
      var stream = new MemoryStream(bitFile, false);
      ParseBitFile(stream);
    }

    /// <summary>
    /// Creates a new instance of the <see cref="BitFile"/> type.
    /// </summary>
    /// <param name="s">Stream to read from.</param>
    /// <exception cref="ArgumentNullException"><paramref name="s"/> is <see langword="null" />.</exception>
    public BitFile(Stream s)
    {
      if (s == null)
      {
        throw new ArgumentNullException("s");
      }
      
      // Parsing starts at the current position of s and reads to its end. The caller keeps
      // ownership of the stream and remains responsible for closing it.
      ParseBitFile(s);
    }

    /// <summary>
    /// Gets the design name of the bit file.
    /// </summary>
    /// <value>
    /// The design name of the bit file.
    /// </value>
    public string DesignName
    {
      get
      {
        return designName;
      }
    }

    /// <summary>
    /// Gets the part name of the bit file.
    /// </summary>
    /// <value>
    /// The part name of the bit file.
    /// </value>
    public string PartName
    {
      get
      {
        return partName;
      }
    }

    /// <summary>
    /// Gets the creation timestamp of the bit file.
    /// </summary>
    /// <value>
    /// The creation timestamp of the bit file.
    /// </value>
    public DateTime CreationDate
    {
      get
      {
        return creationDate;
      }
    }

    /// <summary>
    /// Gets the count of bits of the bit file.
    /// </summary>
    /// <value>
    /// The count of bits of the bit file.
    /// </value>
    public int BitCount
    {
      get
      {
        // The count is always a multiple of 8. If the bitstream holds more than 268435455 bytes,
        // this multiplication overflows int.
        return bitStream.Length * 8;
      }
    }

    /// <summary>
    /// Gets the content of the bit file.
    /// </summary>
    /// <returns>
    /// The content of the bit file.
    /// </returns>
    public byte[] GetBitStream()
    {
      return bitStream;
    }

    /// <summary>
    /// Fields are read strictly in the order a, b, c, d, e, because each is preceded by its key
    /// byte. Any mismatch, any truncation, or any date or time that fails to parse throws
    /// ArgumentException. On failure the object is never constructed.
    /// </summary>
    private void ParseBitFile(Stream s)
    {
      var buffer = new byte[13];
      // The header has a fixed length, and all 13 bytes are compared against constant values.
      Read(s, buffer);

      // The file begins with a 13 byte header.
      CheckValue(buffer[0], 0x00);
      CheckValue(buffer[1], 0x09);
      CheckValue(buffer[2], 0x0F);
      CheckValue(buffer[3], 0xF0);
      CheckValue(buffer[4], 0x0F);
      CheckValue(buffer[5], 0xF0);
      CheckValue(buffer[6], 0x0F);
      CheckValue(buffer[7], 0xF0);
      CheckValue(buffer[8], 0x0F);
      CheckValue(buffer[9], 0xF0);
      CheckValue(buffer[10], 0x00);
      CheckValue(buffer[11], 0x00);
      CheckValue(buffer[12], 0x01);

      // The next field is a key value: 'a'.
      CheckValue(ReadByte(s), 0x61);

      // Design name and version.
      int count = ReadByte(s) << 8 | ReadByte(s);
      designName = string.Empty;
      if (count > 0)
      {
        buffer = new byte[count];
        Read(s, buffer);
        // The last byte of the field is left out because the string is NULL terminated. A length
        // of 1 gives an empty name. Characters outside ASCII are replaced during decoding.
        designName = Encoding.ASCII.GetString(buffer, 0, count - 1);
      }

      // The next field is a key value: 'b'.
      CheckValue(ReadByte(s), 0x62);

      // Part name.
      count = ReadByte(s) << 8 | ReadByte(s);
      partName = string.Empty;
      if (count > 0)
      {
        buffer = new byte[count];
        Read(s, buffer);
        partName = Encoding.ASCII.GetString(buffer, 0, count - 1);
      }

      // The next field is a key value: 'c'.
      CheckValue(ReadByte(s), 0x63);

      // Date the bit file was created.
      count = ReadByte(s) << 8 | ReadByte(s);
      // DateTime.MinValue is kept as the value when the date field is empty. If the time field is
      // also empty, the property returns MinValue.
      creationDate = DateTime.MinValue;
      if (count > 0)
      {
        buffer = new byte[count];
        Read(s, buffer);
        string tmp = Encoding.ASCII.GetString(buffer, 0, count - 1);
        try
        {
          creationDate = DateTime.ParseExact(tmp, "yyyy/M/d", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        }
        catch (Exception ex)
        {
          // Wrapped so that callers see the same ArgumentException type for every parse failure.
          // The original exception is kept as the inner exception.
          throw new ArgumentException("Error while parsing date section.", ex);
        }
      }

      // The next field is a key value: 'd'.
      CheckValue(ReadByte(s), 0x64);

      // Time the bit file was created.
      count = ReadByte(s) << 8 | ReadByte(s);
      if (count > 0)
      {
        buffer = new byte[count];
        Read(s, buffer);
        string tmp = Encoding.ASCII.GetString(buffer, 0, count - 1);
        try
        {
          // Only the time of day is added to the date read from the 'c' field. If that field had
          // length zero, the result is DateTime.MinValue plus this time.
          creationDate += DateTime.ParseExact(tmp, "H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces).TimeOfDay;
        }
        catch (Exception ex)
        {
          throw new ArgumentException("Error while parsing time section.", ex);
        }
      }

      // The next field is a key value: 'e'.
      CheckValue(ReadByte(s), 0x65);

      // Length of bitstream.
      count = ReadByte(s) << 24 | ReadByte(s) << 16 | ReadByte(s) << 8 | ReadByte(s);

      // Read the bitstream.
      bitStream = new byte[count];
      for (int i = 0; i < count; i++)
      {
        // Each byte is stored with its bit order reversed, so the most significant bit of a file
        // byte becomes the least significant bit here, for example 0x01 becomes 0x80 and 0x0B
        // becomes 0xD0. GetBitStream and BitCount therefore report the reversed bytes, not the
        // file bytes.
        bitStream[i] = reverseBitsTable[ReadByte(s)];
      }

      // Ensure that we're now at the end of the file.
      if (s.ReadByte() != -1)
      {
        throw new ArgumentException("End of stream expected, but not reached.");
      }
    }

    /// <summary>
    /// Raises ArgumentException if value differs from expected. The message shows both values as
    /// two hex digits, for example "Parse error: 61 expected but 62 found."
    /// </summary>
    private static void CheckValue(int value, int expected)
    {
      if (value != expected)
      {
        throw new ArgumentException(string.Format("Parse error: {0:X2} expected but {1:X2} found.", expected, value));
      }
    }

    /// <summary>
    /// Converts the -1 end of stream returned by Stream.ReadByte into an exception. Callers can
    /// therefore treat the result as a byte from 0 to 255.
    /// </summary>
    private static int ReadByte(Stream s)
    {
      const int EOF = -1;

      int result = s.ReadByte();
      if (result == EOF)
      {
        throw new ArgumentException("Unexpected end of stream.");
      }
      return result;
    }

    private static void Read(Stream s, byte[] buffer)
    {
      // Read is called repeatedly until the whole buffer is filled. Parsing stops with this error
      // only when the stream ends before that.
      int offset = 0;
      while (offset < buffer.Length)
      {
        int read = s.Read(buffer, offset, buffer.Length - offset);
        if (read <= 0)
        {
          throw new ArgumentException("Unexpected end of stream.");
        }
        offset += read;
      }
    }
  }
}
