/*
 * Builds a square wave on a GPIO port out of plain write and sleep sub-commands. For each cycle,
 * PrepareCommand appends a write of 0xffff under the mask, a sleep, a write of 0 and a second
 * sleep. InterpretCommand does nothing, so no value is returned.
 */
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
  /// <summary>
  /// This meta command generates a binary signal. 
  /// </summary>
  public class GpioPulseMetaCommand : MetaCommand
  {
    #region Private Attributes

    private GpioPort port;
    private int mask;
    private int baudrate;
    private int cycleCount;

    #endregion

    #region Constructors

    public GpioPulseMetaCommand()
    {
    }

    public GpioPulseMetaCommand(
      GpioPort port,
      int baudrate,
      int mask,
      int cycleCount)
    {
      Port = port;
      Baudrate = baudrate;
      Mask = mask;
      CycleCount = cycleCount;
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

    public int Baudrate
    {
      get
      {
        return baudrate;
      }

      set
      {
        baudrate = value;
      }
    }

    public int CycleCount
    {
      get
      {
        return cycleCount;
      }

      set
      {
        cycleCount = value;
      }
    }

    #endregion

    #region MetaCommand Members

    protected override void InterpretCommand()
    {
    }

    protected override void PrepareCommand()
    {
      int loc;
      // Each cycle sleeps twice, so the half delay is 500000 / baudrate, which keeps a whole cycle
      // at the 1000000 / baudrate that the other GPIO meta commands use per step. A baudrate of
      // 9600 gives 52 by integer division, and 0 throws DivideByZeroException.
      int delay = 500000 / baudrate;

      loc = cycleCount;
      // A cycleCount of zero or less adds no sub-commands.
      while (loc-- > 0)
      {
        SubCommands.Add(new GpioWriteCommand(port, mask, 0xffff));
        SubCommands.Add(new SleepCommand(delay));
        SubCommands.Add(new GpioWriteCommand(port, mask, 0));
        SubCommands.Add(new SleepCommand(delay));
      }
    }

    #endregion
  }
}
