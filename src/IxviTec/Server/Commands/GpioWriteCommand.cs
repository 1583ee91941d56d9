/*
 * Writes a value to one GPIO port under a mask, both on its own and as the write step inside the
 * GPIO meta commands. PrepareCommand puts the five-byte payload under code 49 into slot 0.
 * InterpretCommand raises IxviTecException on a null reply or a Nak and otherwise leaves no return
 * value.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class GpioWriteCommand : Command 
  {
    #region Public Constants

    public const int GpioWriteCommandCode = 49;

    #endregion

    #region Private Attributes

    private GpioPort port;
    private int mask;
    private int portValue;

    #endregion

    #region Constructors

    public GpioWriteCommand()
      : base(1)
    {
    }

    public GpioWriteCommand(
      GpioPort port,
      int mask,
      int portValue)
      : base(1)
    {
      Port = port;
      Mask = mask;
      PortValue = portValue;
    }

    /// <summary>
    /// The given port is translated by DeviceBase.ResolveGpioPort with the master-board port before
    /// it is stored.
    /// </summary>
    public GpioWriteCommand(
      MasterBoardPort masterBoardPort,
      GpioPort port,
      int mask,
      int portValue)
      : base(1)
    {
      Port = DeviceBase.ResolveGpioPort(masterBoardPort, port);
      Mask = mask;
      PortValue = portValue;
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

    public int Mask
    {
      get
      {
        return mask;
      }

      set
      {
        mask = value;
      }
    }

    public int PortValue
    {
      get
      {
        return portValue;
      }

      set
      {
        portValue = value;
      }
    }

    #endregion

    #region Command Members

    protected override void InterpretCommand()
    {
      ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

      if (responseFrame == null)
        throw new IxviTecException("A timeout occurred while sending a 'GPIO Write' command.");
      else if (responseFrame.Status != ResponseFrameStatus.Ack)
        throw new IxviTecException("Nak received while sending a 'GPIO Write' command.");
    }

    protected override void PrepareCommand()
    {
      RequestFrame requestFrame;
      byte[] data = new byte[5];

      data[0] = (byte)port;
      // The mask goes high byte first, so 0x00FF is sent as 0x00,0xFF.
      data[1] = (byte)((mask >> 8) & 0xff);
      data[2] = (byte)(mask & 0xff);
      // The value is cut to 16 bits, so a short of -1 from a meta command's buffer is
      // sign-extended to an int and still goes out as 0xFF,0xFF.
      data[3] = (byte)((portValue >> 8) & 0xff);
      data[4] = (byte)(portValue & 0xff);

      requestFrame = new RequestFrame();
      requestFrame.CommandCode = GpioWriteCommandCode;
      requestFrame.SetData(data);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
