/*
 * Converts board EEPROM content to and from a tag-length-value byte layout, where each entry is
 * one tag byte, one length byte (0 to 255) and that many value bytes. Encode calls one writer per
 * field in a fixed order, and each writer goes through WriteTag; Encode then appends zero bytes
 * that end the tag list. Decode and DecodeFirmwareInfo walk the bytes with GetNextTag and pass
 * each tag to a reader that fills an EepromContent or a FirmwareContent. Changelog entries,
 * voltage sources, pins, buttons and stored firmware nest their own tag-length-value list inside
 * the outer value, and their readers parse it with the same GetNextTag, bounded to that value.
 * Multi-byte numbers are big-endian and text is ASCII; readers ignore numbers of the wrong size
 * and drop records that lack a required field.
 */
using System;
using System.Collections;
using System.Text;
using System.Globalization;
using System.IO;
using IxviTec.Client.Eeprom;

namespace IxviTec.Server.Util
{
    /// <summary>
    /// Encode/decode EEPROM content using TLV format
    /// </summary>
    internal class TlvUtility
    {
        /// <summary>
        /// Tag bytes 0x00 and 0xff never name a field, because GetNextTag treats either one as the
        /// end of the list.
        /// </summary>
        private const int DeletedFrameTag = 0xfe;
        /// <summary>
        /// Tags from 0xf0 through 0xfd inclusive are kept by Decode as raw ExtensionEntry bytes,
        /// and EncodeExtensions writes them back unchanged.
        /// </summary>
        private const int ReserverdForExtensionsStartTag = 0xf0;
        private const int ReserverdForExtensionsEndTag = 0xfd;

        /// <summary>
        /// Top-level tag numbers do not follow the order in Encode; for example, BoardTypeMinorTag
        /// (0x16) is written third, and Decode accepts tags in any order.
        /// </summary>
        private const int BoardSerialNumberTag = 0x01;
        private const int BoardTypeMajorTag = 0x02;
        private const int BoardTypeMinorTag = 0x16;
        private const int DescriptionTag = 0x03;

        private const int HardwareRevisionTag = 0x04;
        private const int PatchlevelTag = 0x05;
        private const int ErrorMarkerTag = 0x06;

        private const int ChangelogTag = 0x07;
        /// <summary>
        /// Sub-tags are only read inside the value of their parent tag, so they can reuse numbers
        /// that also name top-level tags (Changelog_DateTag equals BoardSerialNumberTag) without
        /// clashing.
        /// </summary>
        private const int Changelog_DateTag = 0x01;
        private const int Changelog_TextTag = 0x02;

        private const int ProductionDateTag = 0x13;
        private const int ProducerTag = 0x08;

        private const int VoltageSourceTag = 0x09;
        private const int VoltageSource_IDTag = 1;
        private const int VoltageSource_DescriptionTag = 2;
        private const int VoltageSource_I2CAddressTag = 3;
        private const int VoltageSource_TypeTag = 4;
        private const int VoltageSource_MinVoltageTag = 5;
        private const int VoltageSource_MaxVoltageTag = 6;
        private const int VoltageSource_VoltageStepsTag = 7;

        private const int GpioPinTag = 0x10;
        /// <summary>
        /// GpioPin_IDTag is 8 but is written first in each pin record; DecodeGpioPin collects
        /// fields by tag, so the order of sub-tags inside a record does not matter.
        /// </summary>
        private const int GpioPin_PinNumberTag = 1;
        private const int GpioPin_DescriptionTag = 2;
        private const int GpioPin_ConnectorTypeNameTag = 3;
        private const int GpioPin_DirectionTag = 4;
        private const int GpioPin_RequiredCurrentTag = 5;
        private const int GpioPin_MinVoltageTag = 6;
        private const int GpioPin_MaxVoltageTag = 7;
        private const int GpioPin_IDTag = 8;

        private const int DoNotUpdateTag = 0x11;

        private const int PushButtonTag = 0x12;
        private const int PushButton_IDTag = 1;
        private const int PushButton_NameTag = 2;
        private const int PushButton_ActiveLevelTag = 3;

        /// <summary>
        /// FirmwareProductTag through BootloaderVersionTag, except the two that follow, are read
        /// only by DecodeFirmwareInfo. Decode has no case for them and skips them.
        /// </summary>
        private const int FirmwareProductTag = 0x14;
        private const int FirmwareVersionTag = 0x15;
        private const int FpgaVersionTag = 0x17;
        private const int BaseFirmwareVersionTag = 0x1A;
        private const int BootloaderVersionTag = 0x1B;
        private const int EepromFirmwareTag = 0x18;
        private const int EepromFirmware_FirmwareVersionTag = 1;
        /// <summary>
        /// The product sub-tag inside a stored firmware record reuses FirmwareProductTag (0x14), so
        /// a product name carries the same tag number in both layouts.
        /// </summary>
        private const int EepromFirmware_Product = FirmwareProductTag;
        private const int EepromFirmware_StartAddressTag = 3;
        private const int EepromFirmware_ProgramLengthTag = 4;
        private const int BoardTypeTag = 0x19;


        /// <summary>
        /// Returns the number of bytes taken by the leading run of complete entries. It stops at a
        /// 0x00 or 0xff tag byte, a truncated header or a value running past the array, and the
        /// terminator itself is not counted. For 01 02 41 42 00 00, the first call consumes four
        /// bytes and the second sees tag 0, so the result is 4; an empty array, or one starting
        /// with 0x00, gives 0.
        /// </summary>
        public static int ComputeLength(byte[] tlvEncodedData)
        {
            byte tag;
            int offset = 0;
            int dataOffset;
            int dataLength;

            while (GetNextTag(tlvEncodedData, ref offset, tlvEncodedData.Length, out tag, out dataOffset, out dataLength))
            {
                if (tag == 0 || tag == 0xff)
                {
                    break;
                }
            }

            // offset still points at the entry GetNextTag rejected, because GetNextTag moves it
            // only when it succeeds.
            return offset;
        }

        /// <summary>
        /// Builds the full image: the top-level fields in a fixed order, then the repeatable
        /// records and raw extensions, then the terminator. Any value or nested record longer than
        /// 255 bytes makes WriteTag throw ArgumentException, and nothing is returned in that case.
        /// </summary>
        public static byte[] Encode(EepromContent eepromContent)
        {
            // 4096 is only the initial capacity, and the stream grows past it. That is why the
            // size is checked after writing instead of being limited while writing.
            MemoryStream buffer = new MemoryStream(4096);
            EncodeBoardId(buffer, eepromContent);
            EncodeBoardTypeMajor(buffer, eepromContent);
            EncodeBoardTypeMinor(buffer, eepromContent);
            EncodeDescription(buffer, eepromContent);
            EncodeHardwareRevision(buffer, eepromContent);
            EncodePatchLevel(buffer, eepromContent);
            EncodeErrorMarker(buffer, eepromContent);
            EncodeChangeLog(buffer, eepromContent);
            EncodeProductionDate(buffer, eepromContent);
            EncodeProducer(buffer, eepromContent);
            EncodeVoltageSources(buffer, eepromContent);
            EncodeIOPins(buffer, eepromContent);
            EncodeDoNotUpdate(buffer, eepromContent);
            EncodePushButtons(buffer, eepromContent);
            EncodeEepromFirmware(buffer, eepromContent);
            EncodeBoardType(buffer, eepromContent);
            EncodeExtensions(buffer, eepromContent);

            // make sure the data includes a tailing 00 byte to mark the end of the tags
            buffer.WriteByte(0x00);
            buffer.WriteByte(0x00);
            buffer.WriteByte(0x00);

            // The limit includes the three terminator bytes, so the tags alone may use at most
            // 4093 bytes. The whole content is encoded before this check can reject it.
            if (buffer.Position > 4096)
            {
                throw new ArgumentException("TLV encoded EEPROM tags exceed the 4096 byte limit.", "eepromContent");
            }

            return buffer.ToArray();
        }

        /// <summary>
        /// Reads top-level tags into a new EepromContent until GetNextTag stops. A single-value
        /// field takes the last valid occurrence, while repeatable records and extensions are
        /// appended in the order found. Fields whose tags never appear keep the values the
        /// EepromContent constructor gives them.
        /// </summary>
        public static EepromContent Decode(byte[] data)
        {
            byte tag;
            int offset;
            int dataOffset;
            int dataLength;

            EepromContent eepromContent = new EepromContent();

            offset = 0;
            // Parsing stops at the first terminator or damaged entry, and everything read before
            // that point is kept in the result.
            while (GetNextTag(data, ref offset, data.Length, out tag, out dataOffset, out dataLength))
            {
                // The extension range is tested before the switch, so those tags are kept as raw
                // bytes instead of falling through unrecognised.
                if (tag >= ReserverdForExtensionsStartTag && tag <= ReserverdForExtensionsEndTag)
                {
                    DecodeExtension(tag, data, dataOffset, dataLength, eepromContent);
                    continue;
                }
                
                // Tags with no case here, including the firmware-info tags, do nothing. GetNextTag
                // has already moved offset past their value, so decoding goes on with the next
                // entry.
                switch (tag)
                {
                    case BoardSerialNumberTag:
                        DecodeBoardSerialNumber(data, dataOffset, dataLength, eepromContent);
                        break;

                    case BoardTypeMajorTag:
                        DecodeBoardTypeMajor(data, dataOffset, dataLength, eepromContent);
                        break;

                    case BoardTypeMinorTag:
                        DecodeBoardTypeMinor(data, dataOffset, dataLength, eepromContent);
                        break;

                    case DescriptionTag:
                        DecodeDescription(data, dataOffset, dataLength, eepromContent);
                        break;

                    case HardwareRevisionTag:
                        DecodeHardwareRevision(data, dataOffset, dataLength, eepromContent);
                        break;

                    case PatchlevelTag:
                        DecodePatchlevel(data, dataOffset, dataLength, eepromContent);
                        break;

                    case ErrorMarkerTag:
                        DecodeErrorMarker(data, dataOffset, dataLength, eepromContent);
                        break;

                    case ChangelogTag:
                        DecodeChangelog(data, dataOffset, dataLength, eepromContent);
                        break;

                    case ProductionDateTag:
                        DecodeProductionDate(data, dataOffset, dataLength, eepromContent);
                        break;

                    case ProducerTag:
                        DecodeProducer(data, dataOffset, dataLength, eepromContent);
                        break;

                    case VoltageSourceTag:
                        DecodeVoltageSource(data, dataOffset, dataLength, eepromContent);
                        break;

                    case GpioPinTag:
                        DecodeGpioPin(data, dataOffset, dataLength, eepromContent);
                        break;

                    case DoNotUpdateTag:
                        DecodeDoNotUpdate(data, dataOffset, dataLength, eepromContent);
                        break;

                    case PushButtonTag:
                        DecodePushButton(data, dataOffset, dataLength, eepromContent);
                        break;

                    case EepromFirmwareTag:
                        DecodeEepromFirmware(data, dataOffset, dataLength, eepromContent);
                        break;
                    case BoardTypeTag:
                        DecodeBoardType(data, dataOffset, dataLength, eepromContent);
                        break;
                }
            }

            return eepromContent;
        }

        /// <summary>
        /// Walks the bytes the same way as Decode, but over a firmware information block, and only
        /// the product and version tags are recognised. Each product tag adds one name to
        /// SupportedProducts, while a version value of the wrong length leaves the existing value
        /// in place.
        /// </summary>
        public static FirmwareContent DecodeFirmwareInfo(byte[] data)
        {
            byte tag;
            int offset;
            int dataOffset;
            int dataLength;

            FirmwareContent fwContent = new FirmwareContent();

            offset = 0;
            while (GetNextTag(data, ref offset, data.Length, out tag, out dataOffset, out dataLength))
            {
                switch (tag)
                {
                    case FirmwareProductTag:
                        DecodeFirmwareProduct(data, dataOffset, dataLength, fwContent);
                        break;

                    case FirmwareVersionTag:
                        DecodeFirmwareVersion(data, dataOffset, dataLength, fwContent);
                        break;

                    case FpgaVersionTag:
                        DecodeFpgaVersion(data, dataOffset, dataLength, fwContent);
                        break;

                    case BaseFirmwareVersionTag:
                        DecodeBaseFirmwareVersion(data, dataOffset, dataLength, fwContent);
                        break;
                    case BootloaderVersionTag:
                        DecodeBootloaderVersion(data, dataOffset, dataLength, fwContent);
                        break;

                }
            }

            return fwContent;
        }

        #region Encoding

        /// <summary>
        /// Always writes exactly eight bytes: a longer ID is cut to its first eight characters and
        /// a shorter one is padded with ASCII '0'. For "AB12", GetBytes fills four bytes and the
        /// loop adds four 0x30 bytes, giving "AB120000".
        /// </summary>
        private static void EncodeBoardId(Stream buffer, EepromContent eepromContent)
        {
            byte[] value;

            string boardId = eepromContent.BoardId;
            value = new byte[8];
            // len is the number of bytes GetBytes wrote, one per character in ASCII, so padding
            // starts right after the copied characters.
            int len = Encoding.ASCII.GetBytes(boardId, 0, boardId.Length < 8 ? boardId.Length : 8, value, 0);
            while (len < value.Length)
            {
                value[len] = 0x30;    // 0
                ++len;
            }

            WriteTag(buffer, BoardSerialNumberTag, value);
        }

        private static void EncodeBoardTypeMajor(Stream buffer, EepromContent eepromContent)
        {
            // There is no length check here; WriteTag rejects any string longer than 255 bytes.
            byte[] value = Encoding.ASCII.GetBytes(eepromContent.BoardTypeMajor);
            WriteTag(buffer, BoardTypeMajorTag, value);
        }

        private static void EncodeBoardTypeMinor(Stream buffer, EepromContent eepromContent)
        {
            byte[] value = Encoding.ASCII.GetBytes(eepromContent.BoardTypeMinor);
            WriteTag(buffer, BoardTypeMinorTag, value);
        }

        private static void EncodeDescription(Stream buffer, EepromContent eepromContent)
        {
            byte[] value = Encoding.ASCII.GetBytes(eepromContent.Description);
            WriteTag(buffer, DescriptionTag, value);
        }

        /// <summary>
        /// Stored big-endian in two bytes, so only the low 16 bits are kept. For example, 0x0102
        /// becomes 01 02, and DecodeHardwareRevision rebuilds 0x0102 from it.
        /// </summary>
        private static void EncodeHardwareRevision(Stream buffer, EepromContent eepromContent)
        {
            byte[] value = new byte[2];
            value[0] = (byte)((eepromContent.HardwareRevision >> 8) & 0xff);
            value[1] = (byte)(eepromContent.HardwareRevision & 0xff);
            WriteTag(buffer, HardwareRevisionTag, value);
        }

        /// <summary>
        /// Only the low eight bits are written, so a patch level of 300 is stored as 44.
        /// </summary>
        private static void EncodePatchLevel(Stream buffer, EepromContent eepromContent)
        {
            byte[] value = new byte[1];
            value[0] = (byte)(eepromContent.PatchLevel & 0xff);
            WriteTag(buffer, PatchlevelTag, value);
        }

        private static void EncodeErrorMarker(Stream buffer, EepromContent eepromContent)
        {
            byte[] value = new byte[1];
            value[0] = (byte)(eepromContent.ErrorMarker & 0xff);
            WriteTag(buffer, ErrorMarkerTag, value);
        }

        /// <summary>
        /// Writes one ChangelogTag per entry, each holding a date sub-tag and a text sub-tag. The
        /// date uses the invariant short-date pattern "d", which DecodeChangelog also parses, so
        /// the value reads back the same on any machine culture. Because the nested record must fit
        /// in 255 bytes, the text can be at most 241 bytes: 255 minus 12 for the ten-character date
        /// sub-tag, minus 2 for the text header.
        /// </summary>
        private static void EncodeChangeLog(Stream buffer, EepromContent eepromContent)
        {
            MemoryStream changeLogBuffer = new MemoryStream();
            foreach (ChangeLogEntry changeLogEntry in eepromContent.ChangeLog)
            {
                // One stream is reused for every entry. Resetting its position and length drops
                // the previous entry's sub-tags, so each outer value holds only its own.
                changeLogBuffer.Position = 0;
                changeLogBuffer.SetLength(0);

                byte[] value = Encoding.ASCII.GetBytes(changeLogEntry.Date.ToString("d", CultureInfo.InvariantCulture));
                WriteTag(changeLogBuffer, Changelog_DateTag, value);

                value = Encoding.ASCII.GetBytes(changeLogEntry.Text);
                WriteTag(changeLogBuffer, Changelog_TextTag, value);

                // write ChangelogTag entry to main data buffer
                WriteTag(buffer, ChangelogTag, changeLogBuffer.ToArray());
            }
        }

        /// <summary>
        /// Uses the same invariant "d" pattern that DecodeProductionDate expects with ParseExact.
        /// </summary>
        private static void EncodeProductionDate(Stream buffer, EepromContent eepromContent)
        {
            String beolProductionDate = eepromContent.ProductionDate.ToString("d", CultureInfo.InvariantCulture);
            byte[] value = Encoding.ASCII.GetBytes(beolProductionDate);
            WriteTag(buffer, ProductionDateTag, value);
        }

        private static void EncodeProducer(Stream buffer, EepromContent eepromContent)
        {
            byte[] value = Encoding.ASCII.GetBytes(eepromContent.Producer);
            WriteTag(buffer, ProducerTag, value);
        }

        /// <summary>
        /// Each source becomes one VoltageSourceTag holding seven sub-tags. The ID, I2C address and
        /// type are one byte each, the description is ASCII, and the min voltage, max voltage and
        /// steps are big-endian 16-bit values. DecodeVoltageSource discards a record that lacks any
        /// of the seven, so all of them are always written.
        /// </summary>
        private static void EncodeVoltageSources(Stream buffer, EepromContent eepromContent)
        {
            MemoryStream voltageSourceBuffer = new MemoryStream();
            foreach (VoltageSourceEntry voltageSource in eepromContent.VoltageSources)
            {
                voltageSourceBuffer.Position = 0;
                voltageSourceBuffer.SetLength(0);

                // This one-byte array is refilled for three sub-tags. Reusing it works because
                // WriteTag writes the bytes into the stream before the next assignment.
                byte[] value = new byte[1];
                value[0] = (byte)(voltageSource.Id & 0xff);
                WriteTag(voltageSourceBuffer, VoltageSource_IDTag, value);

                value[0] = (byte)(voltageSource.I2cAddress & 0xff);
                WriteTag(voltageSourceBuffer, VoltageSource_I2CAddressTag, value);

                value[0] = (byte)(voltageSource.Type & 0xff);
                WriteTag(voltageSourceBuffer, VoltageSource_TypeTag, value);

                value = Encoding.ASCII.GetBytes(voltageSource.Description);
                WriteTag(voltageSourceBuffer, VoltageSource_DescriptionTag, value);

                // A new two-byte array is used for the 16-bit fields, high byte first; for
                // example, 3300 (0x0CE4) becomes 0C E4.
                value = new byte[2];
                value[0] = (byte)((voltageSource.MinVoltage >> 8) & 0xff);
                value[1] = (byte)(voltageSource.MinVoltage & 0xff);
                WriteTag(voltageSourceBuffer, VoltageSource_MinVoltageTag, value);

                value[0] = (byte)((voltageSource.MaxVoltage >> 8) & 0xff);
                value[1] = (byte)(voltageSource.MaxVoltage & 0xff);
                WriteTag(voltageSourceBuffer, VoltageSource_MaxVoltageTag, value);

                value[0] = (byte)((voltageSource.VoltageSteps >> 8) & 0xff);
                value[1] = (byte)(voltageSource.VoltageSteps & 0xff);
                WriteTag(voltageSourceBuffer, VoltageSource_VoltageStepsTag, value);

                // write VoltageSourceTag entry to main data buffer
                WriteTag(buffer, VoltageSourceTag, voltageSourceBuffer.ToArray());
            }
        }

        /// <summary>
        /// Writes one GpioPinTag per pin, holding the ID, required current, pin number list,
        /// optional direction, description, connector type name, and 16-bit min and max voltage.
        /// The pin list takes one byte per pin, so numbers above 255 keep only their low byte. Its
        /// length is also bounded by the 255-byte limit on the whole record.
        /// </summary>
        private static void EncodeIOPins(Stream buffer, EepromContent eepromContent)
        {
            MemoryStream gpioPinBuffer = new MemoryStream();
            foreach (IOPinEntry ioPin in eepromContent.IOPins)
            {
                gpioPinBuffer.Position = 0;
                gpioPinBuffer.SetLength(0);

                byte[] value = new byte[1];
                value[0] = (byte)(ioPin.Id & 0xff);
                WriteTag(gpioPinBuffer, GpioPin_IDTag, value);

                value[0] = (byte)(ioPin.RequiredCurrent & 0xff);
                WriteTag(gpioPinBuffer, GpioPin_RequiredCurrentTag, value);

                // An empty list still writes a zero-length sub-tag. DecodeGpioPin only accepts a
                // non-empty list, so such a pin is not read back.
                value = new byte[ioPin.PinNumbers.Count];
                for (int i = 0; i < ioPin.PinNumbers.Count; i++)
                {
                    value[i] = (byte)(ioPin.PinNumbers[i] & 0xff);
                }
                WriteTag(gpioPinBuffer, GpioPin_PinNumberTag, value);

                // Direction is left out when it is Unknown. DecodeGpioPin requires a known
                // direction, so such a pin is written but not restored on decode.
                if (ioPin.Direction != IOPinDirection.Unknown)
                {
                    value = new byte[1];
                    value[0] = (byte)ioPin.Direction;
                    WriteTag(gpioPinBuffer, GpioPin_DirectionTag, value);
                }

                value = Encoding.ASCII.GetBytes(ioPin.Description);
                WriteTag(gpioPinBuffer, GpioPin_DescriptionTag, value);

                value = Encoding.ASCII.GetBytes(ioPin.ConnectorTypeName);
                WriteTag(gpioPinBuffer, GpioPin_ConnectorTypeNameTag, value);

                value = new byte[2];
                value[0] = (byte)((ioPin.MinVoltage >> 8) & 0xff);
                value[1] = (byte)(ioPin.MinVoltage & 0xff);
                WriteTag(gpioPinBuffer, GpioPin_MinVoltageTag, value);

                value[0] = (byte)((ioPin.MaxVoltage >> 8) & 0xff);
                value[1] = (byte)(ioPin.MaxVoltage & 0xff);
                WriteTag(gpioPinBuffer, GpioPin_MaxVoltageTag, value);

                // write GpioPinTag entry to main data buffer
                WriteTag(buffer, GpioPinTag, gpioPinBuffer.ToArray());
            }
        }

        /// <summary>
        /// Written as a single 0 or 1 byte, which are the only two values DecodeDoNotUpdate
        /// accepts.
        /// </summary>
        private static void EncodeDoNotUpdate(Stream buffer, EepromContent eepromContent)
        {
            byte[] value = new byte[1];
            value[0] = eepromContent.DoNotUpdate ? (byte)1 : (byte)0;
            WriteTag(buffer, DoNotUpdateTag, value);
        }

        /// <summary>
        /// Each button becomes a PushButtonTag holding its one-byte ID, its active level when
        /// known, and its ASCII name. DecodePushButton needs all three, so a button with an Unknown
        /// level is written but not read back.
        /// </summary>
        private static void EncodePushButtons(Stream buffer, EepromContent eepromContent)
        {
            MemoryStream pushButtonBuffer = new MemoryStream();
            foreach (PushButtonEntry pushButton in eepromContent.PushButtons)
            {
                pushButtonBuffer.Position = 0;
                pushButtonBuffer.SetLength(0);

                byte[] value = new byte[1];
                value[0] = (byte)(pushButton.Id & 0xff);
                WriteTag(pushButtonBuffer, PushButton_IDTag, value);

                if (pushButton.ActiveLevel != ActiveLevel.Unknown)
                {
                    // The enum is stored as its numeric value cast to a byte, reusing the one-byte
                    // array already written for the ID.
                    value[0] = (byte)pushButton.ActiveLevel;
                    WriteTag(pushButtonBuffer, PushButton_ActiveLevelTag, value);
                }

                value = Encoding.ASCII.GetBytes(pushButton.Name);
                WriteTag(pushButtonBuffer, PushButton_NameTag, value);

                // write PushButtonTag entry to main data buffer
                WriteTag(buffer, PushButtonTag, pushButtonBuffer.ToArray());
            }
        }

        /// <summary>
        /// Writes one EepromFirmwareTag per stored firmware: version, start address and program
        /// length as big-endian 16-bit values, then one product sub-tag per product name.
        /// DecodeEepromFirmware keeps an entry only if it has at least one product, so an entry
        /// with an empty Products list does not come back.
        /// </summary>
        private static void EncodeEepromFirmware(Stream buffer, EepromContent eepromContent)
        {
            MemoryStream eepromFirmwareBuffer = new MemoryStream();
            foreach (EepromFirmwareEntry eepromFirmware in eepromContent.StoredFirmwareVersions)
            {
                eepromFirmwareBuffer.Position = 0;
                eepromFirmwareBuffer.SetLength(0);

                // The same two-byte array is refilled for each 16-bit field; WriteTag has already
                // written the previous contents to the stream.
                byte[] value = new byte[2];
                value[0] = (byte)((eepromFirmware.FirmwareVersion >> 8) & 0xff);
                value[1] = (byte)(eepromFirmware.FirmwareVersion & 0xff);
                WriteTag(eepromFirmwareBuffer, EepromFirmware_FirmwareVersionTag, value);

                value[0] = (byte)((eepromFirmware.StartAddress >> 8) & 0xff);
                value[1] = (byte)(eepromFirmware.StartAddress & 0xff);
                WriteTag(eepromFirmwareBuffer, EepromFirmware_StartAddressTag, value);

                value[0] = (byte)((eepromFirmware.ProgramLength >> 8) & 0xff);
                value[1] = (byte)(eepromFirmware.ProgramLength & 0xff);
                WriteTag(eepromFirmwareBuffer, EepromFirmware_ProgramLengthTag, value);

                foreach (string product in eepromFirmware.Products)
                {
                    value = Encoding.ASCII.GetBytes(product);
                    WriteTag(eepromFirmwareBuffer, EepromFirmware_Product, value);
                }

                // write EepromFirmwareTag entry to main data buffer
                WriteTag(buffer, EepromFirmwareTag, eepromFirmwareBuffer.ToArray());
            }
        }

        /// <summary>
        /// The tag is left out entirely when the type is Unknown, and Decode then never assigns
        /// Type.
        /// </summary>
        private static void EncodeBoardType(Stream buffer, EepromContent eepromContent)
        {
            if (eepromContent.Type != BoardType.Unknown)
            {
                byte[] value = new byte[1];
                value[0] = (byte)eepromContent.Type;
                WriteTag(buffer, BoardTypeTag, value);
            }
        }

        /// <summary>
        /// Extensions are written last, after every known field, using the tag and bytes stored in
        /// each ExtensionEntry. The same 255-byte limit applies to them.
        /// </summary>
        private static void EncodeExtensions(Stream buffer, EepromContent eepromContent)
        {
            foreach (ExtensionEntry extension in eepromContent.Extensions)
            {
                WriteTag(buffer, extension.Tag, extension.GetValue());
            }
        }


        /// <summary>
        /// Appends one entry: a tag byte, a length byte, then the value. The length must fit in one
        /// byte, which is the reason for the 255 limit, and the cast keeps only the low eight bits
        /// of tag. Both the outer list and every nested record are built with this method.
        /// </summary>
        private static void WriteTag(Stream buffer, int tag, byte[] value)
        {
            if (value.Length > 255)
            {
                throw new ArgumentException("Value must not have mor than 255 bytes.", "value");
            }

            buffer.WriteByte((byte)tag);
            buffer.WriteByte((byte)value.Length);
            buffer.Write(value, 0, value.Length);
        }

        #endregion


        #region Decoding 

        /// <summary>
        /// Copies the value into a new array, so the ExtensionEntry holds no reference into the
        /// input being decoded.
        /// </summary>
        private static void DecodeExtension(byte tag, byte[] data, int offset, int length, EepromContent eepromContent)
        {
            byte[] value = new byte[length];
            Buffer.BlockCopy(data, offset, value, 0, length);

            eepromContent.Extensions.Add(new ExtensionEntry(tag, value));
        }

        /// <summary>
        /// Takes all value bytes as ASCII without checking for the eight bytes EncodeBoardId
        /// writes, so '0' padding characters stay part of the ID.
        /// </summary>
        private static void DecodeBoardSerialNumber(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            eepromContent.BoardId = Encoding.ASCII.GetString(data, offset, length);
        }

        /// <summary>
        /// Text fields accept any length, and a zero-length value gives an empty string.
        /// </summary>
        private static void DecodeBoardTypeMajor(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            eepromContent.BoardTypeMajor = Encoding.ASCII.GetString(data, offset, length);
        }

        private static void DecodeBoardTypeMinor(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            eepromContent.BoardTypeMinor = Encoding.ASCII.GetString(data, offset, length);
        }

        private static void DecodeDescription(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            eepromContent.Description = Encoding.ASCII.GetString(data, offset, length);
        }

        /// <summary>
        /// Values of any length other than 2 are ignored, and the field keeps its previous value.
        /// Otherwise the high byte comes first, so 01 02 gives 258.
        /// </summary>
        private static void DecodeHardwareRevision(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            if (length == 2)
            {
                eepromContent.HardwareRevision = (data[offset] << 8) | (data[offset + 1]);
            }
        }

        /// <summary>
        /// Only a one-byte value is accepted, giving a result from 0 to 255; any other length is
        /// ignored.
        /// </summary>
        private static void DecodePatchlevel(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            if (length == 1)
            {
                eepromContent.PatchLevel = data[offset];
            }
        }

        private static void DecodeErrorMarker(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            if (length == 1)
            {
                eepromContent.ErrorMarker = data[offset];
            }
        }

        /// <summary>
        /// Parses the nested sub-tags of one changelog value. A date that fails to parse leaves
        /// changeDate at DateTime.MinValue, which then counts as missing. An entry is added only
        /// when both date and text are present, and if a sub-tag appears twice, the later one wins.
        /// </summary>
        private static void DecodeChangelog(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            int subOffset;
            int subLength;
            byte subTag;

            DateTime changeDate = DateTime.MinValue;
            string changeText = null;

            int i = offset;
            // GetNextTag is bounded to offset + length, so it cannot read into the next top-level
            // entry. A zero sub-tag byte or an overrunning sub-tag ends the nested loop early.
            while (GetNextTag(data, ref i, offset + length, out subTag, out subOffset, out subLength))
            {
                switch (subTag)
                {
                    case Changelog_DateTag:
                        try
                        {
                            changeDate = DateTime.ParseExact(Encoding.ASCII.GetString(data, subOffset, subLength), "d", CultureInfo.InvariantCulture);
                        }
                        catch
                        {
                            // could not parse date
                        }
                        break;

                    case Changelog_TextTag:
                        changeText = Encoding.ASCII.GetString(data, subOffset, subLength);
                        break;
                }
            }

            if (changeText != null && changeDate != DateTime.MinValue)
            {
                eepromContent.ChangeLog.Add(new ChangeLogEntry(changeDate, changeText));
            }

        }

        /// <summary>
        /// If the text does not match the invariant short-date pattern, the exception is swallowed
        /// and ProductionDate keeps its previous value.
        /// </summary>
        private static void DecodeProductionDate(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            string beolProductionDate = Encoding.ASCII.GetString(data, offset, length);

            try
            {
                eepromContent.ProductionDate = DateTime.ParseExact(beolProductionDate, "d", CultureInfo.InvariantCulture);
            }
            catch
            {
                // could not parse date
            }
        }

        private static void DecodeProducer(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            eepromContent.Producer = Encoding.ASCII.GetString(data, offset, length);
        }

        /// <summary>
        /// Collects the seven sub-tags of one voltage source, using -1 for a field not yet seen,
        /// since every valid value is 0 or more (0 to 255 for bytes, 0 to 65535 for 16-bit fields).
        /// The entry is added only when all seven were present with the right size. For example, a
        /// one-byte field stored in two bytes stays at -1, and the whole source is dropped.
        /// </summary>
        private static void DecodeVoltageSource(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            int subOffset;
            int subLength;
            byte subTag;

            int id = -1;    //we need to check for -1 -> if it stays -1 we should not add this voltage source!
            string description = null;
            int i2cAddress = -1;
            int type = -1;
            int minVoltage = -1;
            int maxVoltage = -1;
            int voltageSteps = -1;
            int i = offset;
            // The end limit offset + length keeps sub-tag parsing inside this one record.
            while (GetNextTag(data, ref i, offset + length, out subTag, out subOffset, out subLength))
            {
                switch (subTag)
                {
                    case VoltageSource_IDTag:
                        if (subLength == 1)
                        {
                            id = data[subOffset];
                        }
                        break;

                    case VoltageSource_DescriptionTag:
                        description = Encoding.ASCII.GetString(data, subOffset, subLength);
                        break;

                    case VoltageSource_I2CAddressTag:
                        if (subLength == 1)
                        {
                            i2cAddress = data[subOffset];
                        }
                        break;

                    case VoltageSource_TypeTag:
                        if (subLength == 1)
                        {
                            type = data[subOffset];
                        }
                        break;

                    case VoltageSource_MinVoltageTag:
                        if (subLength == 2)
                        {
                            minVoltage = (data[subOffset] << 8) | (data[subOffset + 1]);
                        }
                        break;

                    case VoltageSource_MaxVoltageTag:
                        if (subLength == 2)
                        {
                            maxVoltage = (data[subOffset] << 8) | (data[subOffset + 1]);
                        }
                        break;
                    case VoltageSource_VoltageStepsTag:
                        if (subLength == 2)
                        {
                            voltageSteps = (data[subOffset] << 8) | (data[subOffset + 1]);
                        }
                        break;
                }
            }

            if (id != -1 && description != null && i2cAddress != -1 && type != -1 && minVoltage != -1 && maxVoltage != -1 && voltageSteps != -1)
            {
                eepromContent.VoltageSources.Add(new VoltageSourceEntry(id, description, i2cAddress, type, minVoltage, maxVoltage, voltageSteps));
            }
        }

        /// <summary>
        /// Collects the sub-tags of one pin the same way, using null or -1 for missing values and
        /// IOPinDirection.Unknown for a missing or undefined direction. The pin is added only if
        /// all eight fields are present, the pin list is non-empty and the direction byte is a
        /// defined enum value.
        /// </summary>
        private static void DecodeGpioPin(byte[] data, int offset, int length, EepromContent eepromContent)
        {

            int subOffset;
            int subLength;
            byte subTag;

            int id = -1;    //we need to check for -1 -> if it stays -1 we should not add this pin!
            byte[] pinNumbers = null;
            string description = null;
            string connectorTypeName = null;
            int minVoltage = -1;
            int maxVoltage = -1;
            int requiredCurrent = -1;
            IOPinDirection direction = IOPinDirection.Unknown;

            int i = offset;
            while (GetNextTag(data, ref i, offset + length, out subTag, out subOffset, out subLength))
            {
                switch (subTag)
                {
                    case GpioPin_PinNumberTag:
                        if (subLength > 0)
                        {
                            // The pin numbers are copied out of the input, so the entry owns its
                            // own array.
                            pinNumbers = new byte[subLength];
                            Buffer.BlockCopy(data, subOffset, pinNumbers, 0, subLength);
                        }
                        break;

                    case GpioPin_DescriptionTag:
                        description = Encoding.ASCII.GetString(data, subOffset, subLength);
                        break;

                    case GpioPin_ConnectorTypeNameTag:
                        connectorTypeName = Encoding.ASCII.GetString(data, subOffset, subLength);
                        break;

                    case GpioPin_DirectionTag:
                        if (subLength == 1 && Enum.IsDefined(typeof(IOPinDirection), data[subOffset]))
                        {
                            direction = (IOPinDirection)data[subOffset];
                        }
                        break;

                    case GpioPin_RequiredCurrentTag:
                        if (subLength == 1)
                        {
                            requiredCurrent = data[subOffset];
                        }
                        break;

                    case GpioPin_MinVoltageTag:
                        if (subLength == 2)
                        {
                            minVoltage = (data[subOffset] << 8) | (data[subOffset + 1]);
                        }
                        break;

                    case GpioPin_MaxVoltageTag:
                        if (subLength == 2)
                        {
                            maxVoltage = (data[subOffset] << 8) | (data[subOffset + 1]);
                        }
                        break;

                    case GpioPin_IDTag:
                        if (subLength == 1)
                        {
                            id = data[subOffset];
                        }
                        break;
                }
            }

            if (id != -1 && pinNumbers != null && connectorTypeName != null && description != null && direction != IOPinDirection.Unknown && requiredCurrent != -1 && minVoltage != -1 && maxVoltage != -1)
            {
                eepromContent.IOPins.Add(new IOPinEntry(id, pinNumbers, description, connectorTypeName, direction, requiredCurrent, minVoltage, maxVoltage));
            }
        }

        /// <summary>
        /// Bytes other than 0 and 1 are ignored and leave DoNotUpdate unchanged; Convert.ToBoolean
        /// maps 1 to true and 0 to false.
        /// </summary>
        private static void DecodeDoNotUpdate(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            if (length == 1 && data[offset] <= 1)
            {
                eepromContent.DoNotUpdate = Convert.ToBoolean(data[offset]);
            }
        }

        /// <summary>
        /// Needs an ID, a name, and an active level that is defined and not Unknown; otherwise the
        /// button is discarded.
        /// </summary>
        private static void DecodePushButton(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            int subOffset;
            int subLength;
            byte subTag;

            int id = -1;    //we need to check for -1 -> if it stays -1 we should not add this button!
            string name = null;
            ActiveLevel activeLevel = ActiveLevel.Unknown;

            int i = offset;
            while (GetNextTag(data, ref i, offset + length, out subTag, out subOffset, out subLength))
            {
                switch (subTag)
                {
                    case PushButton_IDTag:
                        if (subLength == 1)
                        {
                            id = data[subOffset];
                        }
                        break;

                    case PushButton_NameTag:
                        name = Encoding.ASCII.GetString(data, subOffset, subLength);
                        break;

                    case PushButton_ActiveLevelTag:
                        if (subLength == 1 && Enum.IsDefined(typeof(ActiveLevel), data[subOffset]))
                        {
                            activeLevel = (ActiveLevel)data[subOffset];
                        }
                        break;
                }
            }

            if (id != -1 && name != null && activeLevel != ActiveLevel.Unknown)
            {
                eepromContent.PushButtons.Add(new PushButtonEntry(id, name, activeLevel));
            }
        }

        /// <summary>
        /// Collects the version, start address and program length as 16-bit values, and gathers
        /// every product sub-tag into a list. products stays null until the first product appears,
        /// so null means none was seen and the entry is dropped. When products are present, all
        /// three numbers must also have been two bytes long.
        /// </summary>
        private static void DecodeEepromFirmware(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            int subOffset;
            int subLength;
            byte subTag;

            int firmwareVersion = -1;    //we need to check for -1 -> if it stays -1 we should not add this firmware entry!
            IList products = null;
            int startAddress = -1;
            int programLength = -1;

            int i = offset;
            while (GetNextTag(data, ref i, offset + length, out subTag, out subOffset, out subLength))
            {
                switch (subTag)
                {
                    case EepromFirmware_FirmwareVersionTag:
                        if (subLength == 2)
                        {
                            firmwareVersion = (data[subOffset] << 8) | data[subOffset + 1];
                        }
                        break;

                    case EepromFirmware_Product:
                        if (products == null)
                        {
                            products = new ArrayList();
                        }
                        products.Add(Encoding.ASCII.GetString(data, subOffset, subLength));
                        break;

                    case EepromFirmware_StartAddressTag:
                        if (subLength == 2)
                        {
                            startAddress = (data[subOffset] << 8) | data[subOffset + 1];
                        }
                        break;

                    case EepromFirmware_ProgramLengthTag:
                        if (subLength == 2)
                        {
                            programLength = (data[subOffset] << 8) | data[subOffset + 1];
                        }
                        break;
                }
            }

            if (products != null && firmwareVersion != -1 && startAddress != -1 && programLength != -1)
            {
                eepromContent.StoredFirmwareVersions.Add(new EepromFirmwareEntry(firmwareVersion, products, startAddress, programLength));
            }
        }

        /// <summary>
        /// A one-byte value is stored only if it names a defined BoardType member; anything else
        /// leaves Type as it was.
        /// </summary>
        private static void DecodeBoardType(byte[] data, int offset, int length, EepromContent eepromContent)
        {
            if (length == 1 && Enum.IsDefined(typeof(BoardType), data[offset]))
            {
                eepromContent.Type = (BoardType)data[offset];
            }
        }

        /// <summary>
        /// Each product tag appends one name, so repeated tags build a list; text of any length is
        /// accepted.
        /// </summary>
        private static void DecodeFirmwareProduct(byte[] data, int offset, int length, FirmwareContent fwContent)
        {
            fwContent.SupportedProducts.Add(Encoding.ASCII.GetString(data, offset, length));
        }

        /// <summary>
        /// Accepts only a two-byte big-endian value; other lengths leave FirmwareVersion unchanged.
        /// </summary>
        private static void DecodeFirmwareVersion(byte[] data, int offset, int length, FirmwareContent fwContent)
        {
            if (length == 2)
            {
                fwContent.FirmwareVersion = (data[offset] << 8) | data[offset + 1];
            }
        }

        /// <summary>
        /// Uses the same two-byte rule as DecodeFirmwareVersion, applied to the FPGA version.
        /// </summary>
        private static void DecodeFpgaVersion(byte[] data, int offset, int length, FirmwareContent fwContent)
        {
            if (length == 2)
            {
                fwContent.FpgaVersion = (data[offset] << 8) | data[offset + 1];
            }
        }
        /// <summary>
        /// Uses the same two-byte rule, applied to the base firmware version.
        /// </summary>
        private static void DecodeBaseFirmwareVersion(byte[] data, int offset, int length, FirmwareContent fwContent)
        {
            if (length == 2)
            {
                fwContent.BaseFirmwareVersion = (data[offset] << 8) | data[offset + 1];
            }
        }

        /// <summary>
        /// Uses the same two-byte rule, applied to the bootloader version.
        /// </summary>
        private static void DecodeBootloaderVersion(byte[] data, int offset, int length, FirmwareContent fwContent)
        {
            if (length == 2)
            {
                fwContent.BootLoaderVersion = (data[offset] << 8) | data[offset + 1];
            }
        }


        /// <summary>
        /// Reads the entry at offset, treating length as the exclusive end of the readable range:
        /// the array length for the outer list, or offset plus value length for a nested record. It
        /// returns false without moving offset when fewer than two bytes remain, the tag is 0x00 or
        /// 0xff, or the value would run past the end; on success offset moves to the next entry.
        /// For 03 02 41 42 00 with offset 0 and length 5, it yields tag 3, dataOffset 2 and
        /// dataLength 2, and sets offset to 4. The next call finds 4 + 2 &gt; 5 and returns false.
        /// </summary>
        private static bool GetNextTag(byte[] data, ref int offset, int length, out byte tag, out int dataOffset, out int dataLength)
        {
            // The out values are set before any early return, as C# requires; callers must not use
            // them when false is returned.
            tag = (byte)0;
            dataLength = dataOffset = (byte)0;

            if (length < offset + 2)
            {
                return false;
            }

            tag = data[offset];
            // Either byte ends the list, so the zero bytes Encode appends stop every reader here.
            if (tag == 0 || tag == 0xff)
            {
                return false;
            }

            dataLength = data[offset + 1];
            dataOffset = offset + 2;

            // Checking against length rather than the array size stops a nested value from
            // claiming bytes beyond its parent.
            if (length < dataOffset + dataLength)
            {
                return false;
            }

            offset = dataOffset + dataLength;

            return true;
        }

        #endregion
    }
}
