/*
 * Reads the current 16-bit word of one GPIO port. GpioQueryMetaCommand and GpioReadMetaCommand
 * queue it as a sub-command. The request under code 48 carries only the port byte. A valid reply
 * is an Ack with exactly two data bytes, and anything else throws IxviTecException.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class GpioReadCommand : Command 
  {
    #region Public Constants

    public const int GpioReadCommandCode = 48;

    #endregion

    #region Private Attributes

    private GpioPort port;

    #endregion

    #region Constructors

    public GpioReadCommand()
      : base(1)
    {
    }

    public GpioReadCommand(
      GpioPort port)
      : base(1)
    {
      Port = port;
    }

    public GpioReadCommand(
      MasterBoardPort masterBoardPort,
      GpioPort port)
      : base(1)
    {
      // Takes a port relative to a master-board port and stores the port that
      // DeviceBase.ResolveGpioPort returns.
      Port = DeviceBase.ResolveGpioPort(masterBoardPort, port);
    }

    #endregion

    #region Public Properties

    public GpioPort Port
    {
      get
      {
        return port;
      }

      set
      {
        port = value;
      }
    }

    #endregion

    #region Command Members

    protected override void InterpretCommand()
    {
      ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

      if (responseFrame == null)
        throw new IxviTecException("A timeout occurred while sending a 'GPIO Read' command.");
      else if (responseFrame.Status != ResponseFrameStatus.Ack)
        throw new IxviTecException("Nak received while sending a 'GPIO Read' command.");
      else
      {
        byte[] responseData = responseFrame.GetData();

        // A one-byte or three-byte reply counts as corrupted, not as a Nak.
        if (responseData.Length != 2) 
          throw new IxviTecException("Corrupted 'GPIO Read' response frame received;");

        // Joins the bytes high byte first into an int from 0 to 65535; for example, 0xAB,0xCD
        // gives 43981.
        internalReturnValue = responseData[0] << 8 | responseData[1];
      }
    }

    protected override void PrepareCommand()
    {
      RequestFrame requestFrame;
      byte[] data = new byte[1];

      data[0] = (byte)port;

      requestFrame = new RequestFrame();
      requestFrame.CommandCode = GpioReadCommandCode;
      requestFrame.SetData(data);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
