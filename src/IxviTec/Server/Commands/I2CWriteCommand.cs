/*
 * Writes the bytes of a buffer to the I2C bus under code 43, sending the buffer as the whole
 * payload, and returns how many bytes went out.
 */
using IxviTec.Client;
using IxviTec.Server.Communication;

namespace IxviTec.Server.Commands
{
  public class I2CWriteCommand : Command 
  {
    #region Public Constants

    public const int I2CWriteCommandCode = 43;

    #endregion

    #region Private Attributes

    private byte[] buffer;

    #endregion

    #region Constructors

    public I2CWriteCommand(
      byte[] buffer)
      : base(1)
    {
      this.buffer = buffer;
    }

    #endregion

    #region Command Members

    protected override void InterpretCommand()
    {
      ResponseFrame responseFrame = ResponseFrames[0] as ResponseFrame;

      if (responseFrame == null)
        throw new IxviTecException("A timeout occurred while sending a 'I2C Write' command.");
      else if (responseFrame.Status == ResponseFrameStatus.Ack)
        internalReturnValue = buffer.Length; /* number of sent bytes */ 
      else
	    {
        byte[] responseData = responseFrame.GetData();

        // A non-Ack reply must carry exactly two bytes, read high byte first as the count actually
        // sent; for example, 0x00,0x03 gives 3. No exception is raised in this case.
        if (responseData.Length != 2) 
          throw new IxviTecException("Corrupted 'I2C Write' response frame received.");
	
		    internalReturnValue = responseData[0] << 8 | responseData[1];
	    }
    }
    
    protected override void PrepareCommand()
    {
      RequestFrame requestFrame = new RequestFrame();
      
      requestFrame.CommandCode = I2CWriteCommandCode;
      requestFrame.SetData(buffer);
      RequestFrames[0] = requestFrame;
    }

    #endregion
  }
}
