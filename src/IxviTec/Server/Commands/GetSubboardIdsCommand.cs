/*
 * Asks the board for its list of subboard IDs and returns them as strings. PrepareCommand puts an
 * empty request with code 2 into slot 0. InterpretCommand reads the reply in slot 0, throws on a
 * null frame (a timeout) or a non-Ack status, and cuts the data into 8-byte ASCII IDs.
 */
using System;
using System.Text;
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class GetSubboardIdsCommand : Command
  {
    #region Public Constants

    public const int GetSubboardIdsCommandCode = 2;

    #endregion

    #region Constructors

    public GetSubboardIdsCommand()
      : base(1)
    {
    }

    #endregion

    #region Command Members

    protected override void InterpretCommand()
    {
      ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

      if (responseFrame == null)
        throw new IxviTecException("A timeout occurred while sending a 'Get Subboard IDs' command.");
      else if (responseFrame.Status == ResponseFrameStatus.Ack)
      {
        byte[] data = responseFrame.GetData();

        // Each ID takes exactly 8 bytes, so 24 bytes give three IDs while 20 bytes throw; empty
        // data passes and yields an empty array.
        if (data.Length % 8 != 0)
          throw new IxviTecException("Corrupted 'Get Subboard IDs' response received.");

        String[] ids = new String[data.Length / 8];

        for (int i = 0; i < ids.Length; i++)
          ids[i] = Encoding.ASCII.GetString(data, i * 8, 8);

        internalReturnValue = ids;
      }
      else
        throw new IxviTecException("NAK received while sending a 'Get Subboard IDs' command.");
    }

    protected override void PrepareCommand()
    {
      RequestFrame requestFrame = new RequestFrame();

      requestFrame.CommandCode = GetSubboardIdsCommandCode;
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
