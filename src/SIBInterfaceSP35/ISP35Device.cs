using System;
using System.IO;
using IxviTec.Client;
using IxviTec.Client.Utils;
using SP49_InterfaceBoard_Library;

namespace SIBInterfaceSP35
{
	/// <summary>
	/// Contract for the tyre-pressure sensor interface board, extending the generic sub-board
	/// device with bus, flash, debug and measurement calls.
	/// </summary>
	public interface ISP35Device : IDevice
	{
		/// <summary>
		/// The mode most recently selected through Reset(OperationMode) or Reset(OperationMode,
		/// Boolean).
		/// </summary>
		OperationMode OperationMode { get; }

		#region General methods

		/// <summary>
		/// Reset the device
		/// </summary>
		void Reset(OperationMode mode);

		/// <summary>
		/// Same as Reset(mode), but can additionally start in the mode chosen by
		/// startWithHRFinTestMode.
		/// </summary>
		void Reset(OperationMode mode, Boolean startWithHRFinTestMode);

		#endregion

		#region DUT methods

		/// <summary>
		/// Revision of the device under test.
		/// </summary>
		DutRevision DutRevision { get; set; }

		/// <summary>
		/// Selects a multiplexer setting given as a plain integer.
		/// </summary>
		void SetMultiplexer(int value);

		/// <summary>
		/// Every overload that takes an ITransaction only queues its command; nothing happens until
		/// ITransaction.Execute is called, and any results come back in the returned list.
		/// </summary>
		void SetMultiplexer(int value, ITransaction transaction);

		void EnableClockOscillator();

		void EnableClockOscillator(ITransaction transaction);

		void DisableClockOscillator();

		void DisableClockOscillator(ITransaction transaction);

		#endregion

		#region UART methods

		/// <summary>
		/// The baud rate is passed as an integer.
		/// </summary>
		int UartBaudrate { get; set; }

		bool IsUartEnabled { get; set; }

		#endregion

		#region I2C methods

		/// <summary>
		/// Kept only for existing callers; new code sets the bus state through SetI2CBusStatus or
		/// the I2CBusStatus property.
		/// </summary>
		[Obsolete("Use SetI2CBusStatus instead.")]
		void EnableI2CBus();
		[Obsolete("Use SetI2CBusStatus instead.")]
		void EnableI2CBus(ITransaction transaction);

		[Obsolete("Use SetI2CBusStatus instead.")]
		void DisableI2CBus();
		[Obsolete("Use SetI2CBusStatus instead.")]
		void DisableI2CBus(ITransaction transaction);

		/// <summary>
		/// The baud rate is passed as an integer.
		/// </summary>
		int I2CBaudrate { get; set; }

		void SetI2CBusStatus(I2CBusStatus status);
		/// <summary>
		/// Property counterpart of SetI2CBusStatus.
		/// </summary>
		I2CBusStatus I2CBusStatus { get; set; }

		void I2CWrite(byte[] buffer);
		/// <summary>
		/// The overloads without an address leave target selection to the device; the offset and
		/// count overloads send only that slice of the buffer.
		/// </summary>
		void I2CWrite(int address, byte[] buffer);
		void I2CWrite(byte[] buffer, int offset, int count);
		void I2CWrite(int address, byte[] buffer, int offset, int count);
        void I2CWrite(byte[] buffer, ITransaction transaction);
        void I2CWrite(int address, byte[] buffer, ITransaction transaction);
        void I2CWrite(byte[] buffer, int offset, int count, ITransaction transaction);
        void I2CWrite(int address, byte[] buffer, int offset, int count, ITransaction transaction);

		/// <summary>
		/// The synchronous overloads return the bytes read; the transaction overloads return
		/// nothing here and deliver their data through Execute.
		/// </summary>
		byte[] I2CRead(int count);
		byte[] I2CRead(int address, int count);
        void I2CRead(int count, ITransaction transaction);
        void I2CRead(int address, int count, ITransaction transaction);

		/// <summary>
		/// While slave mode is on, the board answers as an I2C slave at the given address.
		/// </summary>
		void EnableI2CSlaveMode(int address);
        void EnableI2CSlaveMode(int address, ITransaction transaction);

		void DisableI2CSlaveMode();
        void DisableI2CSlaveMode(ITransaction transaction);

		/// <summary>
		/// Sets the bytes the board returns when a master reads from it in slave mode.
		/// </summary>
		void SetI2CReadRequestData(Byte[] buffer);
		void SetI2CReadRequestData(Byte[] buffer, ITransaction transaction);
		void SetI2CReadRequestData(Byte[] buffer, Int32 offset, Int32 count);
		void SetI2CReadRequestData(Byte[] buffer, Int32 offset, Int32 count, ITransaction transaction);

		#endregion

		#region SPI methods

		void SpiEnable();
		void SpiEnable(ITransaction transaction);

		void SpiDisable();
		void SpiDisable(ITransaction transaction);

		/// <summary>
		/// SpiConfiguration carries the settings the device uses for the SPI bus.
		/// </summary>
		void SpiConfigure(SpiConfiguration configuration);
		void SpiConfigure(SpiConfiguration configuration, ITransaction transaction);

		void EnableSPISlaveMode();
		void EnableSPISlaveMode(ITransaction transaction);

		void DisableSPISlaveMode();
		void DisableSPISlaveMode(ITransaction transaction);

		/// <summary>
		/// Sets the bytes returned to an SPI master while slave mode is on.
		/// </summary>
		void SetSPIReadRequestData(byte[] buffer);

        void SetSPIReadRequestData(byte[] buffer, ITransaction transaction);

		void SetSPIReadRequestData(byte[] buffer, int offset, int count);

        void SetSPIReadRequestData(byte[] buffer, int offset, int count, ITransaction transaction);

		void SpiWrite(byte[] buffer);

		void SpiWrite(byte[] buffer, int offset, int count);

		void SpiWrite(byte[] buffer, ITransaction transaction);

		void SpiWrite(byte[] buffer, int offset, int count, ITransaction transaction);

		byte[] SpiRead(int count);

        void SpiRead(int count, ITransaction transaction);

		/// <summary>
		/// Full-duplex exchange: the bytes in the buffer are sent, and the bytes clocked in during
		/// the same transfer are returned.
		/// </summary>
		byte[] SpiQuery(byte[] buffer);

		byte[] SpiQuery(byte[] buffer, int offset, int count);

		void SpiQuery(byte[] buffer, ITransaction transaction);

		void SpiQuery(byte[] buffer, int offset, int count, ITransaction transaction);

		#endregion

		#region LIN/ FSK methods

		/// <summary>
		/// Despite the region title, these calls configure and drive the LF output.
		/// </summary>
		void LFConfigure(LFConfiguration configuration);
		void LFConfigure(LFConfiguration configuration, ITransaction transaction);

		void LFWrite(byte[] buffer);
		void LFWrite(byte[] buffer, ITransaction transaction);

		void LFWrite(byte[] buffer, int offset, int count);
		void LFWrite(byte[] buffer, int offset, int count, ITransaction transaction);

		#endregion

		#region PMA GPIO Access

		int PmaGpioDirectionRead();

        void PmaGpioDirectionRead(ITransaction transaction);

		/// <summary>
		/// Only bits set in mask are changed. For example, mask 0x05 and value 0x04 changes bits 0
		/// and 2, setting bit 2 to 1 and bit 0 to 0.
		/// </summary>
		void PmaGpioDirectionWrite(int mask, int value);

        void PmaGpioDirectionWrite(int mask, int value, ITransaction transaction);

		int PmaGpioRead();

        void PmaGpioRead(ITransaction transaction);

		/// <summary>
		/// Samples the port count times at the given baudrate and returns one short per sample.
		/// </summary>
		short[] PmaGpioRead(int baudrate, int count);

        void PmaGpioRead(int baudrate, int count, ITransaction transaction);

		void PmaGpioWrite(int mask, int value);

        void PmaGpioWrite(int mask, int value, ITransaction transaction);

		/// <summary>
		/// Outputs one Int16 per step at the given baudrate, changing only the bits in mask.
		/// </summary>
		void PmaGpioWrite(int baudrate, int mask, Int16[] dataToWrite);

		void PmaGpioWrite(int baudrate, int mask, Int16[] dataToWrite, int offset, int count);

        void PmaGpioWrite(int baudrate, int mask, Int16[] dataToWrite, ITransaction transaction);

        void PmaGpioWrite(int baudrate, int mask, Int16[] dataToWrite, int offset, int count, ITransaction transaction);

		/// <summary>
		/// Writes the samples and reads a sample back at each step, so the result has one entry per
		/// written value.
		/// </summary>
		Int16[] PmaGpioQuery(int baudrate, int mask, short[] dataToWrite);

		Int16[] PmaGpioQuery(int baudrate, int mask, short[] dataToWrite, int offset, int count);

		void PmaGpioQuery(int baudrate, int mask, Int16[] dataToWrite, ITransaction transaction);

		void PmaGpioQuery(int baudrate, int mask, Int16[] dataToWrite, int offset, int count, ITransaction transaction);

		/// <summary>
		/// Toggles the bits in mask for cycleCount cycles at the given baudrate.
		/// </summary>
		void PmaGpioPulse(int baudrate, int mask, int cycleCount);

		void PmaGpioPulse(int baudrate, int mask, int cycleCount, ITransaction transaction);

		#endregion

		#region PP2 Counter

		/// <summary>
		/// Resets the pp2 counter
		/// </summary>
		void ResetPp2Counter();

        void ResetPp2Counter(ITransaction transaction);

		/// <summary>
		/// Reads the pp2 counter
		/// </summary>
        int ReadPp2Counter();

        void ReadPp2Counter(ITransaction transaction);

		#endregion

		#region 8051 Debug methods

		/// <summary>
		/// Program the device flash with the PMA code inside the hex file
		/// </summary>
		void ProgramPma(String hexFilePath);

		/// <summary>
		/// Program the device flash with the PMA code inside the hex file
		/// </summary>
		void ProgramPma(Byte[] hexFileContent);

		/// <summary>
		/// Program the device flash with the PMA code inside the hex file
		/// </summary>
		void ProgramPma(Stream hexFileStream);

		/// <summary>
		/// Read the program counter register value
		/// </summary>
		Int32 ReadPc();

        void ReadPc(ITransaction transaction);

		/// <summary>
		/// Set the program counter register
		/// </summary>
		/// <param name="pc"></param>
		void SetPc(int pc);

        void SetPc(int pc, ITransaction transaction);

		/// <summary>
		/// Execute a single assembly code instruction
		/// </summary>
		void SingleStep();

        void SingleStep(ITransaction transaction);

		/// <summary>
		/// Execute the current assembler code instruction 
		/// Ignore step into, call to subroutine
		/// </summary>
		void Step();

        void Step(ITransaction transaction);

		/// <summary>
		/// Read the CPU registers
		/// </summary>
		/// <returns>a struct containing the CPU registers</returns>
		Registers8051 ReadRegisters();

		/// <summary>
		/// Execute assembler code until one programmed breakpoint address is reached
		/// </summary>
		void PollBreakpoint(Int32 breakpoint);

        void PollBreakpoint(Int32 breakpoint, ITransaction transaction);
        
		/// <summary>
		/// Execute assembler code until one of the two programmed breakpoint\
		///  addresses is reached
		/// </summary>
		/// <param name="breakpoint1">the first breakpoint address</param>
		/// <param name="breakpoint2">the second breakpoint address</param>
		void PollBreakpoints(Int32 breakpoint1, Int32 breakpoint2);
        void PollBreakpoints(Int32 breakpoint1, Int32 breakpoint2, ITransaction transaction);
        
		/// <summary>
		/// Execute assembler code until the address of the execution point acts 
		/// against the registered breakpoints. Use this to debug code in smaller 
		/// pieces.
		/// </summary>
		/// <param name="breakpoints">build</param>
		void RunUntil(params Int32[] breakpoints);

        void RunUntil(Int32[] breakpoints, ITransaction transaction);

		/// <summary>
		/// Stop a long running break point checker
		/// </summary>
		void StopRunUntil();

        void StopRunUntil(ITransaction transaction);

		/// <summary>
		/// Set firmware into an very long loop and catches a TimeoutException
		/// The CPU interrupt enable bit (IE.7) will be regarded, too. So that
		/// all interrupts handlers with bits set in the associated IP sfr 
		/// can be used.
		/// In addition xRAM variables can be modified on the run.
		/// 
		/// Looping in assemblre
		/// XXXXXXh:	sjmp	xxxxxxh
		/// </summary>
		void RunInterruptible();

        void RunInterruptible(ITransaction transaction);
        
		/// <summary>
		/// Run assembler code until the address of the execution point acts 
		/// against the programmed breakpoint
		/// </summary>
		/// <param name="address">the breakpoint address</param>
		void RunUntilBreakpoint(Int32 address);

        void RunUntilBreakpoint(Int32 address, ITransaction transaction);

		#endregion

		#region flash access

		/// <summary>
		/// Read one complete physical flash line
		/// A single flash line is also called a flash sector
		/// </summary>
		/// <param name="address">the aligned address of the physical sector</param>
		/// <returns>the selected flash line content</returns>
		Byte[] FlashLineRead(Int32 address);

        /// <summary>
        /// Read one complete physical flash line
        /// A single flash line is also called a flash sector
        /// </summary>
        /// <param name="address">the aligned address of the physical sector</param>
        /// <param name="isReduced">true if addressed sector is part of a reduced configuration</param>
        /// <returns>the selected flash line content</returns>
        Byte[] FlashLineRead(Int32 address, Boolean isReduced);

        void FlashLineRead(Int32 address, ITransaction transaction);

        void FlashLineRead(Int32 address, Boolean isReduced, ITransaction transaction);

		/// <summary>
		/// Read a number of bytes from the flash memory
		/// </summary>
		/// <param name="count">number of bytes to read</param>
		Byte[] FlashBlockRead(Int32 address, Int32 count);

        Byte[] FlashBlockRead(Int32 address, Int32 count, Boolean isReduced);

        void FlashBlockRead(Int32 address, Int32 count, ITransaction transaction);

        void FlashBlockRead(Int32 address, Int32 count, Boolean isReduced, ITransaction transaction);

		/// <summary>
		/// Writes a complete physical sector, also called flash line
		/// address must be aligned to a flash line boundry
		/// </summary>
		/// <param name="address">the sector line physical address</param>
		/// <param name="dataArray">the content to write into the flash</param>
		void FlashLineWrite(Int32 address, Byte[] dataArray);

        void FlashLineWrite(Int32 address, Byte[] dataArray, Int32 offset, Int32 count);

        void FlashLineWrite(Int32 address, Byte[] dataArray, ITransaction transaction);

        void FlashLineWrite(Int32 address, Byte[] dataArray, Int32 offset, Int32 count, ITransaction transaction);

		/// <summary>
		/// write a given number of bytes into the flash memory.
		/// to write into the flash a complete sector (flash line) has to be erased before
		/// this method invokes the required number of internal 
		/// flash line write operations to complete this function
		/// </summary>
		/// <param name="address">physical flash address</param>
		/// <param name="dataArray">content to write</param>
		void FlashBlockWrite(Int32 address, Byte[] dataArray);

        void FlashBlockWrite(Int32 address, Byte[] dataArray, Int32 offset, Int32 count);

        void FlashBlockWrite(Int32 address, Byte[] dataArray, ITransaction transaction);

        void FlashBlockWrite(Int32 address, Byte[] dataArray, Int32 offset, Int32 count, ITransaction transaction);

		#endregion

		#region sfr / idata access

		/// <summary>
		/// Addresses and values are passed as Int32, but a single register is one byte.
		/// </summary>
		Int32 ReadSfr(Int32 address);

        void ReadSfr(Int32 address, ITransaction transaction);

		byte[] ReadSfrBlock(Int32 address, Int32 count);

        void ReadSfrBlock(Int32 address, Int32 count, ITransaction transaction);

		void SetSfr(Int32 address, Int32 data);

        void SetSfr(Int32 address, Int32 data, ITransaction transaction);

		void SetSfrBlock(Int32 address, Byte[] buffer);

        void SetSfrBlock(Int32 address, Byte[] buffer, int offset, int count);

        void SetSfrBlock(Int32 address, Byte[] buffer, ITransaction transaction);

        void SetSfrBlock(Int32 address, Byte[] buffer, int offset, int count, ITransaction transaction);

		/// <summary>
		/// Read a single BYTE from the Data memory (“idata”) region. Address values may range from 0h to FFh.
		/// </summary>
		int ReadIdata(Int32 address);

        void ReadIdata(Int32 address, ITransaction transaction);

		/// <summary>
		/// Read a block of BYTEs from the Data memory (“idata”) region
		/// </summary>
		byte[] ReadIdataBlock(Int32 address, Int32 count);

        void ReadIdataBlock(Int32 address, Int32 count, ITransaction transaction);

		/// <summary>
		/// Write a single BYTE to the Data memory (“idata”) region. Address value may range from 0h to FFh.
		/// </summary>
		void SetIdata(Int32 address, Int32 data);

        void SetIdata(Int32 address, Int32 data, ITransaction transaction);

		/// <summary>
		/// Write block of bytes into the "idata" memory region.
		/// </summary>
		void SetIdataBlock(Int32 address, Byte[] buffer);

        void SetIdataBlock(Int32 address, Byte[] buffer, int offset, int count);
        
        void SetIdataBlock(Int32 address, Byte[] buffer, ITransaction transaction);

        void SetIdataBlock(Int32 address, Byte[] buffer, int offset, int count, ITransaction transaction);

		#endregion

		#region between nvram and shadow register

		/// <summary>
		/// Set the margin bits of the dut
		/// </summary>
		/// <param name="margin">the margin bits</param>
		int SetMargin(Int32 margin);

        void SetMargin(Int32 margin, ITransaction transaction);
        
		#endregion

		#region status

		/// <summary>
		/// Read the status entity of the dut
		/// </summary>
		/// <returns>the status</returns>
		Status ReadStatus();

        void ReadStatus(ITransaction transaction);

		#endregion

		#region codelock

		/// <summary>
		/// Set the code lock on the dut
		/// </summary>
		void SetCodeLock();

        void SetCodeLock(ITransaction transaction);

		#endregion

		#region flash checks

		/// <summary>
		/// Calculates and checks the flash crc
		/// </summary>
		/// <returns>selected CRC Error</returns>
		CrcError FlashCheckCrc();

        void FlashCheckCrc(ITransaction transaction);

		/// <summary>
		/// Calculates and checks the flash crc
		/// </summary>
		/// <returns>crc error and calculated checksum</returns>
		FlashCheckCrcItem FlashCheckCrcEx();

        void FlashCheckCrcEx(ITransaction transaction);

		OffsetPoint FindOffsetPoint(Int32 targetValue, Int32 adcm, Int32 adcc1);

        void FindOffsetPoint(Int32 targetValue, Int32 adcm, Int32 adcc1, ITransaction transaction);

		/// <summary>
		/// Some firmware functions access memory mapped modules like xram_fw. 
		/// Since the host can not access a normal xRAM location it has to execute the
		/// required sequence of functions to access the requested item
		/// </summary>
		void ExecuteMemoryMappedSfr();

        void ExecuteMemoryMappedSfr(ITransaction transaction);

		/// <summary>
		/// Execute a function in the ROM code, normally PMA.
		/// </summary>
		void ExecuteFunctionFromRom(Int32 address);

        void ExecuteFunctionFromRom(Int32 address, ITransaction transaction);

		/// <summary>
		/// Same Function as above just returning the 8051 register content.
		/// </summary>
		/// <param name="address">ROM address to execute. Address of the function</param>
		/// <param name="registerSet">8051 register set to write prior to function exection</param>
		/// <returns>the 8051 register set</returns>
		RegisterSet ExecuteFunctionFromRom(Int32 address, RegisterSet registerSet);

        void ExecuteFunctionFromRom(Int32 address, RegisterSet registerSet, ITransaction transaction);

		/// <summary>
		/// Execute a function in the ROM code, normally PMA.
		/// 
		/// After the function is executed a parametrizable wait time is executed
		/// until the result is read out
		/// </summary>
		/// <param name="address">the entry point address of the function</param>
		/// <param name="registerSet">the register set to setup before function runs</param>
		/// <param name="delayMicroseconds">the delay after function execution</param>
		/// <returns>the register set after function execution</returns>
		RegisterSet ExecuteFunctionFromRom(int address, RegisterSet registerSet, int delayMicroseconds);

        void ExecuteFunctionFromRom(Int32 address, RegisterSet registerSet, int delayMicroseconds, ITransaction transaction);

		/// <summary>
		/// Some firmware functions access the shadow register of the dut.
		/// The firmware has to set up a temporary data copy loop which reads
		/// from FLASH, RAM or the GF Mode registers into the shadow register.
		/// Doing a separate read transaction or Deprog/Prog cycle makes the memory copied
		/// quasi-permanent in the DUT.
		/// 
		/// This function has two tasks
		/// 1) build the transaction necessary to function - keep backup of existing code
		/// 			- upload firmware to dut
		/// 2) use the new functinality to check memory content of the device
		/// 3) restore code as it was
		/// 			- restore firmware content
		/// </summary>
		void ExecuteCodeFromFlash();

        void ExecuteCodeFromFlash(ITransaction transaction);

		/// <summary>
		/// Read the complete flash out and check, if anything is erased
		/// 
		/// Throw an exception, if the read flash content is not erased and all bits are set to '1'
		/// </summary>
		void CheckIfFlashIsSetToOnes();

        void CheckIfFlashIsSetToOnes(ITransaction transaction);

		void SetFlashToOnes();

        void SetFlashToOnes(ITransaction transaction);

		/// <summary>
		/// InversionSelection picks the plain pattern or its inverted form.
		/// </summary>
		void ReadFlashCheckerboard(InversionSelection inv);

        void ReadFlashCheckerboard(InversionSelection inv, ITransaction transaction);

		void WriteFlashCheckerboard(InversionSelection inv);

        void WriteFlashCheckerboard(InversionSelection inv, ITransaction transaction);

		void ReadFlashDiag(Diagonal diag);

        void ReadFlashDiag(Diagonal diag, ITransaction transaction);

		void WriteFlashDiag(Diagonal diag);

        void WriteFlashDiag(Diagonal diag, ITransaction transaction);

		void RomTest();

        void RomTest(ITransaction transaction);

		void MemoryTest();

        void MemoryTest(ITransaction transaction);

		/// <summary>
		/// Read the unique manufacturing revision number from PRODUCT information page
		/// </summary>
		/// <param name="isReduced">true if configuration is reduced</param>
		/// <returns>manufacturing revision number</returns>
		Int32 ReadManuRevNumber(Boolean isReduced);

        void ReadManuRevNumber(Boolean isReduced, ITransaction transaction);
        
		/// <summary>
		/// Read the unique CST revision number from PRODUCT information page
		/// </summary>
		/// <param name="isReduced">true if configuration is reduced</param>
		/// <returns>cst revision number</returns>
		Int32 ReadCstRevNumber(Boolean isReduced);
        
        void ReadCstRevNumber(Boolean isReduced, ITransaction transaction);

		#endregion

		#region ADC

		/// <summary>
		/// Measures the supply voltage. Since no limit values are specified, the
		/// results are not given back as following pass/fail and numeric limits.
		/// 
		/// The result value is stored in the masters xdata byte location 199h or with
		/// another search key
		/// </summary>
		StatusCode MeasureSupplyVoltage();

        StatusCode MeasureSupplyVoltage(Int32 resultLocation);

        MeasureVoltageItem MeasureSupplyVoltageProgrammingMode();

        void MeasureSupplyVoltageProgrammingMode(ITransaction transaction);

		void MeasureSupplyVoltage(ITransaction transaction);
        
        void MeasureSupplyVoltage(Int32 resultLocation, ITransaction transaction);

		/// <summary>
		/// Measure the actual temperature.
		/// 
		/// The result is stored in the masters xdata byte location 19Ah or with
		/// another search key
		/// </summary>
		StatusCode MeasureTemperature();

        StatusCode MeasureTemperature(Int32 resultLocation);

		void MeasureTemperature(ITransaction transaction);

		void MeasureTemperature(Int32 resultLocation, ITransaction transaction);
        
        MeasureTemperatureItem MeasureTemperatureProgrammingMode();

		void MeasureTemperatureProgrammingMode(ITransaction transaction);

		/// <summary>
		/// Erase one or more flash sectors.
		/// 
		/// The bits in the integer parameter specify the hardware flash sector
		/// location, not the reduced logic sector layout.
		/// </summary>
		/// <param name="sectors">the flash sectors given as bits</param>
		void EraseSectors(Int32 sectors);

        /// <summary>
        /// The isReduced overload returns an Int32 whose meaning is not defined here.
        /// </summary>
        Int32 EraseSectors(Int32 sectors, Boolean isReduced);

        void EraseSectors(Int32 sectors, ITransaction transaction);

        void EraseSectors(Int32 sectors, Boolean isReduced, ITransaction transaction);

		/// <summary>
		/// Takes the same sector bit mask as EraseSectors.
		/// </summary>
		int CheckErased(int sectors);

        void CheckErased(int sectors, ITransaction transaction);
		#endregion

		#region different tests

		int VinTests();

        void VinTests(ITransaction transaction);

		/// <summary>
		/// PortDirection is a flags enum, so several PP pins can be selected at once.
		/// </summary>
		void VoutTests(PortDirection dir, int data);

		void VoutTests(PortDirection dir, int data, ITransaction transaction);

		#endregion
        
		#region I/O methods

		/// <summary>
		/// Measures the value of the daughter board connected accelerometer sensors
		/// using the current SIB's superior functionality in the MT parameter memory data base 
		/// </summary>
		/// <param name="gain">the Z gain value</param>
		/// <param name="adcOffset">the ZOF_chip_conf parameter value</param>
		StatusCode MeasureAcceleration(Int32 gain, Int32 adcOffset);

		void MeasureAcceleration(Int32 gain, Int32 adcOffset, ITransaction transaction);

		/// <summary>
		/// Measures the value of the daughter board connected accelerometer sensors
		/// using the current SIB's superior functionality in the MT parameter memory data base 
		/// </summary>
		/// <param name="gain">the Z gain value</param>
		/// <param name="adcOffset">the ZOF_chip_conf parameter value</param>
		/// <param name="sampleRate">the sample rate</param>
		/// <param name="resultLocation">xRAM result location of acceleration value</param>
		/// <returns>the status of the measurement</returns>
		StatusCode MeasureAcceleration(Int32 gain, Int32 adcOffset, Int32 sampleRate, Int32 resultLocation);

        void MeasureAcceleration(Int32 gain, Int32 adcOffset, Int32 sampleRate, Int32 resultLocation, ITransaction transaction);

		MeasureAccelerationItem MeasureAccelerationProgrammingMode(Int32 gain);

		MeasureAccelerationItem MeasureAccelerationProgrammingMode(Int32 gain, Int32 srate);

		void MeasureAccelerationProgrammingMode(Int32 gain, ITransaction transaction);

		void MeasureAccelerationProgrammingMode(Int32 gain, Int32 srate, ITransaction transaction);
		
		/// <summary>
		/// Measures the value of the daughter board connected pressure sensor using
		/// the current SIB's superior functionality in the MT parameter memory database
		/// </summary>
		/// <param name="gain">the Z gain value</param>
		/// <param name="adcOffset">the ZOF_chip_conf parameter value</param>
		StatusCode MeasurePressure(Int32 gain, Int32 adcOffset);

		void MeasurePressure(Int32 gain, Int32 adcOffset, ITransaction transaction);

		/// <summary>
		/// Measures the value of the daughter board connected pressure sensor using
		/// the current SIB's superior functionality in the MT parameter memory database
		/// </summary>
		/// <param name="gain">the Z gain value</param>
		/// <param name="adcOffset">the ZOF_chip_conf parameter value</param>
		/// <param name="sampleRate">the data sample rate</param>
		/// <param name="resultLocation">the xRAM result location</param>
		/// <returns>the measurement status</returns>
		StatusCode MeasurePressure(Int32 gain, Int32 adcOffset, Int32 sampleRate, Int32 resultLocation);

        void MeasurePressure(Int32 gain, Int32 adcOffset, Int32 sampleRate, Int32 resultLocation, ITransaction transaction);

		MeasurePressureItem MeasurePressureProgrammingMode(Int32 gain);

		MeasurePressureItem MeasurePressureProgrammingMode(Int32 gain, Int32 srate);

		void MeasurePressureProgrammingMode(Int32 gain, ITransaction transaction);

		void MeasurePressureProgrammingMode(Int32 gain, Int32 srate, ITransaction transaction);

		#endregion
	}
}
