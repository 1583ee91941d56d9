/*
 * Sends an event mask for one GPIO port under code 53 and only checks for an Ack, returning no
 * value. The payload is three bytes: the port, then the mask, high byte first.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class GpioSetEventMaskCommand : Command 
  {
    #region Public Constants

    public const int GpioSetEventMaskCommandCode = 53;

    #endregion

    #region Private Attributes

    private GpioPort port;
    private int mask;

    #endregion

    #region Constructors

    /// <summary>
    /// Leaves port at its enum default and mask at 0, and those are the values sent unless the
    /// properties are set.
    /// </summary>
    public GpioSetEventMaskCommand()
      : base(1)
    {
    }

    public GpioSetEventMaskCommand(
      GpioPort port,
      int mask)
      : base(1)
    {
      Port = port;
      Mask = mask;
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

    #endregion

    #region Command Members

    protected override void InterpretCommand()
    {
      ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

      // A null reply frame is reported as a timeout, and any status other than Ack as a Nak.
      if (responseFrame == null)
        throw new IxviTecException("A timeout occurred while sending a 'GPIO Set Event Mask' command.");
      else if (responseFrame.Status != ResponseFrameStatus.Ack)
        throw new IxviTecException("Nak received while sending a 'GPIO Set Event Mask' command.");
    }

    protected override void PrepareCommand()
    {
      RequestFrame requestFrame;
      byte[] data = new byte[3];

      data[0] = (byte)port;
      // Only bits 0 to 15 of the mask are sent; mask 0x0301 becomes 0x03,0x01.
      data[1] = (byte)((mask >> 8) & 0xff);
      data[2] = (byte)(mask & 0xff);

      requestFrame = new RequestFrame();
      requestFrame.CommandCode = GpioSetEventMaskCommandCode;
      requestFrame.SetData(data);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
