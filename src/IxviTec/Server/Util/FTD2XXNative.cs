/*
 * Declares the D2XX entry points, enums and structures that the library calls through platform
 * invoke. Most members map straight onto ftd2xx.dll. FT_SetEventNotification also makes event
 * notification work off Windows: on Windows NT it calls the driver directly, and elsewhere it
 * starts a polling thread. A shared dictionary keyed by device handle holds the current
 * notification token. Each new call for a handle replaces that token, which stops the poll thread
 * left by the call before it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace IxviTec.Server.Util
{
	/// <summary>
	/// Platform invoke declarations of the FTDI D2XX driver functions the library uses, with the
	/// driver's own names and structure layouts.
	/// </summary>
	internal static class FTD2XXNative
	{
		private const string Dll = "ftd2xx.dll";

		/// <summary>
		/// Values are implicit and positional and must match the driver's status codes. Ok is only
		/// an alias of FT_OK, so FT_INVALID_HANDLE is still 1 and FT_OTHER_ERROR is 18. Inserting a
		/// member shifts every later code.
		/// </summary>
		public enum FT_STATUS
		{
			FT_OK = 0,
			Ok = FT_OK,
			FT_INVALID_HANDLE,
			FT_DEVICE_NOT_FOUND,
			FT_DEVICE_NOT_OPENED,
			FT_IO_ERROR,
			FT_INSUFFICIENT_RESOURCES,
			FT_INVALID_PARAMETER,
			FT_INVALID_BAUD_RATE,
			FT_DEVICE_NOT_OPENED_FOR_ERASE,
			FT_DEVICE_NOT_OPENED_FOR_WRITE,
			FT_FAILED_TO_WRITE_DEVICE,
			FT_EEPROM_READ_FAILED,
			FT_EEPROM_WRITE_FAILED,
			FT_EEPROM_ERASE_FAILED,
			FT_EEPROM_NOT_PRESENT,
			FT_EEPROM_NOT_PROGRAMMED,
			FT_INVALID_ARGS,
			FT_NOT_SUPPORTED,
			FT_OTHER_ERROR
		}

		public enum FT_OpenExFlags : uint
		{
			FT_OPEN_BY_SERIAL_NUMBER = 1,
			FT_OPEN_BY_LOCATION = 4
		}

		[Flags]
		public enum FT_PurgeFlags : uint
		{
			RX = 1,
			TX = 2,
			/// <summary>
			/// All combines both bits into 3, clearing the receive and transmit queues in one call.
			/// </summary>
			All = RX | TX
		}

		public enum FT_EventFlags : uint
		{
			None = 0,
			FT_EVENT_RXCHAR = 1
		}

		public enum FT_FlowControl : ushort
		{
			FT_FLOW_RTS_CTS = 0x0100
		}

		public enum BitModes : byte
		{
			ResetBitMode = 0,
			MPSSE = 2
		}

		/// <summary>
		/// Field order and sizes must match the driver's node layout. The two strings are fixed
		/// inline ANSI buffers of 16 and 64 characters, not pointers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct FT_DEVICE_LIST_INFO_NODE
		{
			public uint Flags;
			public int Type;
			public uint ID;
			public uint LocId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string SerialNumber;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string Description;
			public IntPtr Handle;
		}

		/// <summary>
		/// Here the string fields are marshalled as pointers to ANSI strings, and the remaining
		/// fields follow in the driver's order, so no field may be moved or retyped.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		public struct FT_PROGRAM_DATA
		{
			public uint Signature1;
			public uint Signature2;
			public uint Version;
			public ushort VendorId;
			public ushort ProductId;
			public string Manufacturer;
			public string ManufacturerId;
			public string Description;
			public string SerialNumber;
			public ushort MaxPower;
			public ushort PnP;
			public ushort SelfPowered;
			public ushort RemoteWakeup;
			public byte Rev4;
			public byte IsoIn;
			public byte IsoOut;
			public byte PullDownEnable;
			public byte SerNumEnable;
			public byte USBVersionEnable;
			public ushort USBVersion;
			public byte Rev5;
			public byte IsoInA;
			public byte IsoInB;
			public byte IsoOutA;
			public byte IsoOutB;
			public byte PullDownEnable5;
			public byte SerNumEnable5;
			public byte USBVersionEnable5;
			public ushort USBVersion5;
			public byte AIsHighCurrent;
			public byte BIsHighCurrent;
			public byte IFAIsFifo;
			public byte IFAIsFifoTar;
			public byte IFAIsFastSer;
			public byte AIsVCP;
			public byte IFBIsFifo;
			public byte IFBIsFifoTar;
			public byte IFBIsFastSer;
			public byte BIsVCP;
			public byte UseExtOsc;
			public byte HighDriveIOs;
			public byte EndpointSize;
			public byte PullDownEnableR;
			public byte SerNumEnableR;
			public byte InvertTXD;
			public byte InvertRXD;
			public byte InvertRTS;
			public byte InvertCTS;
			public byte InvertDTR;
			public byte InvertDSR;
			public byte InvertDCD;
			public byte InvertRI;
			public byte Cbus0;
			public byte Cbus1;
			public byte Cbus2;
			public byte Cbus3;
			public byte Cbus4;
			public byte RIsVCP;
		}

		[DllImport(Dll)]
		public static extern FT_STATUS FT_CreateDeviceInfoList(out int numDevices);

		/// <summary>
		/// The array is in and out so that the driver can fill it. numDevices passes the array
		/// length in and the filled count out.
		/// </summary>
		[DllImport(Dll)]
		public static extern FT_STATUS FT_GetDeviceInfoList([In, Out] FT_DEVICE_LIST_INFO_NODE[] list, ref int numDevices);

		/// <summary>
		/// Both FT_OpenEx overloads bind the same entry point. A serial-number string goes with
		/// FT_OPEN_BY_SERIAL_NUMBER, and a location id with FT_OPEN_BY_LOCATION.
		/// </summary>
		[DllImport(Dll)]
		public static extern FT_STATUS FT_OpenEx(string serialNumber, FT_OpenExFlags flags, out IntPtr handle);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_OpenEx(uint locationId, FT_OpenExFlags flags, out IntPtr handle);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_Close(IntPtr handle);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_ResetDevice(IntPtr handle);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_CyclePort(IntPtr handle);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_Purge(IntPtr handle, FT_PurgeFlags mask);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_SetLatencyTimer(IntPtr handle, byte latency);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_SetTimeouts(IntPtr handle, int readTimeout, int writeTimeout);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_SetBitMode(IntPtr handle, byte mask, BitModes mode);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_SetBaudRate(IntPtr handle, uint baudRate);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_SetDataCharacteristics(IntPtr handle, byte wordLength, byte stopBits, byte parity);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_SetFlowControl(IntPtr handle, FT_FlowControl flowControl, byte xon, byte xoff);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_Read(IntPtr handle, [Out] byte[] buffer, int bytesToRead, out int bytesReturned);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_Write(IntPtr handle, byte[] buffer, int bytesToWrite, out int bytesWritten);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_GetStatus(IntPtr handle, out int rxBytes, out int txBytes, out int eventStatus);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_GetLibraryVersion(out uint version);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_GetDriverVersion(IntPtr handle, out uint version);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_EE_Program(IntPtr handle, ref FT_PROGRAM_DATA data);

		[DllImport(Dll)]
		public static extern FT_STATUS FT_EraseEE(IntPtr handle);

		/// <summary>
		/// The driver function is imported under a private name, so the public wrapper below can
		/// keep the driver's own name.
		/// </summary>
		[DllImport(Dll, EntryPoint = "FT_SetEventNotification")]
		private static extern FT_STATUS SetEventNotification(IntPtr handle, FT_EventFlags mask, SafeWaitHandle waitHandle);

		/// <summary>
		/// Maps each handle to the token of its latest notification call. Access is guarded by
		/// locking the dictionary itself, because the poll threads read it.
		/// </summary>
		private static readonly Dictionary<IntPtr, object> notifications = new Dictionary<IntPtr, object>();

		/// <summary>
		/// On Windows the driver sets the event itself. The Linux driver signals a pthread event
		/// instead, so there the event is set from a poll of the receive queue until the
		/// notification is cleared or the handle closed.
		/// </summary>
		public static FT_STATUS FT_SetEventNotification(IntPtr handle, FT_EventFlags mask, SafeWaitHandle waitHandle)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				return SetEventNotification(handle, mask, waitHandle);
			}
			// A fresh token is stored even when the mask is None. A poll thread from an earlier
			// call then sees the change and ends, and with None no new thread is started.
			object token = new object();
			lock (notifications)
			{
				notifications[handle] = token;
			}
			if (mask == FT_EventFlags.None)
			{
				return FT_STATUS.FT_OK;
			}
			// Wrapping the caller's handle makes Set signal the same event the caller waits on.
			EventWaitHandle signal = new EventWaitHandle(false, EventResetMode.AutoReset);
			signal.SafeWaitHandle = waitHandle;
			Thread poll = new Thread(delegate()
			{
				int rx, tx, ev;
				// Polling stops when FT_GetStatus no longer returns FT_OK or when the caller
				// closes its wait handle.
				while (FT_GetStatus(handle, out rx, out tx, out ev) == FT_STATUS.FT_OK && !waitHandle.IsClosed)
				{
					lock (notifications)
					{
						if (notifications[handle] != token)
						{
							return;
						}
					}
					try
					{
						// The event is set on every 1 ms pass while bytes are waiting. With 5
						// unread bytes, a waiter is woken again and again until it reads them.
						if (rx > 0)
						{
							signal.Set();
						}
					}
					catch (ObjectDisposedException)
					{
						// The caller disposed the event between the IsClosed check and Set; this
						// ends the poll instead of killing the thread with an exception.
						return;
					}
					Thread.Sleep(1);
				}
			});
			// As a background thread, the poll does not keep the process alive after the
			// foreground threads end.
			poll.IsBackground = true;
			poll.Start();
			return FT_STATUS.FT_OK;
		}
	}
}
