/*
 * Asks which master-board port a given subboard sits on. PrepareCommand sends the 8-byte,
 * zero-padded ASCII board ID under code 8 in slot 0. InterpretCommand maps the single reply byte
 * to a MasterBoardPort value. A null frame, a Nak or an unexpected reply raises IxviTecException.
 */
using System;
using System.Text;
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class GetSubboardPortCommand : Command 
  {
    #region Public Constants

    public const int GetSubboardPortCommandCode = 8;

    #endregion

    #region Private Attributes

    private String boardId;

    #endregion

    #region Constructors

    public GetSubboardPortCommand()
      : base(1)
    {
    }

    public GetSubboardPortCommand(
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
        throw new IxviTecException("A timeout occurred while sending a 'Get Subboard Port' command.");
      else if (responseFrame.Status == ResponseFrameStatus.Ack)
      {
        byte[] responseData = responseFrame.GetData();

        // The reply must be exactly one byte, and that byte must match a defined MasterBoardPort
        // member; a two-byte reply or a byte with no matching member is reported as corrupted
        // rather than cast.
        if (responseData.Length != 1 || 
          Enum.IsDefined(typeof(MasterBoardPort), (int)responseData[0]) == false)
          throw new IxviTecException("Corrupted 'Get Subboard Port' response frame received;");
          
        internalReturnValue = (MasterBoardPort)responseData[0];
      }
      else
        throw new IxviTecException("Nak received while sending a 'Get Subboard Port' command.");
    }

    protected override void PrepareCommand()
    {
      byte[] boardId = new byte[8];
      RequestFrame requestFrame;
      
      // The board ID is truncated to 8 characters, and shorter IDs leave trailing zero bytes.
      Encoding.ASCII.GetBytes(this.boardId, 0, 
        this.boardId.Length < 8 ? this.boardId.Length : 8, boardId, 0);
      requestFrame = new RequestFrame();
      requestFrame.CommandCode = GetSubboardPortCommandCode;
      requestFrame.SetData(boardId);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
