/*
 * Reads two one-byte values from a device on I2C bus 0 and combines them into an integer.
 * PrepareCommand fills the twelve sub-command slots with two identical read sequences that differ
 * only in the second byte written after the address (0x00, then 0x80). InterpretCommand takes the
 * first byte returned by the reads in slots 4 and 10.
 */
using System;
using IxviTec.Client;

namespace IxviTec.Server.Commands
{
  public class GetVoltageMetaCommand : MetaCommand
  {
    private int voltageSourceId;

    public GetVoltageMetaCommand(
      int voltageSourceId)
      : base(12)
    {
			this.voltageSourceId=voltageSourceId;
    }

    protected override void InterpretCommand()
    {
      Int32 set_val = ( ( byte[] ) ( ( Command ) SubCommands[ 4 ] ).ReturnValue )[ 0 ];
      Int32 meas_val = ( ( byte[] ) ( ( Command ) SubCommands[ 10 ] ).ReturnValue )[ 0 ];
      // Both bytes are measured down from 255; with set 128 and measured 128 the ratio is 127/127
      // + 1 = 2, so the result is 2 * 1235 = 2470.
      double relation = ( ( 255.0 - set_val ) / ( 255.0 - meas_val ) + 1 );
      
			internalReturnValue = (int) ( relation * 1235 );
    }

    protected override void PrepareCommand()
    {
      byte dacAddress = 0;
      // IDs 1 and 2 choose 0x2d and 0x2c shifted left one bit (0x5a and 0x58), which frees bit 0
      // for the I2C read flag; any other ID leaves the address 0.
      switch ( voltageSourceId )
      {
        case 1: dacAddress = 0x2d*2; break;
        case 2: dacAddress = 0x2c*2; break;
      }

      SubCommands[ 0 ] = new I2CConditionCommand( I2CBus.Bus0, I2CMode.Start );
      SubCommands[ 1 ] = new I2CWriteCommand( new Byte[] { (byte)( dacAddress & 0xfe), 0x00 } );
      SubCommands[ 2 ] = new I2CConditionCommand( I2CBus.Bus0, I2CMode.Restart );
      SubCommands[ 3 ] = new I2CWriteCommand( new byte[] { (byte)( dacAddress | 0x01 ) } );
      SubCommands[ 4 ] = new I2CReadCommand( 1, I2CStopSignal.UseStopCondition );
      SubCommands[ 5 ] = new I2CConditionCommand( I2CBus.Bus0, I2CMode.Stop );

      SubCommands[ 6 ] = new I2CConditionCommand( I2CBus.Bus0, I2CMode.Start );
      SubCommands[ 7 ] = new I2CWriteCommand( new Byte[] { (byte)( dacAddress & 0xfe ), 0x80 } );
      SubCommands[ 8 ] = new I2CConditionCommand( I2CBus.Bus0, I2CMode.Restart );
      SubCommands[ 9 ] = new I2CWriteCommand( new byte[] { (byte)( dacAddress& 0xfe | 0x01 ) } );
      SubCommands[ 10 ] = new I2CReadCommand( 1, I2CStopSignal.UseStopCondition );
      SubCommands[ 11 ] = new I2CConditionCommand( I2CBus.Bus0, I2CMode.Stop );
     
    }
  }
}
