/*
 * Reads the 16-bit direction word of one GPIO port. PrepareCommand sends the port number as a
 * single byte under code 56. InterpretCommand returns the two reply bytes as an int and throws on
 * a null frame, a Nak or a reply of any other length. It has the same layout as GpioReadCommand
 * and differs only in the command code.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class GpioDirectionReadCommand : Command 
  {
    #region Public Constants

    public const int GpioDirectionReadCommandCode = 56;

    #endregion

    #region Private Attributes

    private GpioPort port;

    #endregion

    #region Constructors

    public GpioDirectionReadCommand()
      : base(1)
    {
    }

    public GpioDirectionReadCommand(
      GpioPort port)
      : base(1)
    {
      Port = port;
    }

    public GpioDirectionReadCommand(
      MasterBoardPort masterBoardPort,
      GpioPort port)
      : base(1)
    {
      // The port is not stored as given but mapped through DeviceBase.ResolveGpioPort together
      // with the master-board port.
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

        if (responseData.Length != 2) 
          throw new IxviTecException("Corrupted 'GPIO Read' response frame received;");

        // High byte first: 0x12,0x34 yields 0x1234 (4660), so the result always lies between 0 and
        // 65535.
        internalReturnValue = responseData[0] << 8 | responseData[1];
      }
    }

    protected override void PrepareCommand()
    {
      RequestFrame requestFrame;
      byte[] data = new byte[1];

      data[0] = (byte)port;

      requestFrame = new RequestFrame();
      requestFrame.CommandCode = GpioDirectionReadCommandCode;
      requestFrame.SetData(data);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
