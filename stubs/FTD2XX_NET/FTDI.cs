// Stand-in for FTDI's managed D2XX wrapper (FTD2XX_NET.dll, class FTDI): only the members
// PeldeLor.Core.CUWLink calls, each handing on to the D2XX C functions of libftd2xx.so.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FTD2XX_NET
{
    public class FTDI
    {
        /// <summary>The D2XX status codes the library returns.</summary>
        public enum FT_STATUS
        {
            /// <summary>
            /// This stub has only these seven codes; the FTD2XX_NET enum goes on with further ones,
            /// such as FT_OTHER_ERROR.
            /// </summary>
            FT_OK = 0,
            FT_INVALID_HANDLE = 1,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_IO_ERROR = 4,
            FT_INSUFFICIENT_RESOURCES = 5,
            FT_INVALID_PARAMETER = 6,
        }

        /// <summary>
        /// Only the receive-character event is defined here; FTD2XX_NET also has the modem-status
        /// and line-status events.
        /// </summary>
        public static class FT_EVENTS
        {
            public const uint FT_EVENT_RXCHAR = 1;
        }

        public class FT_DEVICE_INFO_NODE
        {
            /// <summary>
            /// This stub keeps only type, ID, serial number and description, with Type as a plain
            /// number; the FTD2XX_NET node also carries flags, location ID and handle, and types
            /// Type as the FT_DEVICE enum.
            /// </summary>
            public uint Type;
            public uint ID;
            public string SerialNumber;
            public string Description;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct FT_DEVICE_LIST_INFO_NODE
        {
            public uint Flags, Type, ID, LocId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string SerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string Description;
            public IntPtr ftHandle;
        }

        private const string Lib = "libftd2xx.so";
        [DllImport(Lib)] private static extern FT_STATUS FT_CreateDeviceInfoList(out uint n);
        [DllImport(Lib)] private static extern FT_STATUS FT_GetDeviceInfoList([Out] FT_DEVICE_LIST_INFO_NODE[] list, ref uint n);
        [DllImport(Lib)] private static extern FT_STATUS FT_OpenEx(string serial, uint flags, out IntPtr handle);
        [DllImport(Lib)] private static extern FT_STATUS FT_Close(IntPtr handle);
        [DllImport(Lib)] private static extern FT_STATUS FT_ResetDevice(IntPtr handle);
        [DllImport(Lib)] private static extern FT_STATUS FT_SetBitMode(IntPtr handle, byte mask, byte mode);
        [DllImport(Lib)] private static extern FT_STATUS FT_SetBaudRate(IntPtr handle, uint baud);
        [DllImport(Lib)] private static extern FT_STATUS FT_Purge(IntPtr handle, uint mask);
        [DllImport(Lib)] private static extern FT_STATUS FT_Write(IntPtr handle, byte[] buf, uint n, out uint written);
        [DllImport(Lib)] private static extern FT_STATUS FT_Read(IntPtr handle, byte[] buf, uint n, out uint read);
        [DllImport(Lib)] private static extern FT_STATUS FT_GetQueueStatus(IntPtr handle, out uint rx);
        [DllImport(Lib)] private static extern FT_STATUS FT_SetEventNotification(IntPtr handle, uint mask, IntPtr ev);
        [DllImport(Lib)] private static extern FT_STATUS FT_GetDeviceInfo(IntPtr handle, out uint type, out uint id, StringBuilder serial, StringBuilder desc, IntPtr dummy);

        private volatile IntPtr ftHandle = IntPtr.Zero;
        private int notifyGeneration;

        public bool IsOpen { get { return ftHandle != IntPtr.Zero; } }

        public FT_STATUS GetNumberOfDevices(ref uint devcount)
        {
            return FT_CreateDeviceInfoList(out devcount);
        }

        /// <summary>Fills the caller's array (as far as it reaches) with new nodes.</summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            uint n;
            FT_STATUS status = FT_CreateDeviceInfoList(out n);
            if (status != FT_STATUS.FT_OK) return status;
            FT_DEVICE_LIST_INFO_NODE[] nodes = new FT_DEVICE_LIST_INFO_NODE[n];
            status = FT_GetDeviceInfoList(nodes, ref n);
            // Devices beyond the end of the caller's array are dropped without a word; FTD2XX_NET
            // raises a buffer-size error when the array is shorter than the device count.
            for (int i = 0; status == FT_STATUS.FT_OK && i < n && i < devicelist.Length; i++)
            {
                devicelist[i] = new FT_DEVICE_INFO_NODE { Type = nodes[i].Type, ID = nodes[i].ID, SerialNumber = nodes[i].SerialNumber, Description = nodes[i].Description };
            }
            return status;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            IntPtr h;
            FT_STATUS status = FT_OpenEx(serialnumber, 1 /* FT_OPEN_BY_SERIAL_NUMBER */, out h);
            if (status == FT_STATUS.FT_OK) ftHandle = h;
            return status;
        }

        public FT_STATUS Close()
        {
            IntPtr h = ftHandle;
            ftHandle = IntPtr.Zero;
            Interlocked.Increment(ref notifyGeneration);
            return FT_Close(h);
        }

        public FT_STATUS ResetDevice() { return FT_ResetDevice(ftHandle); }
        public FT_STATUS SetBitMode(byte mask, byte mode) { return FT_SetBitMode(ftHandle, mask, mode); }
        public FT_STATUS SetBaudRate(uint baudrate) { return FT_SetBaudRate(ftHandle, baudrate); }
        public FT_STATUS Purge(uint purgemask) { return FT_Purge(ftHandle, purgemask); }

        public FT_STATUS Write(byte[] dataBuffer, uint numBytesToWrite, ref uint numBytesWritten)
        {
            return FT_Write(ftHandle, dataBuffer, numBytesToWrite, out numBytesWritten);
        }

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            return Write(dataBuffer, (uint)numBytesToWrite, ref numBytesWritten);
        }

        public FT_STATUS Write(string dataBuffer, int numBytesToWrite, ref uint numBytesWritten)
        {
            return Write(Encoding.ASCII.GetBytes(dataBuffer), numBytesToWrite, ref numBytesWritten);
        }

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead)
        {
            return FT_Read(ftHandle, dataBuffer, numBytesToRead, out numBytesRead);
        }

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue)
        {
            return FT_GetQueueStatus(ftHandle, out rxQueue);
        }

        public FT_STATUS GetSerialNumber(out string serialNumber)
        {
            uint type, id;
            StringBuilder serial = new StringBuilder(16), desc = new StringBuilder(64);
            FT_STATUS status = FT_GetDeviceInfo(ftHandle, out type, out id, serial, desc, IntPtr.Zero);
            serialNumber = serial.ToString();
            return status;
        }

        /// <summary>
        /// The library does not signal the handle; a background thread polls the receive queue
        /// and sets it while bytes wait, until the next call or Close.
        /// </summary>
        public FT_STATUS SetEventNotification(uint eventmask, EventWaitHandle eventhandle)
        {
            IntPtr h = ftHandle;
            int generation = Interlocked.Increment(ref notifyGeneration);
            FT_STATUS status = FT_SetEventNotification(h, eventmask, IntPtr.Zero);
            if (status != FT_STATUS.FT_OK || (eventmask & FT_EVENTS.FT_EVENT_RXCHAR) == 0 || eventhandle == null) return status;
            Thread poll = new Thread(() =>
            {
                uint n;
                while (generation == Volatile.Read(ref notifyGeneration) && ftHandle == h)
                {
                    if (FT_GetQueueStatus(h, out n) == FT_STATUS.FT_OK && n > 0) eventhandle.Set();
                    Thread.Sleep(2);
                }
            });
            poll.IsBackground = true;
            poll.Start();
            return status;
        }
    }
}
