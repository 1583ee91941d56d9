/*
 * Reads a 16-bit time value from the board and returns it as a TimeSpan. An empty request with
 * code 66 goes into slot 0, and the reply must be Ack with exactly two data bytes.
 */
using System;
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class GetµcSystemTimeCommand : Command
  {
    #region Public Constants

    public const int GetµcSystemTimeCommandCode = 66;

    #endregion

    #region Constructors

    public GetµcSystemTimeCommand()
      : base(1)
    {
    }

    #endregion

    #region Command Members

    protected override void InterpretCommand()
    {
      ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

      if (responseFrame == null)
        throw new IxviTecException("A timeout occurred while sending a 'Get µC System Time' command.");
      else if (responseFrame.Status != ResponseFrameStatus.Ack)
        throw new IxviTecException("Nak received while sending a 'Get µC System Time' command.");
      else
      {
        byte[] responseData = responseFrame.GetData();

        if (responseData.Length != 2)
          throw new IxviTecException("Corrupted 'Get µC System Time' response frame received;");

        // The two bytes form a big-endian count that is multiplied by 1000 ticks of 100 ns, so
        // each unit is 0.1 ms. Bytes 0x01,0x00 give 256 units, which is 256000 ticks or 25.6 ms;
        // the largest value, 0xFFFF, gives about 6.55 s.
        internalReturnValue = new TimeSpan((responseData[0] << 8 | responseData[1]) * 1000);
      }
    }

    protected override void PrepareCommand()
    {
      RequestFrame requestFrame;

      requestFrame = new RequestFrame();
      requestFrame.CommandCode = GetµcSystemTimeCommandCode;
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
} 
