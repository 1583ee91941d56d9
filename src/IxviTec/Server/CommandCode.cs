namespace IxviTec.Server
{
	/// <summary>
	/// Frame command codes that no command class fixes, held in one place (the board stand-in
	/// uses the same values). DeviceBase sends the listed standard codes without the port byte.
	/// </summary>
	public enum CommandCode : short
	{
		Transaction = 0x0A,
		Sleep = 0x0B,
		StartProgram = 0x0C,
		StartEepromProgram = 0x0D,
		Version = 0x10,
		EchoDev = 0x11,
		EchoUsb = 0x12,
		Reset = 0x13,
		BslConfigure = 0x14,
		WriteFlash = 0x15,
		EepromWrite = Commands.EepromWriteCommand.EepromWriteCommandCode,
		EepromRead = Commands.EepromReadCommand.EepromReadCommandCode,
		I2CConfigure = Commands.I2CConditionCommand.I2CConditionCommandCode,
		I2CWrite = Commands.I2CWriteCommand.I2CWriteCommandCode,
		I2CRead = Commands.I2CReadCommand.I2CReadCommandCode,
		GpioRead = Commands.GpioReadCommand.GpioReadCommandCode,
		GpioWrite = Commands.GpioWriteCommand.GpioWriteCommandCode,
		GpioPull = 0x32,
		GpioCfgIn = Commands.GpioDirectionReadCommand.GpioDirectionReadCommandCode,
		GpioCfgOut = Commands.GpioDirectionWriteCommand.GpioDirectionWriteCommandCode,
		Generate3V3Abort = 0x50,
		Generate3V3Interval = 0x51,
		Generate3V3Once = 0x52,
		PushButton = 0x53
	}
}
