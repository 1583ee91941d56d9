/*
 * Reads Count bytes from the I2C bus and returns the bytes received. PrepareCommand sends the
 * count and the stop-signal choice under code 44. InterpretCommand accepts an Ack reply as data,
 * also accepts a non-Ack reply whose first byte is 4 by dropping that byte, and throws otherwise.
 * The result is a byte array no longer than Count, and it may be shorter.
 */
using System;
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class I2CReadCommand : Command 
  {
    #region Public Constants

    public const int I2CReadCommandCode = 44;

    #endregion

    #region Private Attributes

    private int count;
    private I2CStopSignal stopSignal;

    #endregion

    #region Constructors

    public I2CReadCommand()
      : base(1)
    {
    }

    public I2CReadCommand(
      int count,
      I2CStopSignal stopSignal)
      : base(1)
    {
      Count = count;
      StopSignal = stopSignal;
    }

    #endregion

    #region Public Properties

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

    public I2CStopSignal StopSignal
    {
      get
      {
        return stopSignal;
      }

      set
      {
        stopSignal = value;
      }
    }

    #endregion

    #region Command Members

    protected override void InterpretCommand()
    {
      ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

      if (responseFrame == null)
        throw new IxviTecException("A timeout occurred while sending a 'I2C Read' command.");
      else
      {
        byte[] responseData = responseFrame.GetData();
          
        if (responseFrame.Status != ResponseFrameStatus.Ack)
        {
          // A non-Ack reply needs at least one byte, the status code. A code of 4 keeps the rest
          // as data, and any other code is raised as a Nak.
          if (responseData.Length == 0) 
            throw new IxviTecException("Corrupted 'I2C Read' response frame received.");
          else if(responseData[0] != 4)
            throw new IxviTecException("Nak received while sending a 'I2C Read' command.");
          else
          {
            // Strips the leading code, so a reply of 4,0x10,0x20 leaves 0x10,0x20.
            byte[] temp = new byte[responseData.Length - 1];
            
            Buffer.BlockCopy(responseData, 1, temp, 0, responseData.Length - 1);
            responseData = temp;
          }
        }
        
        if (responseData.Length > count) 
          throw new IxviTecException("Corrupted 'I2C Read' response frame received.");	

        internalReturnValue = responseData;
      }
    }

    protected override void PrepareCommand()
    {
      RequestFrame requestFrame;
      byte[] data = new byte[3];

      // Count goes as two bytes, high byte first, so 300 is sent as 0x01,0x2C. The setter keeps
      // Count non-negative, but bits above 16 are dropped.
      data[0] = (byte)((count >> 8) & 0xff);
      data[1] = (byte)(count & 0xff);
      data[2] = (byte)stopSignal;

      requestFrame = new RequestFrame();
      requestFrame.CommandCode = I2CReadCommandCode;
      requestFrame.SetData(data);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
