namespace PeldeLor.Core
{
    /// <summary>
    /// Base of every board offered in the board list (UWLinkDevice, SP49BoardDevice,
    /// SP4xProgBoardDevice); each subclass names itself through ToString().
    /// </summary>
    public class Mainboard
    {
    }
}
