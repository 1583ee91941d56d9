/*
 * Samples a GPIO port Count times at a fixed pace. For each sample, PrepareCommand appends a read
 * and then a sleep of 1000000 / baudrate. InterpretCommand gathers the reads into a short array.
 */
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
  public class GpioReadMetaCommand : MetaCommand
  {
    #region Private Attributes

    private GpioPort port;
    private int count;
    private int baudrate;

    #endregion

    #region Constructors

    public GpioReadMetaCommand()
    {
    }

    public GpioReadMetaCommand(
      GpioPort port,
      int baudrate,
      int count)
    {
      Port = port;
      Baudrate = baudrate;
      Count = count;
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

    public int Count
    {
      get
      {
        return count;
      }
      
      set
      {
        count = value;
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

    #endregion

    #region MetaCommand Members

    protected override void InterpretCommand()
    {
      short[] data = new short[count];
      
      for (int i = 0; i < count; i++)
        data[i] = (short)(int)((Command)SubCommands[i * 2]).ReturnValue;

      internalReturnValue = data;
    }

    protected override void PrepareCommand()
    {
      int loc;
      // This is integer division: a baudrate of 3000 gives 333, and 0 throws
      // DivideByZeroException.
      int delay = 1000000 / baudrate;

      loc = count;
      while (loc-- > 0)
      {
        SubCommands.Add(new GpioReadCommand(port));
        SubCommands.Add(new SleepCommand(delay));
      }
    }

    #endregion
  }
}
