/*
 * Drives a GPIO port through a sequence of values and samples the port after each one. For each
 * sample, PrepareCommand appends a write of the next buffer value under the mask, a sleep of
 * 1000000 / baudrate and a read. InterpretCommand collects the reads into a short array of length
 * Count.
 */
using System;
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
  public class GpioQueryMetaCommand : MetaCommand 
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

    public GpioQueryMetaCommand()
    {
    }

    public GpioQueryMetaCommand(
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
      short[] data = new short[count];
      
      for (int i = 0; i < count; i++)
        data[i] = (short)(int)((Command)SubCommands[i * 3 + 2]).ReturnValue;

      internalReturnValue = data;
    }

    protected override void PrepareCommand()
    {
      int loc;
      int offpos;
      int delay = 1000000 / baudrate;

      loc = offset;
      offpos = count;
      // Reads buffer[Offset] through buffer[Offset + Count - 1], so that range must lie inside
      // Buffer; otherwise an IndexOutOfRangeException occurs while preparing.
      while (offpos-- > 0)
      {
        SubCommands.Add(new GpioWriteCommand(port, mask, 
          buffer[loc++]));
        SubCommands.Add(new SleepCommand(delay));
        SubCommands.Add(new GpioReadCommand(port));
      }
    }

    #endregion
  }
}
