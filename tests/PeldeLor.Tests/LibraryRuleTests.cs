/*
 * Tests the rules of the board library's building blocks without a board. The tests cover how
 * request and response frames look on the wire, how a composite command splits into frames and
 * collects the replies, the TLV form of the EEPROM content, the parsing of command sequences, and
 * Intel-HEX checksums.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using IxviTec.Client;
using IxviTec.Client.Eeprom;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using IxviTec.Server.Scripting;
using IxviTec.Server.Util;
using Xunit;

namespace PeldeLor.Tests
{
    public class LibraryRuleTests
    {
        [Fact]
        public void RequestFrameIsEscapedAndEndsWithItsCrc()
        {
            RequestFrame frame = new RequestFrame { FrameNumber = 0x0410, CommandCode = 0x10 };
            frame.SetData(new byte[] { 0x10, 0x01 });

            byte[] wire = new RequestFrameEncoder().EncodeFrames(new[] { frame });

            // The expected bytes are start 10 01; frame number 04 10; command code 00 10; length
            // 00 02; data 10 01; CRC 70 40; and end 10 04. Every 0x10 inside the frame is doubled,
            // so it cannot be taken for a start or end marker.
            Assert.Equal(new byte[] { 0x10, 0x01, 0x04, 0x10, 0x10, 0x00, 0x10, 0x10, 0x00, 0x02, 0x10, 0x10, 0x01, 0x70, 0x40, 0x10, 0x04 }, wire);
        }

        [Fact]
        public void ResponseFramesAreDecodedAndBadOnesSkipped()
        {
            // The layout is the same as a request, with length 00 03 counting a status byte 06
            // placed before the two data bytes.
            byte[] ack = { 0x10, 0x01, 0x04, 0x10, 0x10, 0x00, 0x10, 0x10, 0x00, 0x03, 0x06, 0x10, 0x10, 0x01, 0x99, 0x83, 0x10, 0x04 };
            byte[] badCrc = (byte[])ack.Clone();
            // Index 15 is the second CRC byte, 0x83.
            badCrc[15] ^= 0xFF;
            byte[] esc = (byte[])ack.Clone();
            // Index 10 is the status byte; replacing it breaks the CRC too, which is why this
            // frame is decoded with CRC checking off.
            esc[10] = 0x1B;
            int used;

            IList frames = new ResponseFrameDecoder().DecodeFrames(ack, out used);
            ResponseFrame frame = (ResponseFrame)frames[0];
            Assert.Equal(new object[] { 0x0410, 0x10, ResponseFrameStatus.Ack }, new object[] { frame.FrameNumber, frame.CommandCode, frame.Status });
            Assert.Equal(new byte[] { 0x10, 0x01 }, frame.GetData());
            Assert.Equal(ack.Length, used);

            Assert.Empty(new ResponseFrameDecoder().DecodeFrames(badCrc, out used));
            ResponseFrameDecoder noCrc = new ResponseFrameDecoder { UseCRC = false };
            Assert.Equal(ResponseFrameStatus.Esc, ((ResponseFrame)noCrc.DecodeFrames(esc, out used)[0]).Status);
            // A frame cut off before its end marker yields nothing and consumes no bytes, so the
            // caller can keep them until more arrive.
            Assert.Empty(new ResponseFrameDecoder().DecodeFrames(new byte[] { 0x10, 0x01, 0x04, 0x10 }, out used));
            Assert.Equal(0, used);
        }

        /// <summary>
        /// A composite command made of a nested I2C read and a sleep; its return value is taken
        /// from the read.
        /// </summary>
        class ReadThenSleep : MetaCommand
        {
            protected override void PrepareCommand()
            {
                SubCommands.Add(new I2CReadMetaCommand(I2CBus.Bus0, 0xA0, 2, false));
                SubCommands.Add(new SleepCommand(100));
            }

            protected override void InterpretCommand()
            {
                internalReturnValue = SubCommands[0].ReturnValue;
            }
        }

        [Fact]
        public void MetaCommandFlattensNestedFramesAndSplitsTheReplies()
        {
            ReadThenSleep command = new ReadThenSleep();
            IList requests = command.GenerateRequestFrames();
            // The nested read and the sleep together give five frames, in this order of command
            // codes.
            Assert.Equal(new[] { 42, 43, 44, 42, 0x0B }, new[] {
                ((RequestFrame)requests[0]).CommandCode, ((RequestFrame)requests[1]).CommandCode, ((RequestFrame)requests[2]).CommandCode,
                ((RequestFrame)requests[3]).CommandCode, ((RequestFrame)requests[4]).CommandCode });
            // A second call again gives five frames, not ten, so generating frames does not pile
            // up sub-commands.
            Assert.Equal(5, command.GenerateRequestFrames().Count);

            ArrayList replies = new ArrayList();
            for (int i = 0; i < 5; i++)
                replies.Add(new ResponseFrame(0, i, ResponseFrameStatus.Ack, i == 2 ? new byte[] { 0x12, 0x34 } : new byte[0]));
            Assert.Equal(new byte[] { 0x12, 0x34 }, command.HandleResponseFrames(replies));

            // When a reply is missing, an exception is thrown instead of a partial result.
            replies[4] = null;
            Assert.Throws<IxviTecException>(() => command.HandleResponseFrames(replies));
        }

        [Fact]
        public void EepromContentIsReadBackFromItsTlvBytes()
        {
            EepromContent content = new EepromContent();
            content.BoardId = "AB12";
            content.BoardTypeMajor = "SP3x";
            content.HardwareRevision = 3;
            content.VoltageSources.Add(new VoltageSourceEntry(1, "VADJ1", 0x5A, 1, 1200, 3600, 9));
            byte[] tlv = TlvUtility.Encode(content);

            EepromContent read = TlvUtility.Decode(tlv);

            // The board ID "AB12" comes back padded to eight characters as "AB120000"; the other
            // fields come back as they were set.
            Assert.Equal(new object[] { "AB120000", "SP3x", 3, "VADJ1" },
                new object[] { read.BoardId, read.BoardTypeMajor, read.HardwareRevision, read.VoltageSources[0].Description });
            // Appending 0xFF bytes after the encoded data must not change the length the TLV data
            // is found to have.
            byte[] padded = new byte[tlv.Length + 8];
            tlv.CopyTo(padded, 0);
            for (int i = tlv.Length; i < padded.Length; i++) padded[i] = 0xFF;
            Assert.Equal(TlvUtility.ComputeLength(tlv), TlvUtility.ComputeLength(padded));
        }

        [Fact]
        public void CommandSequenceKeepsBoardAndParentPath()
        {
            // The board prefix and the parent path "GPIO:" carry over the semicolon to the second
            // command. The "?" marks a query, and the braced list {1,2} counts as one parameter,
            // which gives three parameters for Write.
            IList commands = new CommandParser().ParseCommandSequence("@BOARD1:GPIO:Read? A;Write A,0x3,{1,2}");

            ScriptingCommand read = (ScriptingCommand)commands[0], write = (ScriptingCommand)commands[1];
            Assert.Equal(new object[] { "BOARD1", "GPIO:Read", true, 1 }, new object[] { read.BoardId, read.CompoundCommandPath, read.IsQuery, read.Parameters.Count });
            Assert.Equal(new object[] { "BOARD1", "GPIO:Write", false, 3 }, new object[] { write.BoardId, write.CompoundCommandPath, write.IsQuery, write.Parameters.Count });
            // A trailing comma with no parameter after it is a scripting error.
            Assert.Throws<SibScriptingException>(() => new CommandParser().ParseCommandSequence("GPIO:Read A,"));
        }

        [Fact]
        public void IntelHexFileReadsRecordsAndRefusesABrokenChecksum()
        {
            // The data record puts 01 to 04 at 0x0010; its checksum E2 is 0x100 minus
            // 04+00+10+00+01+02+03+04 = 0x1E.
            string hex = ":020000040000FA\n:0400100001020304E2\n:00000001FF\n";
            IntelHexFile file = new IntelHexFile(Encoding.ASCII.GetBytes(hex));
            byte[] image = file.GetInternalBuffer().ToArray();
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, new[] { image[0x10], image[0x11], image[0x12], image[0x13] });

            Assert.Throws<IxviTecException>(() => new IntelHexFile(Encoding.ASCII.GetBytes(hex.Replace("E2", "E3"))));
        }
    }
}
