using System.Collections;
using System.Linq;
using IxviTec.Client;
using IxviTec.Server;
using Xunit;

namespace PeldeLor.Tests
{
    /// <summary>
    /// The README's example of the board library, on the stand-in's default SIB V2.0 board.
    /// </summary>
    public class LibraryExample
    {
        [Fact]
        public void FindOpenAndUseAMasterBoard()
        {
            // Resetting the settings gives a board state that does not depend on earlier tests.
            ProgramWindow.UseSettings(null); // the default stand-in boards, plugged in anew

            SibConfiguration.ConfigureFromAppConfig();
            MasterBoardManager manager = MasterBoardManager.Instance;
            manager.Enabled = true;
            MasterBoard board = manager.GetConnectedMasterBoards().First(b => b.MasterBoardType == MasterBoardType.Sib);
            board.Open();
            board.Reset();
            Assert.Equal("SIB2M001", board.EepromContent.BoardId);
            Assert.Equal("SP3x", board.GetConnectedSubboards()[0].EepromContent.BoardTypeMajor);

            board.SetVoltage(1, 3000);
            // A tolerance of ten around the 3000 that was set.
            Assert.InRange(board.GetVoltage(1), 2990, 3010);
            ITransaction transaction = board.CreateTransaction();
            board.GpioWrite(GpioPort.C, 0xFF, 0x5A, transaction);
            board.GpioRead(GpioPort.C, transaction);
            IList results = transaction.Execute();
            // Index 0 holds the write's result and index 1 holds the read, which returns the 0x5A
            // just written to port C.
            Assert.Equal(0x5A, results[1]);
            // The write gives an empty result and the read gives 0x21 in decimal, 33; the two
            // results are joined by the semicolon.
            Assert.Equal(";33", board.ExecuteCommandSequence("GPIO:Write C,0xFF,0x21;Read C"));

            board.Close();
            manager.Enabled = false;
        }
    }
}
