/*
 * Tests HexFileInterpreter on small Intel-HEX files written to temporary files. The tests check
 * how records land in sectors, how gaps are filled, where the CRC is appended, that generated
 * output reads back unchanged, and that bad lines are refused.
 */
using System;
using System.IO;
using System.Linq;
using PeldeLor.Core;
using Xunit;

namespace PeldeLor.Tests
{
    public class HexFileInterpreterTests
    {
        /// <summary>
        /// The temporary file is deleted even when reading throws, so the refusal tests leave
        /// nothing behind.
        /// </summary>
        static HexFileInterpreter Read(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            try
            {
                // Two sectors start at 0x10003C00 and 0x10004000, and 0x69 is the byte that fills
                // gaps, as the first test's line data shows.
                HexFileInterpreter hex = new HexFileInterpreter(new[] { 0x10003C00, 0x10004000 }, new[] { 0x3FF, 0x3FF }, 0x69);
                hex.ReadInFile(path);
                return hex;
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ExtendedAddressesLandInTheirSectorWithFillAndCrc()
        {
            // The type-4 record sets the upper address to 0x1000, so AA and BB land at 0x10003C01
            // and 0x10003C02 in the first sector; the checksum 5C is the two's complement of the
            // low byte of 02+3C+01+00+AA+BB = 0x2A4.
            HexFileInterpreter hex = Read(":020000041000EA", ":023C0100AABB5C", ":00000001FF");

            Assert.Equal(new[] { true, false }, hex.SectorsWritten);
            Assert.Equal(new[] { 0x10003C00 }, hex.GetLineBasedAddresses());
            int[,] line = hex.GetLineBasedData(hex.GetLineBasedAddresses());
            Assert.Equal(new[] { 0x69, 0xAA, 0xBB, 0x69 }, new[] { line[0, 0], line[0, 1], line[0, 2], line[0, 3] });

            hex.AppendCRC16();
            line = hex.GetLineBasedData(hex.GetLineBasedAddresses());
            // The two CRC bytes follow the data at 0x10003C03 and 0x10003C04, and overwrite the
            // fill byte that stood at 0x10003C03.
            Assert.Equal(new[] { 0x2D, 0x63 }, new[] { line[0, 3], line[0, 4] });
            Assert.Equal(0x10003C04, hex._SectorMaxAdressInclCRC[0]);
        }

        [Fact]
        public void GeneratedHexReadsBackAndMalformedLinesAreRefused()
        {
            // The second pair of records puts 11 and 22 at 0x10004000, in the second sector, so
            // both sectors are represented when the output is generated.
            HexFileInterpreter hex = Read(":020000041000EA", ":023C0100AABB5C", ":020000041000EA", ":0240000011228B", ":00000001FF");

            HexFileInterpreter again = Read(hex.GenerateHexString());

            Assert.Equal(hex.DataPairs.Select(p => p[0] + "=" + p[1]), again.DataPairs.Select(p => p[0] + "=" + p[1]));
            Assert.Equal(":00000001FF", hex.GenerateHexString().Last());
            // The checksum is one more than the correct 5C, and the second line lacks the leading
            // colon.
            Assert.ThrowsAny<Exception>(() => Read(":023C0100AABB5D"));
            Assert.ThrowsAny<Exception>(() => Read("023C0100AABB5C"));
        }
    }
}
