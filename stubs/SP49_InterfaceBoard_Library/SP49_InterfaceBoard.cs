// Stand-in for the SP49 interface board maker's library (SP49_InterfaceBoard_Library): only the
// members the PeldeLor board classes call, handing on to the simulated SP49 board of
// libboardsim.so (stubs/boardsim/sp49board.c).
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SP49_InterfaceBoard_Library
{
    /// <summary>The callers compare with four names for success; all are 0.</summary>
    public enum SP49_InterfaceBoard_StatusValue
    {
        StatusOK = 0,
        SP49_IBManager_OK = 0,
        SiBoard_IPC_Success = 0,
        SP49_InterfaceBoard_Status_OK = 0,
        BoardNotConnected = 1,
        I2CNoAcknowledge = 2,
        InvalidParameter = 3,
    }

    public class SP49_InterfaceBoard_Descriptor
    {
        public string Product;
        public ulong SerialNumber;
        public string FWVersion;
        public string DevicePath;
        public string DevicePath_CurMeas;

        public override string ToString()
        {
            return Product + " " + SerialNumber.ToString("X16");
        }
    }

    /// <summary>A write frame sends TransmitBuffer; after a read frame TransmitBuffer holds the bytes read.</summary>
    public class SP49_InterfaceBoard_I2CFrame
    {
        public byte[] TransmitBuffer;
        internal readonly bool IsRead;
        internal readonly int ReadLength;

        public SP49_InterfaceBoard_I2CFrame(bool isRead, int readLength, byte[] transmitBuffer = null, ushort delay = 0)
        {
            IsRead = isRead;
            ReadLength = readLength;
            TransmitBuffer = transmitBuffer;
        }
    }

    public class SP49_InterfaceBoard
    {
        private const string Lib = "libboardsim.so";
        [DllImport(Lib)] private static extern int sp49_board_count();
        [DllImport(Lib)] private static extern int sp49_board_info(int idx, out ulong serial, StringBuilder fw, int fwlen);
        [DllImport(Lib)] private static extern int sp49_connect(ulong serial);
        [DllImport(Lib)] private static extern int sp49_reset_pin(int h, int active);
        [DllImport(Lib)] private static extern int sp49_isolate_pin(int h, int active);
        [DllImport(Lib)] private static extern int sp49_i2c_on(int h, int on);
        [DllImport(Lib)] private static extern int sp49_i2c_transfer(int h, int addr, int isRead, byte[] buf, int len);

        private int handle = -1;

        public SP49_InterfaceBoard_Descriptor[] Board_GetConnectedBoards()
        {
            List<SP49_InterfaceBoard_Descriptor> boards = new List<SP49_InterfaceBoard_Descriptor>();
            for (int i = 0; i < sp49_board_count(); i++)
            {
                ulong serial;
                StringBuilder fw = new StringBuilder(32);
                if (sp49_board_info(i, out serial, fw, fw.Capacity) != 0) continue;
                string path = "/dev/boardsim/sp49/" + serial.ToString("X16");
                boards.Add(new SP49_InterfaceBoard_Descriptor { Product = "CMSIS-DAP", SerialNumber = serial, FWVersion = fw.ToString(), DevicePath = path, DevicePath_CurMeas = path + "/curmeas" });
            }
            return boards.ToArray();
        }

        public SP49_InterfaceBoard_StatusValue Board_ConnectToBoard(SP49_InterfaceBoard_Descriptor descriptor)
        {
            handle = descriptor == null ? -1 : sp49_connect(descriptor.SerialNumber);
            return handle < 0 ? SP49_InterfaceBoard_StatusValue.BoardNotConnected : SP49_InterfaceBoard_StatusValue.StatusOK;
        }

        public SP49_InterfaceBoard_StatusValue Board_Disconnect()
        {
            handle = -1;
            return SP49_InterfaceBoard_StatusValue.StatusOK;
        }

        public SP49_InterfaceBoard_StatusValue IO_ActivateResetPin(bool activate)
        {
            return (SP49_InterfaceBoard_StatusValue)sp49_reset_pin(handle, activate ? 1 : 0);
        }

        public SP49_InterfaceBoard_StatusValue IO_ActivateIsolatePin(bool activate)
        {
            return (SP49_InterfaceBoard_StatusValue)sp49_isolate_pin(handle, activate ? 1 : 0);
        }

        public SP49_InterfaceBoard_StatusValue I2C_SetI2CBusOnOff(bool on)
        {
            return (SP49_InterfaceBoard_StatusValue)sp49_i2c_on(handle, on ? 1 : 0);
        }

        /// <summary>Runs the frames in order (no timing), stopping at the first that fails.</summary>
        public SP49_InterfaceBoard_StatusValue I2C_TransferI2CFrames(ref SP49_InterfaceBoard_I2CFrame[] frames, int slaveAddress, int timeoutMs)
        {
            foreach (SP49_InterfaceBoard_I2CFrame frame in frames)
            {
                byte[] buf = frame.IsRead ? new byte[frame.ReadLength] : (frame.TransmitBuffer ?? new byte[0]);
                int status = sp49_i2c_transfer(handle, slaveAddress, frame.IsRead ? 1 : 0, buf, buf.Length);
                if (status != 0) return (SP49_InterfaceBoard_StatusValue)status;
                if (frame.IsRead) frame.TransmitBuffer = buf;
            }
            return SP49_InterfaceBoard_StatusValue.StatusOK;
        }
    }
}
