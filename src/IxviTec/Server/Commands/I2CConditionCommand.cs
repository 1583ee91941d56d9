/*
 * Puts a bus condition on the chosen I2C bus, such as the Start, Restart and Stop that the I2C
 * meta commands request. PrepareCommand sends the bus and mode as two bytes under code 42.
 * InterpretCommand only checks for an Ack and returns nothing.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class I2CConditionCommand : Command 
  {
    #region Public Constants

    public const int I2CConditionCommandCode = 42;

    #endregion

    #region Private Attributes

    private I2CBus bus;
    private I2CMode mode;

    #endregion

    #region Constructors

    /// <summary>
    /// Leaves bus and mode at their enum defaults until the properties are set.
    /// </summary>
    public I2CConditionCommand()
      : base(1)
    {
    }

    public I2CConditionCommand(
      I2CBus bus,
      I2CMode mode)
      : base(1)
    {
      Bus = bus;
      Mode = mode;
    }

    #endregion

    #region Public Properties

    public I2CBus Bus
    {
      get
      {
        return bus;
      }

      set
      {
        bus = value;
      }
    }

    public I2CMode Mode
    {
      get
      {
        return mode;
      }

      set
      {
        mode = value;
      }
    }

    #endregion

    #region Command Members

    protected override void InterpretCommand()
    {
      ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

      // A null reply frame means a timeout, and any status other than Ack means a Nak.
      if (responseFrame == null)
        throw new IxviTecException("A timeout occurred while sending a 'I2C Condition' command.");
      else if (responseFrame.Status != ResponseFrameStatus.Ack)
        throw new IxviTecException("Nak received while sending a 'I2C Condition' command.");
    }

    protected override void PrepareCommand()
    {
      RequestFrame requestFrame;
      byte[] data = new byte[2];

      // Both enums are cast straight to bytes, so their numeric values are what the board
      // receives.
      data[0] = (byte)bus;
      data[1] = (byte)mode;

      requestFrame = new RequestFrame();
      requestFrame.CommandCode = I2CConditionCommandCode;
      requestFrame.SetData(data);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
