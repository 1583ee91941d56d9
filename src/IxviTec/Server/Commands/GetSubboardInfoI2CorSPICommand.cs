/*
 * Requests a record for one board by its ID under command code 9 and returns the reply as decoded
 * by TlvUtility.Decode. It builds and reads its frames exactly as GetSubboardInfoCommand does;
 * only the code differs. A null reply frame is treated as a timeout and any non-Ack status as a
 * Nak, and both are raised as IxviTecException.
 */
using System;
using System.Text;
using IxviTec.Client;
using IxviTec.Server.Communication;
using IxviTec.Server.Util;

namespace IxviTec.Server.Commands
{
  public class GetSubboardInfoI2CorSPICommand : Command
  {
    #region Public Constants

    public const int GetSubboardInfoI2CorSPICommandCode = 9;

    #endregion

    #region Private Attributes

    private String boardId;

    #endregion

    #region Constructors

    public GetSubboardInfoI2CorSPICommand()
      : base(1)
    {
    }

    public GetSubboardInfoI2CorSPICommand(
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
        // Null is rejected here, yet the parameterless constructor never calls this setter, so
        // boardId starts out null.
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
      
      // Copies at most 8 ASCII characters and leaves the rest of the 8-byte payload zero;
      // characters outside ASCII are encoded as '?'.
      Encoding.ASCII.GetBytes(this.boardId, 0, 
        this.boardId.Length < 8 ? this.boardId.Length : 8, boardId, 0);
      requestFrame = new RequestFrame();
      requestFrame.CommandCode = GetSubboardInfoI2CorSPICommandCode;
      requestFrame.SetData(boardId);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
