/*
 * Declares the value types and device contract that client code uses to drive a PMA5110 device: a
 * breakpoint callback delegate, small enums, and the IPMA5110Device interface. Almost every
 * interface operation comes in pairs. One overload returns any result directly, and a twin with a
 * trailing ITransaction parameter returns void, so that form gives no result from the call itself.
 * The interface groups cover reset and clocking, I2C and SPI traffic, LF output, GPIO, execution
 * control and breakpoints, flash, SFR, IDATA and XDATA memory, and built-in tests and
 * measurements.
 */
using System;
using System.IO;
using IxviTec.Client;
using IxviTec.Common;

namespace SIBInterfaceSP35
{
    #region Delegates

    /// <summary>
    /// Follows the usual (sender, args) event-handler shape, so the breakpoint details travel in
    /// BreakpointReachedEventArgs rather than as separate parameters.
    /// </summary>
    public delegate void BreakpointReachedHandler(object sender, BreakpointReachedEventArgs args);

    #endregion

    #region Enums

    /// <summary>
    /// Byte-backed, so a result fits in one byte; None is zero, so a default-initialised value
    /// reads as no error.
    /// </summary>
    [Serializable]
    public enum CrcError : byte
    {
        None = 0x00,
        CrcFailed = 0xFF,
        EccFailed = 0xFE
    }

    /// <summary>
    /// Marked Flags with one bit per member, so selections combine: DiagonalSelection |
    /// InversionSelection gives 0x03, and None (0x00) means no bit is set.
    /// </summary>
    [Serializable, Flags]
    public enum Diagonal : byte
    {
        None = 0x00,
        DiagonalSelection = 0x01,
        InversionSelection = 0x02,
        FrontBackendSelection = 0x04
    }

    /// <summary>
    /// Not byte-backed, unlike the enums around it; the two named revisions map to 0 and 1, and the
    /// default value is Sp37A0.
    /// </summary>
    [Serializable]
    public enum DutRevision
    {
        Sp37A0 = 0,
        Sp37A1 = 1
    }

    /// <summary>
    /// Values run from 0 to 3 with no gaps, so any byte in that range casts directly to a named
    /// member.
    /// </summary>
    [Serializable]
    public enum DutyCycleType : byte
    {
        A = 0,
        B = 1,
        C = 2,
        D = 3
    }

    /// <summary>
    /// Has no Flags attribute, so 1 and 2 are separate states rather than bits to combine; Disabled
    /// is 0 and is therefore the default.
    /// </summary>
    [Serializable]
    public enum I2CBusStatus : byte
    {
        Disabled = 0,
        OnboardI2CBusEnabled = 1,
        ExternalI2CBusEnabled = 2,
    }

    #endregion

    #region Interfaces

    /// <summary>
    /// Extends IDevice; OperationMode and ScanTest are read-only here, and Reset is the only member
    /// that takes either one, so within this interface a new mode can only be supplied through
    /// Reset.
    /// </summary>
    public interface IPMA5110Device : IDevice
    {
        OperationMode OperationMode { get; }
        ScanTest ScanTest { get; }

        void Reset(OperationMode mode);
        void Reset(OperationMode mode, ScanTest scanTest);
        void SetMultiplexer(int value);
        void SetMultiplexer(int value, ITransaction transaction);
        void EnableClockOscillator();
        void EnableClockOscillator(ITransaction transaction);
        void DisableClockOscillator();
        void DisableClockOscillator(ITransaction transaction);

        /// <summary>
        /// Obsolete members stay callable but cause compiler warnings at call sites;
        /// SetI2CBusStatus and the I2CBusStatus property cover enabling and disabling and also
        /// select between the onboard and external bus.
        /// </summary>
        [Obsolete("Use SetI2CBusStatus instead.")]
        void EnableI2CBus();
        [Obsolete("Use SetI2CBusStatus instead.")]
        void EnableI2CBus(ITransaction transaction);
        [Obsolete("Use SetI2CBusStatus instead.")]
        void DisableI2CBus();
        [Obsolete("Use SetI2CBusStatus instead.")]
        void DisableI2CBus(ITransaction transaction);

        int I2CBaudrate { get; set; }

        /// <summary>
        /// The method and the property setter on the next line both take an I2CBusStatus, so they
        /// are two ways to set the same state; only the property lets a caller read it back.
        /// </summary>
        void SetI2CBusStatus(I2CBusStatus status);
        I2CBusStatus I2CBusStatus { get; set; }

        /// <summary>
        /// Each overload without an address differs from its addressed twin only by that parameter;
        /// the offset and count pairs take part of the buffer instead of the whole array.
        /// </summary>
        void I2CWrite(byte[] buffer);
        void I2CWrite(int address, byte[] buffer);
        void I2CWrite(byte[] buffer, int offset, int count);
        void I2CWrite(int address, byte[] buffer, int offset, int count);
        void I2CWrite(byte[] buffer, ITransaction transaction);
        void I2CWrite(int address, byte[] buffer, ITransaction transaction);
        void I2CWrite(byte[] buffer, int offset, int count, ITransaction transaction);
        void I2CWrite(int address, byte[] buffer, int offset, int count, ITransaction transaction);
        /// <summary>
        /// Only the forms without a transaction return the bytes read.
        /// </summary>
        byte[] I2CRead(int count);
        byte[] I2CRead(int address, int count);
        void I2CRead(int count, ITransaction transaction);
        void I2CRead(int address, int count, ITransaction transaction);

        /// <summary>
        /// Slave mode pairs with SetI2CReadRequestData, which supplies the bytes for read requests;
        /// the SPI section mirrors this with EnableSPISlaveMode and SetSPIReadRequestData.
        /// </summary>
        void EnableI2CSlaveMode(int address);
        void EnableI2CSlaveMode(int address, ITransaction transaction);
        void DisableI2CSlaveMode();
        void DisableI2CSlaveMode(ITransaction transaction);
        void SetI2CReadRequestData(byte[] buffer);
        void SetI2CReadRequestData(byte[] buffer, ITransaction transaction);
        void SetI2CReadRequestData(byte[] buffer, int offset, int count);
        void SetI2CReadRequestData(byte[] buffer, int offset, int count, ITransaction transaction);

        /// <summary>
        /// Unlike the I2C members, the SPI members take no address argument; SpiConfigure takes its
        /// settings as a single SpiConfiguration object.
        /// </summary>
        void SpiEnable();
        void SpiEnable(ITransaction transaction);
        void SpiDisable();
        void SpiDisable(ITransaction transaction);
        void SpiConfigure(SpiConfiguration configuration);
        void SpiConfigure(SpiConfiguration configuration, ITransaction transaction);
        void EnableSPISlaveMode();
        void EnableSPISlaveMode(ITransaction transaction);
        void DisableSPISlaveMode();
        void DisableSPISlaveMode(ITransaction transaction);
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
        /// SpiQuery takes the bytes to send and, in the forms without a transaction, returns a byte
        /// array.
        /// </summary>
        byte[] SpiQuery(byte[] buffer);
        byte[] SpiQuery(byte[] buffer, int offset, int count);
        void SpiQuery(byte[] buffer, ITransaction transaction);
        void SpiQuery(byte[] buffer, int offset, int count, ITransaction transaction);

        /// <summary>
        /// LF has configure and write members but no read member in this interface.
        /// </summary>
        void LFConfigure(LFConfiguration configuration);
        void LFConfigure(LFConfiguration configuration, ITransaction transaction);
        void LFWrite(byte[] buffer);
        void LFWrite(byte[] buffer, ITransaction transaction);
        void LFWrite(byte[] buffer, int offset, int count);
        void LFWrite(byte[] buffer, int offset, int count, ITransaction transaction);

        /// <summary>
        /// The single-shot direction and level members use int masks and values, while the
        /// overloads with a baudrate take or return short arrays instead.
        /// </summary>
        int PmaGpioDirectionRead();
        void PmaGpioDirectionRead(ITransaction transaction);
        void PmaGpioDirectionWrite(int mask, int value);
        void PmaGpioDirectionWrite(int mask, int value, ITransaction transaction);
        int PmaGpioRead();
        void PmaGpioRead(ITransaction transaction);
        short[] PmaGpioRead(int baudrate, int count);
        void PmaGpioRead(int baudrate, int count, ITransaction transaction);
        void PmaGpioWrite(int mask, int value);
        void PmaGpioWrite(int mask, int value, ITransaction transaction);
        void PmaGpioWrite(int baudrate, int mask, short[] dataToWrite);
        void PmaGpioWrite(int baudrate, int mask, short[] dataToWrite, int offset, int count);
        void PmaGpioWrite(int baudrate, int mask, short[] dataToWrite, ITransaction transaction);
        void PmaGpioWrite(int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction);
        /// <summary>
        /// Query takes the same parameters as the array-based Write and, without a transaction,
        /// returns a short array.
        /// </summary>
        short[] PmaGpioQuery(int baudrate, int mask, short[] dataToWrite);
        short[] PmaGpioQuery(int baudrate, int mask, short[] dataToWrite, int offset, int count);
        void PmaGpioQuery(int baudrate, int mask, short[] dataToWrite, ITransaction transaction);
        void PmaGpioQuery(int baudrate, int mask, short[] dataToWrite, int offset, int count, ITransaction transaction);

        /// <summary>
        /// Sends dutycycle command to PP2 module.
        /// </summary>
        /// <param name="baudrate">Baudrate in bits per milliseconds.</param>
        /// <param name="mask">GPIO mask to indicate where to send pulses.</param>
        /// <param name="cycleCount">Indicates number of cycles to send. Maximum Value = 255 </param>
        void PmaGpioPulse(int baudrate, int mask, int cycleCount);

        /// <summary>
        /// Sends dutycycle command to PP2 module.
        /// </summary>
        /// <param name="baudrate">Baudrate in bits per milliseconds.</param>
        /// <param name="mask">GPIO mask to indicate where to send pulses.</param>
        /// <param name="cycleCount">Indicates number of cycles to send. Maximum Value = 255 </param>
        /// <param name="transaction">Transaction.</param>
        void PmaGpioPulse(int baudrate, int mask,  int cycleCount, ITransaction transaction);

        /// <summary>
        /// ReadPp2Counter returns the count as an int only in its form without a transaction.
        /// </summary>
        void ResetPp2Counter();
        void ResetPp2Counter(ITransaction transaction);
        int ReadPp2Counter();
        void ReadPp2Counter(ITransaction transaction);

        /// <summary>
        /// Accepts the same hex image from three sources: a file path, a byte array or a stream;
        /// none of the three has an ITransaction overload.
        /// </summary>
        void ProgramPma(string hexFilePath);
        void ProgramPma(byte[] hexFileContent);
        void ProgramPma(Stream hexFileStream);

        int ReadPc();
        void ReadPc(ITransaction transaction);
        void SetPc(int pc);
        void SetPc(int pc, ITransaction transaction);
        void SingleStep();
        void SingleStep(ITransaction transaction);
        void Step();
        void Step(ITransaction transaction);
        /// <summary>
        /// Unlike the other execution-control members around it, ReadRegisters has no ITransaction
        /// overload.
        /// </summary>
        Registers8051 ReadRegisters();
        void PollBreakpoint(int breakpoint);
        void PollBreakpoint(int breakpoint, ITransaction transaction);
        /// <summary>
        /// PollBreakpoints takes exactly two addresses, while RunUntil accepts any number.
        /// </summary>
        void PollBreakpoints(int breakpoint1, int breakpoint2);
        void PollBreakpoints(int breakpoint1, int breakpoint2, ITransaction transaction);
        /// <summary>
        /// The first overload uses params so breakpoints can be listed inline; C# requires params
        /// to come last, so the transaction form takes an explicit int[] instead.
        /// </summary>
        void RunUntil(params int[] breakpoints);
        void RunUntil(int[] breakpoints, ITransaction transaction);
        void StopRunUntil();
        void StopRunUntil(ITransaction transaction);
        void RunInterruptible();
        void RunInterruptible(ITransaction transaction);
        void RunUntilBreakpoint(int address);
        void RunUntilBreakpoint(int address, ITransaction transaction);

        /// <summary>
        /// The isReduced flag appears on flash reads, sector erase and the two revision-number
        /// reads, but not on flash writes.
        /// </summary>
        byte[] FlashLineRead(int address);
        byte[] FlashLineRead(int address, bool isReduced);
        void FlashLineRead(int address, ITransaction transaction);
        void FlashLineRead(int address, bool isReduced, ITransaction transaction);
        byte[] FlashBlockRead(int address, int count);
        byte[] FlashBlockRead(int address, int count, bool isReduced);
        void FlashBlockRead(int address, int count, ITransaction transaction);
        void FlashBlockRead(int address, int count, bool isReduced, ITransaction transaction);
        void FlashLineWrite(int address, byte[] dataArray);
        void FlashLineWrite(int address, byte[] dataArray, int offset, int count);
        void FlashLineWrite(int address, byte[] dataArray, ITransaction transaction);
        void FlashLineWrite(int address, byte[] dataArray, int offset, int count, ITransaction transaction);
        void FlashBlockWrite(int address, byte[] dataArray);
        void FlashBlockWrite(int address, byte[] dataArray, int offset, int count);
        void FlashBlockWrite(int address, byte[] dataArray, ITransaction transaction);
        void FlashBlockWrite(int address, byte[] dataArray, int offset, int count, ITransaction transaction);

        /// <summary>
        /// SFR, IDATA and XDATA access share one pattern: single reads and sets use an int address
        /// and int value, block reads take a count, and block sets take a buffer with an optional
        /// offset and count.
        /// </summary>
        int ReadSfr(int address);
        void ReadSfr(int address, ITransaction transaction);
        byte[] ReadSfrBlock(int address, int count);
        void ReadSfrBlock(int address, int count, ITransaction transaction);
        void SetSfr(int address, int data);
        void SetSfr(int address, int data, ITransaction transaction);
        void SetSfrBlock(int address, byte[] buffer);
        void SetSfrBlock(int address, byte[] buffer, int offset, int count);
        void SetSfrBlock(int address, byte[] buffer, ITransaction transaction);
        void SetSfrBlock(int address, byte[] buffer, int offset, int count, ITransaction transaction);

        int ReadIdata(int address);
        void ReadIdata(int address, ITransaction transaction);
        byte[] ReadIdataBlock(int address, int count);
        void ReadIdataBlock(int address, int count, ITransaction transaction);
        void SetIdata(int address, int data);
        void SetIdata(int address, int data, ITransaction transaction);
        void SetIdataBlock(int address, byte[] buffer);
        void SetIdataBlock(int address, byte[] buffer, int offset, int count);
        void SetIdataBlock(int address, byte[] buffer, ITransaction transaction);
        void SetIdataBlock(int address, byte[] buffer, int offset, int count, ITransaction transaction);

        int ReadXData(int address);
        void ReadXData(int address, ITransaction transaction);
        byte[] ReadXDataBlock(int address, int count);
        void ReadXDataBlock(int address, int count, ITransaction transaction);
        void SetXData(int address, int data);
        void SetXData(int address, int data, ITransaction transaction);
        void SetXDataBlock(int address, byte[] buffer);
        void SetXDataBlock(int address, byte[] buffer, int offset, int count);
        void SetXDataBlock(int address, byte[] buffer, ITransaction transaction);
        void SetXDataBlock(int address, byte[] buffer, int offset, int count, ITransaction transaction);

        void SetMargin(int margin);
        void SetMargin(int margin, ITransaction transaction);
        /// <summary>
        /// ReadStatus returns a Status and FlashCheckCrc returns a CrcError, each only in its form
        /// without a transaction.
        /// </summary>
        Status ReadStatus();
        void ReadStatus(ITransaction transaction);
        void SetCodeLock();
        void SetCodeLock(ITransaction transaction);

        CrcError FlashCheckCrc();
        void FlashCheckCrc(ITransaction transaction);

        OffsetPoint FindOffsetPoint(int targetValue, int adcm, int adcc1);
        void FindOffsetPoint(int targetValue, int adcm, int adcc1, ITransaction transaction);
        void ExecuteMemoryMappedSfr();
        void ExecuteMemoryMappedSfr(ITransaction transaction);
        void ExecuteFunctionFromRom(int address);
        void ExecuteFunctionFromRom(int address, ITransaction transaction);
        void ExecuteCodeFromFlash();
        void ExecuteCodeFromFlash(ITransaction transaction);
        void CheckIfFlashIsSetToOnes();
        void CheckIfFlashIsSetToOnes(ITransaction transaction);
        void SetFlashToOnes();
        void SetFlashToOnes(ITransaction transaction);

        /// <summary>
        /// The checkerboard members take an InversionSelection, while the diagonal members take the
        /// Flags enum Diagonal, so one diagonal call can carry several selections.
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

        int ReadManuRevNumber(bool isReduced);
        void ReadManuRevNumber(bool isReduced, ITransaction transaction);

        int ReadCstRevNumber(bool isReduced);
        void ReadCstRevNumber(bool isReduced, ITransaction transaction);

        /// <summary>
        /// Measurements return a StatusCode; the resultLocation overloads add an int result
        /// location.
        /// </summary>
        StatusCode MeasureSupplyVoltage();
        StatusCode MeasureSupplyVoltage(int resultLocation);
        void MeasureSupplyVoltage(ITransaction transaction);
        void MeasureSupplyVoltage(int resultLocation, ITransaction transaction);

        StatusCode MeasureTemperature();
        StatusCode MeasureTemperature(int resultLocation);
        void MeasureTemperature(ITransaction transaction);
        void MeasureTemperature(int resultLocation, ITransaction transaction);

        /// <summary>
        /// CheckErased and VinTests return an int, while EraseSectors returns nothing.
        /// </summary>
        int CheckErased(int sectors);
        void CheckErased(int sectors, ITransaction transaction);
        void EraseSectors(int sectors);
        void EraseSectors(int sectors, bool isReduced);
        void EraseSectors(int sectors, ITransaction transaction);
        void EraseSectors(int sectors, bool isReduced, ITransaction transaction);
        int VinTests();
        void VinTests(ITransaction transaction);
        /// <summary>
        /// Takes a direction and an output value for each of the ports P1 and P3.
        /// </summary>
        void VoutTests(PortDirection p1Dir, int p1Out, PortDirection p3Dir, int p3Out);
        void VoutTests(PortDirection p1Dir, int p1Out, PortDirection p3Dir, int p3Out, ITransaction transaction);
    }
    #endregion
}
