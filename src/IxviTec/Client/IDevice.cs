/*
 * Contract for a subboard device reached through a master board, covering identity, listeners,
 * EEPROM tags, voltage sources, GPIO and raw byte I/O. Most operations come in pairs: one form
 * runs at once and returns its value, while the other takes an ITransaction and returns void. The
 * transaction it takes has the same type that IMasterBoard.CreateTransaction returns. Disposed
 * reports whether the device object may still be used.
 */
using System.Reflection;
using IxviTec.Client.Eeprom;
using IxviTec.Client.Event;

namespace IxviTec.Client
{
	public interface IDevice
	{
		/// <summary>
		/// Master board this device hangs off; MasterBoardPort gives which of that board's ports,
		/// Master or Aux, it sits on.
		/// </summary>
		IMasterBoard ConnectedTo { get; }

		MasterBoardPort MasterBoardPort { get; }

		/// <summary>
		/// Settable integer timeout; its unit is not fixed by this contract.
		/// </summary>
		int Timeout { get; set; }

		string FriendlyName { get; }

		AssemblyName PluginAssemblyInformation { get; }

		void Reset();

		void AddListener(DeviceListener listener);
		void RemoveListener(DeviceListener listener);

		/// <summary>
		/// EEPROM content is written through WriteEepromTags and read back through the
		/// EepromContent property.
		/// </summary>
		void WriteEepromTags(EepromContent value);
		EepromContent EepromContent { get; }

		/// <summary>
		/// Each voltage-source operation exists twice, once taking a VoltageSourceEntry and once an
		/// integer id.
		/// </summary>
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
		/// Port-wide direction and level reads return an int; the transaction forms take the same
		/// inputs and return void.
		/// </summary>
		int GpioDirectionRead(GpioPort port);
		void GpioDirectionRead(GpioPort port, ITransaction transaction);
		void GpioDirectionWrite(GpioPort port, int mask, int value);
		void GpioDirectionWrite(GpioPort port, int mask, int value, ITransaction transaction);
		int GpioRead(GpioPort port);
		void GpioRead(GpioPort port, ITransaction transaction);
		/// <summary>
		/// Baudrate-and-count overloads move sample sequences as short arrays instead of a single
		/// int value.
		/// </summary>
		short[] GpioRead(GpioPort port, int baudrate, int count);
		void GpioRead(GpioPort port, int baudrate, int count, ITransaction transaction);
		void GpioWrite(GpioPort port, int mask, int value);
		void GpioWrite(GpioPort port, int mask, int value, ITransaction transaction);
		void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite);
		/// <summary>
		/// Offset and count choose a slice of dataToWrite; the shorter overloads take the whole
		/// array.
		/// </summary>
		void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count);
		void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite, ITransaction transaction);
		void GpioWrite(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction);
		/// <summary>
		/// Unlike GpioWrite, the immediate GpioQuery forms return a short array.
		/// </summary>
		short[] GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite);
		short[] GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count);
		void GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite, ITransaction transaction);
		void GpioQuery(GpioPort port, int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction);
		void GpioPulse(GpioPort port, int baudrate, int mask, int cycleCount);
		void GpioPulse(GpioPort port, int baudrate, int mask, int cycleCount, ITransaction transaction);

		int FpgaVersion { get; }

		int FirmwareVersion { get; }

		/// <summary>
		/// Raw byte I/O; Write takes a whole buffer or an offset and count slice, and only the
		/// immediate Read returns bytes.
		/// </summary>
		void Write(byte[] buffer);
		void Write(byte[] buffer, ITransaction transaction);
		void Write(byte[] buffer, int offset, int count);
		void Write(byte[] buffer, int offset, int count, ITransaction transaction);

		byte[] Read(int count);
		void Read(int count, ITransaction transaction);

		bool Disposed { get; }
	}
}
