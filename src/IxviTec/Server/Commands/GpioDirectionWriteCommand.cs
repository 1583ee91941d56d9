/*
 * Sets the direction bits of one GPIO port under a mask. PrepareCommand packs port, mask and value
 * into a five-byte payload under code 57. InterpretCommand only checks that an Ack came back, so
 * the command has no return value. The four-argument constructor resolves the port against a
 * master-board port through DeviceBase.ResolveGpioPort.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class GpioDirectionWriteCommand : Command 
  {
    #region Public Constants

    public const int GpioDirectionWriteCommandCode = 57;

    #endregion

    #region Private Attributes

    private GpioPort port;
    private int mask;
    private int portValue;

    #endregion

    #region Constructors

    public GpioDirectionWriteCommand()
      : base(1)
    {
    }

    public GpioDirectionWriteCommand(
      GpioPort port,
      int mask,
      int portValue)
      : base(1)
    {
      Port = port;
      Mask = mask;
      PortValue = portValue;
    }

    public GpioDirectionWriteCommand(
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

    /// <summary>
    /// A null frame throws as a timeout and any non-Ack status as a Nak; an Ack sets nothing.
    /// </summary>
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
      // The layout is the port byte, then the mask and the value, each as two bytes, high byte
      // first.
      byte[] data = new byte[5];

      data[0] = (byte)port;
      // Only the low 16 bits of mask and value are sent. Mask 0x00F0 and value 0x0030 give
      // 0x00,0xF0,0x00,0x30, and a mask of 0x1FF00 is sent as 0xFF,0x00.
      data[1] = (byte)((mask >> 8) & 0xff);
      data[2] = (byte)(mask & 0xff);
      data[3] = (byte)((portValue >> 8) & 0xff);
      data[4] = (byte)(portValue & 0xff);

      requestFrame = new RequestFrame();
      requestFrame.CommandCode = GpioDirectionWriteCommandCode;
      requestFrame.SetData(data);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
