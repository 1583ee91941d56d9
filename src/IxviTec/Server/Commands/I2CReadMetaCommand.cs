/*
 * Performs a complete I2C read from one device address as four sub-commands: a Start or Restart
 * condition, the address byte with the read bit set, a read of Count bytes and a Stop condition.
 * InterpretCommand returns the byte array produced by the read in slot 2.
 */
using System;
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
  public class I2CReadMetaCommand : MetaCommand
  {
    #region Private Attributes

    private I2CBus bus;
    private int address;
    private int count;
    private bool isRestart;

    #endregion

    #region Constructors

    public I2CReadMetaCommand()
      : base(4)
    {
    }

    public I2CReadMetaCommand(
      I2CBus bus,
      int address,
      int count,
      bool isRestart)
      : base(4)
    {
      Bus = bus;
      Address = address;
      Count = count;
      IsRestart = isRestart;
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

    public int Address
    {
      get
      {
        return address;
      }

      set
      {
        address = value;
      }
    }

    public int Count
    {
      get
      {
        return count;
      }

      set
      {
        if (value < 0)
          throw new ArgumentOutOfRangeException("value", value, "Value is negative.");

        count = value;
      }
    }

    public bool IsRestart
    {
      get
      {
        return isRestart;
      }

      set
      {
        isRestart = value;
      }
    }

    #endregion

    #region MetaCommand Members

    protected override void InterpretCommand()
    {
      internalReturnValue = ((Command)SubCommands[2]).ReturnValue;
    }

    protected override void PrepareCommand()
    {
      // IsRestart swaps the opening Start for a Restart; nothing else in the sequence changes.
      SubCommands[0] = new I2CConditionCommand(bus, isRestart ? 
        I2CMode.Restart : I2CMode.Start);
      // Bit 0 of Address is replaced by the read flag, so 0xA0 and 0xA1 both go out as 0xA1.
      // Address is therefore taken in its 8-bit shifted form, and bits above 7 are lost in the
      // byte cast.
      SubCommands[1] = new I2CWriteCommand(new byte[] { (byte)((address & 0xfe) | 0x01) });
			SubCommands[2] = new I2CReadCommand(count, I2CStopSignal.UseStopCondition);
      SubCommands[3] = new I2CConditionCommand(bus, I2CMode.Stop);
    }

    #endregion
  }
}
