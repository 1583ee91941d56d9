/*
 * Contract for a master board, covering status and USB identity read-outs, subboard discovery,
 * transaction creation, FPGA and firmware programming, voltage sources, GPIO and timing.
 * GetConnectedSubboards hands out IDevice objects, and CreateTransaction returns the ITransaction
 * that the void overloads here and on IDevice accept. The voltage and GPIO members match
 * IDevice's. GpioSetEventMask, Sleep and GetµcSystemTime are added on top, along with a text
 * command channel.
 */
using System;
using System.IO;
using IxviTec.Client.Eeprom;
using IxviTec.Client.Event;

namespace IxviTec.Client
{
	public interface IMasterBoard
	{
		/// <summary>
		/// Settable integer timeout; its unit is not fixed by this contract.
		/// </summary>
		int Timeout { get; set; }

		/// <summary>
		/// Debug mode can be both read and switched on or off by the caller.
		/// </summary>
		bool IsDebugModeEnabled { get; set; }

		MasterBoardType MasterBoardType { get; }

		/// <summary>
		/// Current state as a MasterBoardStatus, from NotInitialized up to Ok.
		/// </summary>
		MasterBoardStatus Status { get; }

		IDevice[] GetConnectedSubboards();

		ITransaction CreateTransaction();

		/// <summary>
		/// Identity values such as Flags, Type, VendorId, ProductId, SerialNumber and location ids
		/// are read-only.
		/// </summary>
		long Flags { get; }

		D2xxType Type { get; }

		int VendorId { get; }

		int ProductId { get; }

		string SerialNumber { get; }

		string Description { get; }

		/// <summary>
		/// Separate location ids are kept for port A and port B, both as long values.
		/// </summary>
		long LocationIdPortA { get; }

		long LocationIdPortB { get; }

		int FirmwareVersion { get; }

		int FpgaVersion { get; }

		string[] SupportedProducts { get; }

		int BootloaderVersion { get; }

		int BaseFirmwareVersion { get; }

		/// <summary>
		/// Listeners are added and removed one at a time, as MasterBoardListener instances.
		/// </summary>
		void AddListener(MasterBoardListener listener);
		void RemoveListener(MasterBoardListener listener);

		void Reset();

		void WriteEepromTags(EepromContent value);
		EepromContent EepromContent { get; }

		/// <summary>
		/// The FPGA bit stream can be given as bytes, a file path or a Stream; every form also
		/// takes the programProm flag.
		/// </summary>
		void ProgramFpga(byte[] bitFileContent, bool programProm);
		void ProgramFpga(string bitFilePath, bool programProm);
		void ProgramFpga(Stream bitFileStream, bool programProm);

		/// <summary>
		/// Firmware start from an EEPROM entry is separate from ProgramAndStartFirmware, which
		/// takes a hex image.
		/// </summary>
		void StartFirmwareProgram(EepromFirmwareEntry entry);

		/// <summary>
		/// The hex image is accepted as bytes, a file path or a Stream, following the same pattern
		/// as ProgramFpga.
		/// </summary>
		void ProgramAndStartFirmware(byte[] hexFileContent);
		void ProgramAndStartFirmware(string hexFilePath);
		void ProgramAndStartFirmware(Stream hexFileStream);

		/// <summary>
		/// Takes a command sequence as a string and returns the reply as a string.
		/// </summary>
		string ExecuteCommandSequence(string commandSequence);

		void EnableVoltageSource(VoltageSourceEntry voltageSource);
		void EnableVoltageSource(int voltageSourceId);
		void DisableVoltageSource(VoltageSourceEntry voltageSource);
		void DisableVoltageSource(int voltageSourceId);
		bool IsVoltageSourceEnabled(VoltageSourceEntry voltageSource);
		bool IsVoltageSourceEnabled(int voltageSourceId);
		void SetVoltage(VoltageSourceEntry voltageSource, int value);
		void SetVoltage(int voltageSourceId, int value);
		int GetVoltage(VoltageSourceEntry voltageSource);
		int GetVoltage(int voltageSourceId);

		/// <summary>
		/// Sleep's duration is a plain int, and the transaction form returns void.
		/// </summary>
		void Sleep(int duration);
		void Sleep(int duration, ITransaction transaction);

		/// <summary>
		/// GetµcSystemTime returns a TimeSpan; its transaction form returns void.
		/// </summary>
		TimeSpan GetµcSystemTime();
		void GetµcSystemTime(ITransaction transaction);

		/// <summary>
		/// GPIO members mirror IDevice's, so code written against either interface uses the same
		/// calls.
		/// </summary>
		int GpioDirectionRead(GpioPort port);
		void GpioDirectionRead(GpioPort port, ITransaction transaction);
		void GpioDirectionWrite(GpioPort port, int mask, int value);
		void GpioDirectionWrite(GpioPort port, int mask, int value, ITransaction transaction);
		int GpioRead(GpioPort port);
		void GpioRead(GpioPort port, ITransaction transaction);
		short[] GpioRead(GpioPort port, int baudrate, int count);
		void GpioRead(GpioPort port, int baudrate, int count, ITransaction transaction);
		void GpioWrite(GpioPort port, int mask, int value);
		void GpioWrite(GpioPort port, int mask, int value, ITransaction transaction);
		void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite);
		void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count);
		void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite, ITransaction transaction);
		void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction);
		short[] GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite);
		short[] GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count);
		void GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite, ITransaction transaction);
		void GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction);
		void GpioPulse(GpioPort port, int baudrate, int mask, int cycleCount);
		void GpioPulse(GpioPort port, int baudrate, int mask, int cycleCount, ITransaction transaction);
		/// <summary>
		/// GpioSetEventMask is offered only here; IDevice has no counterpart.
		/// </summary>
		void GpioSetEventMask(GpioPort port, int mask);
		void GpioSetEventMask(GpioPort port, int mask, ITransaction transaction);

		bool Disposed { get; }
	}
}
