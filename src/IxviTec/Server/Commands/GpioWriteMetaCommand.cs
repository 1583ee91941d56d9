/*
 * Plays a slice of a short buffer out to a GPIO port at a fixed pace. For each of Count values
 * starting at Offset, PrepareCommand appends a GpioWriteCommand under the mask followed by a sleep
 * of 1000000 / baudrate. InterpretCommand is empty, so no return value is set.
 */
using System;
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
  public class GpioWriteMetaCommand : MetaCommand
  {
    #region Private Attributes

    private GpioPort port;
    private int mask;
    private short[] buffer;
    private int offset;
    private int count;
    private int baudrate;
    
    #endregion

    #region Constructors

    public GpioWriteMetaCommand()
    {
    }

    public GpioWriteMetaCommand(
      GpioPort port,
      int baudrate,
      int mask,
      short[] buffer,
      int offset,
      int count)
    {
      Port = port;
      Baudrate = baudrate;
      Mask = mask;
      Buffer = buffer;
      Offset = offset;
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

    public short[] Buffer
    {
      get
      {
        return buffer;
      }
      
      set
      {
        buffer = value;
      }
    }

    public int Offset
    {
      get
      {
        return offset;
      }
      
      set
      {
        offset = value;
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
    }

    protected override void PrepareCommand()
    {
      int loc;
      int offpos;
      // This is integer division: a baudrate of 9600 gives 104, and 0 throws DivideByZeroException
      // before any sub-command is added.
      int delay = 1000000 / baudrate;

      loc = offset;
      offpos = count;
      // Uses buffer[Offset] up to buffer[Offset + Count - 1]; with Offset 2 and Count 3 that is
      // buffer[2], buffer[3] and buffer[4]. A range past the end throws IndexOutOfRangeException,
      // and a Count of 0 or less adds nothing.
      while (offpos-- > 0)
      {
        SubCommands.Add(new GpioWriteCommand(port, mask, 
          buffer[loc++]));
        SubCommands.Add(new SleepCommand(delay));
      }
    }

    #endregion
  }
}
