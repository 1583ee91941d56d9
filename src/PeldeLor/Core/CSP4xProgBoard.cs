/*
 * Holds a board serial number as a Mainboard and uses it as its text; CSP4xProgBoard declares no
 * members.
 */
namespace PeldeLor.Core
{
    public class CSP4xProgBoard
    {
    }

    public class SP4xProgBoardDevice : Mainboard
    {
        public string BoardSN;
        public SP4xProgBoardDevice(string BoardSN)
        {
            this.BoardSN = BoardSN;
        }
 
        public override string ToString()
        {
            return BoardSN;
        }
    }
}
