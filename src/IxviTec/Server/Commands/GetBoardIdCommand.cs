using System.Text;

using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
    /// <summary>
    /// Represents a retrieval request for the board ID.
    /// </summary>
    public class GetBoardIdCommand : Command
    {
        #region Command code

        /// <summary>
        /// Command code used when command-specific data should be sent.
        /// This code is defined in the SIB protocol.
        /// </summary>
        public const int GetBoardIdCommandCode = 0x01;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates new empty instance of the command.
        /// </summary>
        public GetBoardIdCommand() : base(1)
        {
        }
        #endregion

        #region Overriden methods
        /// <summary>
        /// Interprets response frame and assigns value to
        /// <see cref="Command.internalReturnValue"/> if the
        /// command was a query (one with value to be returned)
        /// </summary>
        protected override void InterpretCommand()
        {
            ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

            if (responseFrame == null)
            {
                throw new IxviTecException("A timeout occurred while sending a 'Get Board ID' command.");
            }

            if (responseFrame.Status == ResponseFrameStatus.Ack)
            {
                byte[] data = responseFrame.GetData();
                // The board ID must be exactly 8 bytes, the same size as subboard IDs in events.
                if (data.Length != 8)
                {
                    throw new IxviTecException("Corrupted 'Get Board ID' response received.");
                }

                this.internalReturnValue = Encoding.ASCII.GetString(data);
            }
            else
            {
                throw new IxviTecException("NAK received while sending a 'Get Board ID' command.");
            }
        }

        /// <summary>
        /// Prepares the request frame to be written.
        /// </summary>
        protected override void PrepareCommand()
        {
            // This request has no payload. The command code alone selects the query.
            RequestFrame frame = new RequestFrame();
            frame.CommandCode = GetBoardIdCommandCode;
            this.RequestFrames[0] = frame;
        }
        #endregion
    }
}
