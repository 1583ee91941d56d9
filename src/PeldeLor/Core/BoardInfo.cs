/*
 * Converts between board description records and public fields. In the record layout, each record
 * is a tag byte, then a length byte, then that many value bytes. The constructors store a board
 * block and an optional firmware block. Decode then resets every field to a sentinel and walks
 * both blocks with GetNextTag, filling fields from the tags it recognizes. BoardInfoRaw goes the
 * other way for the board fields only: it writes a record for each field that differs from its
 * sentinel, so fields that were absent when decoded stay absent when encoded. The firmware-derived
 * values, which are the supported products and the four version numbers, are read but never
 * written back.
 */
using System;
using System.Collections.Generic;

namespace PeldeLor.Core
{
    /// <summary>
    /// Stores the Board Info.
    /// 
    /// Usage:
    ///  Board.BoardInfoRaw stores the entire structure read or written from the device
    /// </summary>
    public class BoardInfo
    {
        #region Public Enums
        /// <summary>
        /// Stored as one byte under tag 0x19. Decode casts whatever byte it reads, so an undefined
        /// value such as 7 is kept as (BoardType)7. The value 0xFF doubles as the not-set marker
        /// that keeps BoardInfoRaw from writing the tag.
        /// </summary>
        public enum BoardType : byte
        {
            MasterBoard = 0,
            FamilyBoard = 1,
            ModuleBoard = 2,
            Unknown = 0xFF
        };
        #endregion

        /// <summary>
        /// Before parsing, Decode sets each of these board fields to a sentinel: an empty string, a
        /// null array, 0xFF, 0xFFFF, DateTime.MinValue or Unknown. BoardInfoRaw treats that
        /// sentinel as absent and writes no record for it. DoNotUpdate has no sentinel and is
        /// always written.
        /// </summary>
        public string BoardSerialNumber;
        public string BoardTypeMajor;
        public string Description;
        public ushort HardwareRevision;
        public byte Patchlevel;
        public byte ErrorMarker;
        public byte[] Changelog;
        public string Producer;
        public byte[] VoltageSource;
        public byte[] GpioPin;
        public bool DoNotUpdate;
        public byte[] PushButton;
        public DateTime ProductionDate;
        public string BoardTypeMinor;
        public byte[] EepromFirmware;
        public BoardType Type;
        
        /// <summary>
        /// Filled only from the firmware block, and BoardInfoRaw never encodes these. Each version
        /// stays 0xFFFF when its tag is absent or is not exactly two bytes long.
        /// </summary>
        public List<string> SupportedProducts;
        public ushort FirmwareVersion;
        public ushort FpgaVersion;
        public ushort BaseFirmwareVersion;
        public ushort BootloaderVersion;

        /// <summary>
        /// Raw inputs kept from construction: Decode reads _BoardInfo and _FirmwareInfo, and the ID
        /// property exposes _BoardID.
        /// </summary>
        string _BoardID;
        byte[] _BoardInfo;
        byte[] _FirmwareInfo;

        /// <summary>
        /// A null board ID or a null board block throws. A null firmware block is accepted and
        /// simply leaves the firmware fields at their sentinels. The ID is stored directly, without
        /// the eight-character check that the ID setter applies.
        /// </summary>
        public BoardInfo(string BrdID, byte[] BrdInfo, byte[] FrmwrInfo)
        {
            if (BrdID == null || BrdInfo == null)
            {
                throw new Exception("Can not create Board info for empty data!");
            }

            _BoardID = BrdID;
            _BoardInfo = BrdInfo;
            _FirmwareInfo = FrmwrInfo;

            Decode();
        }

        /// <summary>
        /// A one-byte board block is shorter than a tag header, so GetNextTag stops at once and
        /// every field keeps its sentinel. The empty ID is likewise stored without going through
        /// the setter.
        /// </summary>
        public BoardInfo()
        {
            _BoardInfo = new byte[1];
            _FirmwareInfo = new byte[1];
            _BoardID = "";

            Decode();
        }

        /// <summary>
        /// Fields are reset first, so a tag missing from the data leaves its sentinel rather than
        /// some earlier value. Tags are read in data order, so a repeated tag overwrites the
        /// earlier value. For the fixed-size fields, a repeat with the wrong length sets the field
        /// back to its sentinel.
        /// </summary>
        void Decode()
        {
            BoardSerialNumber = "";
            BoardTypeMajor = "";
            Description = "";
            HardwareRevision = 0xFFFF;
            Patchlevel = 0xFF;
            ErrorMarker = 0xFF;
            Changelog = null;
            Producer = "";
            VoltageSource = null;
            GpioPin = null;
            DoNotUpdate = false;
            PushButton = null;
            ProductionDate = DateTime.MinValue;
            BoardTypeMinor = "";
            EepromFirmware = null;
            Type = BoardType.Unknown;

            SupportedProducts = new List<string>();
            FirmwareVersion = 0xFFFF;
            FpgaVersion = 0xFFFF;
            BaseFirmwareVersion = 0xFFFF;
            BootloaderVersion = 0xFFFF;

            // Shared by both parsing loops. GetNextTag moves offset past each record and reports
            // where the value starts and how long it is through valueOffset and length.
            int offset = 0;
            byte type;
            int length;
            int valueOffset;
            string strTemp;

            // The loop ends at the first record that GetNextTag rejects, so anything after a 0x00
            // or 0xFF tag, or after a truncated record, is ignored.
            while (GetNextTag(_BoardInfo, ref offset, _BoardInfo.Length, out type, out valueOffset, out length))
            {
                // Tags 0xF0 to 0xFD are skipped in both blocks.
                if (type >= 0xF0 && type <= 0xFD)
                {
                    continue;
                }

                switch (type)
                {
                    // Tags listed here with continue, and any tag with no case at all, leave every
                    // field untouched. Tags 0x14 and 0x15 are read only from the firmware block.
                    case 0x0A:
                        continue;

                    case 0x0B:
                        continue;

                    case 0x0C:
                        continue;

                    case 0x0D:
                        continue;

                    case 0x0E:
                        continue;

                    case 0x0F:
                        continue;

                    // Byte-array tags copy exactly length bytes starting at valueOffset. A
                    // zero-length record yields an empty array, not null, so BoardInfoRaw later
                    // writes it back as a tag with length 0.
                    case 0x12:
                        PushButton = new byte[length];
                        for (int Idx = 0; Idx < PushButton.Length; Idx++)
                        {
                            PushButton[Idx] = _BoardInfo[valueOffset + Idx];
                        }
                        break;

                    case 0x14:
                        continue;

                    case 0x15:
                        continue;

                    case 0xFE:
                        continue;

                    // Text tags map each byte to the char with the same code, so bytes 0x41 and
                    // 0x42 give AB. No other character encoding is applied.
                    case 0x01:
                        strTemp = "";
                        for (int Idx = valueOffset; Idx < (valueOffset + length); Idx++)
                        {
                            strTemp += ((char)_BoardInfo[Idx]).ToString();
                        }
                        BoardSerialNumber = strTemp;
                        break;

                    case 0x02:
                        strTemp = "";
                        for (int Idx = valueOffset; Idx < (valueOffset + length); Idx++)
                        {
                            strTemp += ((char)_BoardInfo[Idx]).ToString();
                        }
                        BoardTypeMajor = strTemp;
                        break;

                    case 0x03:
                        strTemp = "";
                        for (int Idx = valueOffset; Idx < (valueOffset + length); Idx++)
                        {
                            strTemp += ((char)_BoardInfo[Idx]).ToString();
                        }
                        Description = strTemp;
                        break;

                    // The two bytes are read high byte first: 0x01 then 0x23 gives 256 * 1 + 0x23
                    // = 0x0123. Any other length leaves 0xFFFF, and a stored 0xFFFF is then
                    // treated as not set by BoardInfoRaw.
                    case 0x04:
                        HardwareRevision = 0xFFFF;
                        if (length == 2)
                        {
                            HardwareRevision = (ushort)((256 * _BoardInfo[valueOffset]) + _BoardInfo[valueOffset + 1]);
                        }
                        break;

                    // Accepted only as a single byte. A stored value of 0xFF reads the same as not
                    // set, so BoardInfoRaw omits it.
                    case 0x05:
                        Patchlevel = 0xFF;
                        if (length == 1)
                        {
                            Patchlevel = _BoardInfo[valueOffset];
                        }
                        break;

                    case 0x06:
                        ErrorMarker = 0xFF;
                        if (length == 1)
                        {
                            ErrorMarker = _BoardInfo[valueOffset];
                        }
                        break;

                    case 0x07:
                        Changelog = new byte[length];
                        for (int Idx = 0; Idx < Changelog.Length; Idx++)
                        {
                            Changelog[Idx] = _BoardInfo[valueOffset + Idx];
                        }
                        break;

                    case 0x08:
                        strTemp = "";
                        for (int Idx = valueOffset; Idx < (valueOffset + length); Idx++)
                        {
                            strTemp += ((char)_BoardInfo[Idx]).ToString();
                        }
                        Producer = strTemp;
                        break;

                    case 0x09:
                        VoltageSource = new byte[length];
                        for (int Idx = 0; Idx < VoltageSource.Length; Idx++)
                        {
                            VoltageSource[Idx] = _BoardInfo[valueOffset + Idx];
                        }
                        break;

                    case 0x10:
                        GpioPin = new byte[length];
                        for (int Idx = 0; Idx < GpioPin.Length; Idx++)
                        {
                            GpioPin[Idx] = _BoardInfo[valueOffset + Idx];
                        }
                        break;

                    case 0x11:
                        // True only for a one-byte record holding exactly 1. A value of 2, a
                        // longer record or no record at all gives false.
                        DoNotUpdate = ((length == 1) && (_BoardInfo[valueOffset] == 1));
                        break;

                    case 0x13:
                        strTemp = "";
                        for (int Idx = valueOffset; Idx < (valueOffset + length); Idx++)
                        {
                            strTemp += ((char)_BoardInfo[Idx]).ToString();
                        }

                        // Format "d" with the invariant culture expects MM/dd/yyyy, the form
                        // BoardInfoRaw writes. Text that does not match leaves DateTime.MinValue,
                        // which BoardInfoRaw treats as no date.
                        try
                        {
                            ProductionDate = DateTime.ParseExact(strTemp, "d", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            ProductionDate = DateTime.MinValue;
                        }

                        break;

                    case 0x16:
                        strTemp = "";
                        for (int Idx = valueOffset; Idx < (valueOffset + length); Idx++)
                        {
                            strTemp += ((char)_BoardInfo[Idx]).ToString();
                        }
                        BoardTypeMinor = strTemp;
                        break;

                    case 0x18:
                        EepromFirmware = new byte[length];
                        for (int Idx = 0; Idx < EepromFirmware.Length; Idx++)
                        {
                            EepromFirmware[Idx] = _BoardInfo[valueOffset + Idx];
                        }
                        break;

                    // A wrong length resets the type to Unknown even if an earlier 0x19 record had
                    // set one.
                    case 0x19:
                        Type = BoardType.Unknown;
                        if (length == 1)
                        {
                            Type = (BoardType)_BoardInfo[valueOffset];
                        }
                        break;
                }
            }//while Next tag is board info tag

            // The firmware block is optional. When it is null, only the empty SupportedProducts
            // list and the 0xFFFF versions remain.
            if (_FirmwareInfo != null)
            {
                // offset still points past the last board record, so it must be reset before
                // walking the separate firmware array.
                offset = 0;
                while (GetNextTag(_FirmwareInfo, ref offset, _FirmwareInfo.Length, out type, out valueOffset, out length))
                {
                    if (type >= 0xF0 && type <= 0xFD)
                    {
                        continue;
                    }

                    switch (type)
                    {
                        // Unlike the other tags, each 0x14 record adds an entry. Repeated records
                        // therefore build a list in data order instead of overwriting one another.
                        case (byte)0x14:
                            strTemp = "";
                            for (int Idx = valueOffset; Idx < (valueOffset + length); Idx++)
                            {
                                strTemp += ((char)_FirmwareInfo[Idx]).ToString();
                            }
                            if (this.SupportedProducts == null)
                            {
                                this.SupportedProducts = new List<string>();
                            }
                            this.SupportedProducts.Add(strTemp);
                            continue;

                        // Each version is a two-byte value decoded high byte first, like
                        // HardwareRevision: bytes 0x02 and 0x05 give 0x0205.
                        case (byte)0x15:
                            if (length == 2)
                            {
                                FirmwareVersion = (ushort)((_FirmwareInfo[valueOffset] * 256) + _FirmwareInfo[valueOffset + 1]);
                            }
                            else
                            {
                                FirmwareVersion = 0xFFFF;
                            }
                            break;

                        case (byte)0x17:
                            if (length == 2)
                            {
                                FpgaVersion = (ushort)((_FirmwareInfo[valueOffset] * 256) + _FirmwareInfo[valueOffset + 1]);
                            }
                            else
                            {
                                FpgaVersion = 0xFFFF;
                            }
                            break;

                        case (byte)0x1A:
                            if (length == 2)
                            {
                                BaseFirmwareVersion = (ushort)((_FirmwareInfo[valueOffset] * 256) + _FirmwareInfo[valueOffset + 1]);
                            }
                            else
                            {
                                BaseFirmwareVersion = 0xFFFF;
                            }
                            break;

                        case (byte)0x1B:
                            if (length == 2)
                            {
                                BootloaderVersion = (ushort)((_FirmwareInfo[valueOffset] * 256) + _FirmwareInfo[valueOffset + 1]);
                            }
                            else
                            {
                                BootloaderVersion = 0xFFFF;
                            }
                            break;

                        default:
                            continue;
                    }
                }//while Next tag is firmware info tag
            }
        }

        /// <summary>
        /// Reads the record at offset and, when it is complete, moves offset past it and returns
        /// true. It returns false and leaves offset unchanged when fewer than two bytes remain,
        /// when the tag is 0x00 or 0xFF, or when the length byte claims more bytes than remain. For
        /// data 05 01 07 at offset 0, it returns tag 0x05, dataOffset 2 and dataLength 1, and sets
        /// offset to 3. The next call then sees 3 &lt; 3 + 2 and stops.
        /// </summary>
        private bool GetNextTag(byte[] data, ref int offset, int length, out byte tag, out int dataOffset, out int dataLength)
        {
            // Outputs are zeroed first so they hold defined values even when false is returned.
            dataLength = 0;
            dataOffset = 0;
            tag = 0;

            if (length < offset + 2)
            {
                return false;
            }

            tag = data[offset];

            if (tag == 0x00 || tag == 0xFF)
            {
                return false;
            }

            dataLength = data[offset + 1];
            dataOffset = offset + 2;

            // Checked against the end before offset moves, so a truncated record is never partly
            // consumed.
            if (length < dataOffset + dataLength)
            {
                return false;
            }

            offset = dataOffset + dataLength;

            return true;
        }

        /// <summary>
        /// The getter returns whatever was stored. The setter accepts only exactly eight characters
        /// and replaces anything else, such as a seven-character ID, with 00000000.
        /// </summary>
        public string ID
        {
            get
            {
                return _BoardID;
            }

            set
            {
                if (value.Length != 8)
                {
                    _BoardID = "00000000";
                }
                else
                {
                    _BoardID = value;
                }
            }
        }

        /// <summary>
        /// Builds a new byte array on each read, in the same tag-length-value layout that Decode
        /// parses, with records in a fixed order ending with 0x11. Each length must fit in one
        /// byte, so strings longer than 255 characters are cut to their first 255. The cut string
        /// is stored back into the public field, so reading this property can change those fields.
        /// </summary>
        public byte[] BoardInfoRaw
        {
            get
            {
                List<byte> retdata = new List<byte>();

                // Each char is written as its low byte only, so characters above 0xFF lose their
                // high byte. A 300-character serial number becomes 255 characters with length byte
                // 0xFF.
                if (BoardSerialNumber != "")
                {
                    if (BoardSerialNumber.Length > 255)
                    {
                        string strTemp = "";
                        for (int Idx = 0; Idx < 255; Idx++)
                        {
                            strTemp += BoardSerialNumber[Idx].ToString();
                        }
                        BoardSerialNumber = strTemp;
                    }
                    retdata.Add(0x01);
                    retdata.Add((byte)BoardSerialNumber.Length);
                    for (int Idx = 0; Idx < BoardSerialNumber.Length; Idx++)
                    {
                        retdata.Add((byte)BoardSerialNumber[Idx]);
                    }
                }
                if (BoardTypeMajor != "")
                {
                    if (BoardTypeMajor.Length > 255)
                    {
                        string strTemp = "";
                        for (int Idx = 0; Idx < 255; Idx++)
                        {
                            strTemp += BoardTypeMajor[Idx].ToString();
                        }
                        BoardTypeMajor = strTemp;
                    }

                    retdata.Add(0x02);
                    retdata.Add((byte)BoardTypeMajor.Length);
                    for (int Idx = 0; Idx < BoardTypeMajor.Length; Idx++)
                    {
                        retdata.Add((byte)BoardTypeMajor[Idx]);
                    }
                }
                if (BoardTypeMinor != "")
                {
                    if (BoardTypeMinor.Length > 255)
                    {
                        string strTemp = "";
                        for (int Idx = 0; Idx < 255; Idx++)
                        {
                            strTemp += BoardTypeMinor[Idx].ToString();
                        }
                        BoardTypeMinor = strTemp;
                    }

                    retdata.Add(0x16);
                    retdata.Add((byte)BoardTypeMinor.Length);
                    for (int Idx = 0; Idx < BoardTypeMinor.Length; Idx++)
                    {
                        retdata.Add((byte)BoardTypeMinor[Idx]);
                    }
                }
                if (Description != "")
                {
                    if (Description.Length > 255)
                    {
                        string strTemp = "";
                        for (int Idx = 0; Idx < 255; Idx++)
                        {
                            strTemp += Description[Idx].ToString();
                        }
                        Description = strTemp;
                    }

                    retdata.Add(0x03);
                    retdata.Add((byte)Description.Length);
                    for (int Idx = 0; Idx < Description.Length; Idx++)
                    {
                        retdata.Add((byte)Description[Idx]);
                    }
                }
                // 0xFFFF means not set. Otherwise the high byte is written first, so 0x0123 goes
                // out as 0x01 0x23, matching Decode.
                if (HardwareRevision != 0xFFFF)
                {
                    retdata.Add(0x04);
                    retdata.Add(0x02);
                    retdata.Add((byte)(HardwareRevision / 256));
                    retdata.Add((byte)(HardwareRevision & 0xFF));
                }
                if (Patchlevel != 0xFF)
                {
                    retdata.Add(0x05);
                    retdata.Add(0x01);
                    retdata.Add(Patchlevel);
                }
                if (ErrorMarker != 0xFF)
                {
                    retdata.Add(0x06);
                    retdata.Add(0x01);
                    retdata.Add(ErrorMarker);
                }
                // Byte arrays are capped differently from strings. A 300-byte Changelog is written
                // as 0x07, 0xFF and its first 255 bytes, while the field itself keeps all 300.
                if (Changelog != null)
                {
                    retdata.Add(0x07);
                    if (Changelog.Length > 255)
                    {
                        retdata.Add(0xFF);
                    }
                    else
                    {
                        retdata.Add((byte)Changelog.Length);
                    }
                    for (int Idx = 0; Idx < Changelog.Length; Idx++)
                    {
                        if (Idx >= 255)
                        {
                            break;
                        }
                        retdata.Add(Changelog[Idx]);
                    }
                }
                if (Producer != "")
                {
                    if (Producer.Length > 255)
                    {
                        string strTemp = "";
                        for (int Idx = 0; Idx < 255; Idx++)
                        {
                            strTemp += Producer[Idx].ToString();
                        }
                        Producer = strTemp;
                    }

                    retdata.Add(0x08);
                    retdata.Add((byte)Producer.Length);
                    for (int Idx = 0; Idx < Producer.Length; Idx++)
                    {
                        retdata.Add((byte)Producer[Idx]);
                    }
                }
                if (VoltageSource != null)
                {
                    retdata.Add(0x09);
                    if (VoltageSource.Length > 255)
                    {
                        retdata.Add(0xFF);
                    }
                    else
                    {
                        retdata.Add((byte)VoltageSource.Length);
                    }

                    for (int Idx = 0; Idx < VoltageSource.Length; Idx++)
                    {
                        if (Idx >= 255)
                        {
                            break;
                        }
                        retdata.Add(VoltageSource[Idx]);
                    }
                }
                if (GpioPin != null)
                {
                    retdata.Add(0x10);
                    if (GpioPin.Length > 255)
                    {
                        retdata.Add(0xFF);
                    }
                    else
                    {
                        retdata.Add((byte)GpioPin.Length);
                    }
                    for (int Idx = 0; Idx < GpioPin.Length; Idx++)
                    {
                        if (Idx >= 255)
                        {
                            break;
                        }
                        retdata.Add(GpioPin[Idx]);
                    }
                }
                if (PushButton != null)
                {
                    retdata.Add(0x12);
                    if (PushButton.Length > 255)
                    {
                        retdata.Add(0xFF);
                    }
                    else
                    {
                        retdata.Add((byte)PushButton.Length);
                    }
                    for (int Idx = 0; Idx < PushButton.Length; Idx++)
                    {
                        if (Idx >= 255)
                        {
                            break;
                        }
                        retdata.Add(PushButton[Idx]);
                    }
                }
                // DateTime.MinValue marks no date, so a date that failed to parse in Decode is not
                // written.
                if (ProductionDate != DateTime.MinValue)
                {
                    // The invariant culture keeps the "/" separator, giving the ten-character
                    // MM/dd/yyyy form that Decode parses. For example, 5 March 2021 becomes
                    // "03/05/2021".
                    string strTemp = ProductionDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);

                    retdata.Add(0x13);
                    retdata.Add((byte)strTemp.Length);
                    for (int Idx = 0; Idx < strTemp.Length; Idx++)
                    {
                        retdata.Add((byte)strTemp[Idx]);
                    }
                }
                if (EepromFirmware != null)
                {
                    retdata.Add(0x18);
                    if (EepromFirmware.Length > 255)
                    {
                        retdata.Add(0xFF);
                    }
                    else
                    {
                        retdata.Add((byte)EepromFirmware.Length);
                    }
                    for (int Idx = 0; Idx < EepromFirmware.Length; Idx++)
                    {
                        if (Idx >= 255)
                        {
                            break;
                        }
                        retdata.Add(EepromFirmware[Idx]);
                    }
                }
                // Any stored type other than Unknown is written, including values outside the
                // named members.
                if (Type != BoardType.Unknown)
                {
                    retdata.Add(0x19);
                    retdata.Add(0x01);
                    retdata.Add((byte)Type);
                }
                // Always written, so a block with no other field set still encodes as the three
                // bytes 0x11, 0x01 and then 0x00 or 0x01.
                retdata.Add(0x11);
                retdata.Add(0x01);
                if (DoNotUpdate)
                {
                    retdata.Add(0x01);
                }
                else
                {
                    retdata.Add(0x00);
                }
                return retdata.ToArray();
            }
        }
    }
}
