/*
 * Requests the info record of one board, named by its ID, and returns the decoded reply.
 * PrepareCommand packs BoardId into an 8-byte payload under code 3 in slot 0. InterpretCommand
 * hands an Ack reply's data to TlvUtility.Decode and turns a null frame or a Nak into an
 * IxviTecException.
 */
using System;
using System.Text;
using IxviTec.Client;
using IxviTec.Server.Communication;
using IxviTec.Server.Util;

namespace IxviTec.Server.Commands
{
  public class GetSubboardInfoCommand : Command
  {
    #region Public Constants

    public const int GetSubboardInfoCommandCode = 3;

    #endregion

    #region Private Attributes

    private String boardId;

    #endregion

    #region Constructors

    /// <summary>
    /// Leaves BoardId null, so it must be set before PrepareCommand runs, because that method reads
    /// its Length.
    /// </summary>
    public GetSubboardInfoCommand()
      : base(1)
    {
    }

    public GetSubboardInfoCommand(
      String boardId)
      : base(1)
    {
      BoardId = boardId;
    }

    #endregion

    #region Public Properties

    public String BoardId
    {
      get
      { 
        return boardId; 
      }
      
      set
      {
        if (value == null)
          throw new ArgumentNullException("value");

        boardId = value;
      }
    }

    #endregion

    #region Command Members

    protected override void InterpretCommand()
    {
      ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

      if (responseFrame == null)
        throw new IxviTecException("A timeout occurred while sending a 'Get (Sub)Board Info' command.");
      else if (responseFrame.Status == ResponseFrameStatus.Ack)
        internalReturnValue = TlvUtility.Decode(responseFrame.GetData());
      else
        throw new IxviTecException("Nak received while sending a 'Get (Sub)Board Info' command.");
    }

    protected override void PrepareCommand()
    {
      byte[] boardId = new byte[8];
      RequestFrame requestFrame;
      
      // IDs shorter than 8 characters are padded with the zero bytes of the new array and longer
      // ones are cut to their first 8, so "AB" becomes 'A','B' and six zeros.
      Encoding.ASCII.GetBytes(this.boardId, 0, 
        this.boardId.Length < 8 ? this.boardId.Length : 8, boardId, 0);
      requestFrame = new RequestFrame();
      requestFrame.CommandCode = GetSubboardInfoCommandCode;
      requestFrame.SetData(boardId);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
