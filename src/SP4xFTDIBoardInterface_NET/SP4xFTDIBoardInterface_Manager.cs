/*
 * Wraps a native board-interface library that is loaded at run time. The constructor loads the
 * library when no handle is held, resolves each export by name and turns the addresses into typed
 * delegates; the public methods then call those delegates. The library handle, the export
 * addresses and a user count are static and shared by all instances. Each instance keeps its own
 * delegates and a flag saying whether it added itself to the count, and the finalizer frees the
 * library when that count returns to zero. ExecuteMulI2CCommands flattens command objects into the
 * parallel arrays the native call takes and then copies the results back into the same objects.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SP4xFTDIBoardInterface_NET
{
    public class SP4xFTDIBoardInterface_Manager
    {
        /// DLL API reference and management...
        static IntPtr hBoardDll = IntPtr.Zero;
        /// <summary>
        /// Counts the live instances that found the library loaded; the library is freed only when
        /// this count falls back to zero.
        /// </summary>
        static int BoardDllUsers = 0;
        /// <summary>
        /// True only for an instance that incremented BoardDllUsers, so an instance whose load
        /// failed never decrements the count.
        /// </summary>
        bool HoldsBoardDll = false;

        /// <summary>
        /// These addresses are shared by all instances and are rewritten from the same handle by
        /// each successful constructor.
        /// </summary>
        static IntPtr pFT_Interface_GetNumConnectedTargetBoards = IntPtr.Zero;
        static IntPtr pFT_Interface_GetSerialOfTargetboard = IntPtr.Zero;
        static IntPtr pFT_Interface_GetSNs = IntPtr.Zero;
        static IntPtr pFT_Interface_ConnectToTargetboard = IntPtr.Zero;
        static IntPtr pFT_Interface_DisconnectFromTargetboard = IntPtr.Zero;
        static IntPtr pFT_SP40Board_ResetSequence = IntPtr.Zero;
        static IntPtr pFT_SP40Board_SetPinMode = IntPtr.Zero;
        static IntPtr pFT_SP40Board_ExecuteMulI2CCommands = IntPtr.Zero;


        /// <summary>
        /// These delegates belong to the instance and stay null if the library could not be loaded.
        /// A wrapper call then throws NullReferenceException, except
        /// Interface_DisconnectFromTargetboard, which returns early or catches.
        /// </summary>
        tFT_Interface_GetNumConnectedTargetBoards DLL_Interface_GetNumConnectedTargetBoards;
        tFT_Interface_GetSerialOfTargetboard DLL_Interface_GetSerialOfTargetboard;
        tFT_Interface_GetSNs DLL_Interface_GetSNs;
        tFT_Interface_ConnectToTargetboard DLL_Interface_ConnectToTargetboard;
        tFT_Interface_DisconnectFromTargetboard DLL_Interface_DisconnectFromTargetboard;
        tFT_SP40Board_ResetSequence DLL_SP40Board_ResetSequence;
        tFT_SP40Board_SetPinMode DLL_SP40Board_SetPinMode;
        tFT_SP40Board_ExecuteMulI2CCommands DLL_SP40Board_ExecuteMulI2CCommands;


#pragma warning disable IDE1006 // Naming Styles -> Deliberate disable since marshalling cant recognize constant/readonly
        /// Windows API
        [DllImport("kernel32.dll")]
        static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);


        [DllImport("kernel32.dll")]
        static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Every delegate declares the cdecl convention, so the marshaller calls each export with
        /// the caller cleaning up the arguments; this must agree with how the library exports its
        /// functions.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate FT_STATUS tFT_Interface_ConnectToTargetboard(StringBuilder TargetBuffer, UInt32 BaudRate, Boolean DriveLineOnlyActiveLow);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate FT_STATUS tFT_Interface_DisconnectFromTargetboard();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt32 tFT_Interface_GetNumConnectedTargetBoards();

        /// <summary>
        /// NumberConnectedBoards is passed by reference and is filled in by the native call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate FT_STATUS tFT_Interface_GetSNs(byte[] TargetBuffer, UInt32 BufferLen, ref UInt16 NumberConnectedBoards);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate FT_STATUS tFT_Interface_GetSerialOfTargetboard(UInt32 BoardIndex, StringBuilder TargetBuffer, UInt32 BufferLen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate FT_STATUS tFT_SP40Board_ExecuteMulI2CCommands(UInt32 CommandsLen, byte[] SlaveAdresses, byte[] TxBufferComplete, UInt32[] TxBufferBytesPerCommand, byte[] RxBufferComplete, UInt32[] RxBufferBytesPerCommand, UInt32[] DelayTransmitToReceiveUs, UInt32[] DelayAfterCommandUs, Boolean[] GenerateCRCForTransmitBytes, Boolean[] CheckCRCOfReceiveBytes, UInt32[] CommandsStatus);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate FT_STATUS tFT_SP40Board_ResetSequence(SP40_TargetMode TargetSP40Mode, UInt32 ResetDelay_ms, UInt32 BootDelay_ms);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate FT_STATUS tFT_SP40Board_SetPinMode(SP40Board_TargetPinMode TargetPinMode);

#pragma warning restore IDE1006 // Naming Styles -> Deliberate disable since marshalling cant recognize constant/readonly

        /// Constructor
        /// Connects API to DLL...
        public SP4xFTDIBoardInterface_Manager()
        {
            // Loads only when no handle is held, so later instances reuse the handle loaded by the
            // first.
            if (hBoardDll.Equals(IntPtr.Zero))
            {
                hBoardDll = LoadLibrary("FTDIBoardInterface.dll");
            }
            // A failed LoadLibrary returns zero, and the instance then holds nothing and its
            // delegates stay null.
            if (!hBoardDll.Equals(IntPtr.Zero))
            {
                // The count is raised before the exports are resolved, so the finalizer still
                // balances this increment if a later line throws.
                Interlocked.Increment(ref BoardDllUsers);
                HoldsBoardDll = true;
                pFT_Interface_GetNumConnectedTargetBoards = GetProcAddress(hBoardDll, "Interface_GetNumConnectedTargetBoards");
                pFT_Interface_GetSerialOfTargetboard = GetProcAddress(hBoardDll, "Interface_GetSerialOfTargetboard");
                pFT_Interface_GetSNs = GetProcAddress(hBoardDll, "Interface_GetSNs");
                pFT_Interface_ConnectToTargetboard = GetProcAddress(hBoardDll, "Interface_ConnectToTargetboard");
                pFT_Interface_DisconnectFromTargetboard = GetProcAddress(hBoardDll, "Interface_DisconnectFromTargetboard");
                pFT_SP40Board_ResetSequence = GetProcAddress(hBoardDll, "SP40Board_ResetSequence");
                pFT_SP40Board_SetPinMode = GetProcAddress(hBoardDll, "SP40Board_SetPinMode");
                pFT_SP40Board_ExecuteMulI2CCommands = GetProcAddress(hBoardDll, "SP40Board_ExecuteMulI2CCommands");

                // GetDelegateForFunctionPointer throws ArgumentNullException for a zero address,
                // so an export missing from the library makes the constructor throw here.
                DLL_Interface_GetNumConnectedTargetBoards = (tFT_Interface_GetNumConnectedTargetBoards)Marshal.GetDelegateForFunctionPointer(pFT_Interface_GetNumConnectedTargetBoards, typeof(tFT_Interface_GetNumConnectedTargetBoards));
                DLL_Interface_GetSerialOfTargetboard = (tFT_Interface_GetSerialOfTargetboard)Marshal.GetDelegateForFunctionPointer(pFT_Interface_GetSerialOfTargetboard, typeof(tFT_Interface_GetSerialOfTargetboard));
                DLL_Interface_GetSNs = (tFT_Interface_GetSNs)Marshal.GetDelegateForFunctionPointer(pFT_Interface_GetSNs, typeof(tFT_Interface_GetSNs));
                DLL_Interface_ConnectToTargetboard = (tFT_Interface_ConnectToTargetboard)Marshal.GetDelegateForFunctionPointer(pFT_Interface_ConnectToTargetboard, typeof(tFT_Interface_ConnectToTargetboard));
                DLL_Interface_DisconnectFromTargetboard = (tFT_Interface_DisconnectFromTargetboard)Marshal.GetDelegateForFunctionPointer(pFT_Interface_DisconnectFromTargetboard, typeof(tFT_Interface_DisconnectFromTargetboard));
                DLL_SP40Board_ResetSequence = (tFT_SP40Board_ResetSequence)Marshal.GetDelegateForFunctionPointer(pFT_SP40Board_ResetSequence, typeof(tFT_SP40Board_ResetSequence));
                DLL_SP40Board_SetPinMode = (tFT_SP40Board_SetPinMode)Marshal.GetDelegateForFunctionPointer(pFT_SP40Board_SetPinMode, typeof(tFT_SP40Board_SetPinMode));
                DLL_SP40Board_ExecuteMulI2CCommands = (tFT_SP40Board_ExecuteMulI2CCommands)Marshal.GetDelegateForFunctionPointer(pFT_SP40Board_ExecuteMulI2CCommands, typeof(tFT_SP40Board_ExecuteMulI2CCommands));
            }

        }


        /// Destructor
        /// Disconnects App from DLL...
        ~SP4xFTDIBoardInterface_Manager()
        {
            // The handle is shared, so the library is freed only when the last instance that
            // holds it is finalized.
            if (HoldsBoardDll && Interlocked.Decrement(ref BoardDllUsers) == 0)
            {
                FreeLibrary(hBoardDll);

                // Clearing the handle lets a later constructor load the library again. It also
                // makes Interface_DisconnectFromTargetboard return FT_OK without calling into the
                // library.
                hBoardDll = IntPtr.Zero;
            }
        }


        public UInt32 Interface_GetNumConnectedTargetBoards()
        {
            return DLL_Interface_GetNumConnectedTargetBoards();
        }



        public FT_STATUS Interface_GetSerialOfTargetboard(UInt32 BoardIndex, ref string SerialString)
        {
            // Fifteen NUL characters give a Length of 15, and that is passed as the buffer length
            // the native side may fill.
            StringBuilder sB = new StringBuilder(new string('\0', 15));

            FT_STATUS status = DLL_Interface_GetSerialOfTargetboard(BoardIndex, sB, (UInt32)sB.Length);

            // SerialString is replaced only on FT_OK; on any other status the caller's string is
            // left as it was.
            if (status == FT_STATUS.FT_OK)
            {
                SerialString = sB.ToString();
            }
            return status;
        }



        public FT_STATUS Interface_GetSNs(ref string[] SNsTargetBuffer, ref UInt16 NumBoardsFound)
        {
            // Sixteen bytes are reserved per array slot, so an array of 4 gives a 64-byte buffer.
            // The caller sizes the array to the most boards it expects, and an empty array passes
            // a zero-length buffer.
            UInt32 NumChars = (UInt32)SNsTargetBuffer.Length*16;

            // A byte buffer, as a StringBuilder would end at the NUL after the first serial.
            byte[] Buffer = new byte[NumChars];

            FT_STATUS status = DLL_Interface_GetSNs(Buffer, NumChars, ref NumBoardsFound);

            // On failure the caller's array is returned untouched.
            if (status != FT_STATUS.FT_OK)
            {
                return status;
            }

            // NumBoardsFound is set by the driver. If it exceeds the array length, this loop
            // throws IndexOutOfRangeException. Each serial fills its 16-character slot up to a NUL.
            for (int SNsindex = 0; SNsindex < (int)NumBoardsFound; SNsindex++)
            {
                // Slot i starts at byte i*16, so board 2 reads bytes 32 to 47. Entries past
                // NumBoardsFound keep whatever the caller put there.
                SNsTargetBuffer[SNsindex] = Encoding.ASCII.GetString(Buffer, SNsindex * 16, 16).Split('\0')[0];
            }

            return FT_STATUS.FT_OK;
        }



        public FT_STATUS Interface_ConnectToTargetboard(string TargetBoardSN, UInt32 BaudRate, Boolean DriveLineOnlyActiveLow)
        {
            // The serial is wrapped in a StringBuilder, which the marshaller passes to the native
            // side as a character buffer.
            StringBuilder sB = new StringBuilder(TargetBoardSN);
            return DLL_Interface_ConnectToTargetboard(sB, BaudRate, DriveLineOnlyActiveLow);
        }



        public FT_STATUS Interface_DisconnectFromTargetboard()
        {
            // With no library loaded there is nothing to disconnect, so this reports FT_OK.
            if (hBoardDll == IntPtr.Zero)
            {
                return FT_STATUS.FT_OK;
            }
            else
            {
                try
                {
                    return DLL_Interface_DisconnectFromTargetboard();
                }
                catch
                {
                    // Any exception from the native call is swallowed and reported as FT_OK, so
                    // callers cannot tell a failed disconnect from a successful one.
                    return FT_STATUS.FT_OK;
                }
            }
        }



        /// <summary>
        /// The defaults of 1 and 11 are passed unchanged to the native reset call.
        /// </summary>
        public FT_STATUS SP40Board_ResetSequence(SP40_TargetMode TargetSP40Mode, UInt32 ResetDelay_ms = 1, UInt32 BootDelay_ms = 11)
        {
            return DLL_SP40Board_ResetSequence(TargetSP40Mode, ResetDelay_ms, BootDelay_ms);
        }



        public FT_STATUS SP40Board_SetPinMode(SP40Board_TargetPinMode TargetPinMode)
        {
            return DLL_SP40Board_SetPinMode(TargetPinMode);
        }

        /// <summary>
        /// Command i's transmit bytes start at the sum of the earlier commands' BytesToTransmit in
        /// one flat buffer, and its receive bytes are laid out the same way in another. The
        /// per-command lengths let the native side split them. For example, transmit counts 2 and 3
        /// give a 5-byte buffer with command 1 at offsets 2 to 4. Receive counts 4 and 0 give a
        /// 4-byte buffer that is read back entirely into command 0. An empty array makes a native
        /// call with count 0.
        /// </summary>
        public FT_STATUS SP40Board_ExecuteMulI2CCommands(SP4xI2CCommand[] CommandsToExecute)
        {
            FT_STATUS MulI2C_FunctionStatus = FT_STATUS.FT_OK;

            /// For all bytes to transmit/receive and CRC checking overall
            /// Calculate input variables
            /// 
            byte[] SA_ = new byte[CommandsToExecute.Length];

            UInt32[] Tx_buff_Onecommand = new UInt32[CommandsToExecute.Length];    /// Virtually '1-dimensional' only...
            UInt32[] Rx_buff_Onecommand = new UInt32[CommandsToExecute.Length];

            UInt32[] DelayTx2Rx_us = new UInt32[CommandsToExecute.Length];
            UInt32[] DelayPostCommand_us = new UInt32[CommandsToExecute.Length];

            bool[] TxCRC_Enable = new Boolean[CommandsToExecute.Length];
            bool[] RxCRC_Check = new Boolean[CommandsToExecute.Length];

            UInt32[] CommandsStatus_dll = new UInt32[CommandsToExecute.Length];

            ///
            /// Sum of commands bytes to determine buffer lengths
            /// Fill input variables for lengths of byte under stack
            /// 
            UInt32 Tx_buff_Allcommands_Byte_tot = 0;
            UInt32 Rx_buff_Allcommands_Byte_tot = 0;

            /// Initialize CommandsStatus to '0'
            /// 
            for (UInt32 SP4x_cIdx = 0; SP4x_cIdx < CommandsToExecute.LongLength; SP4x_cIdx++)
            {
                SA_[SP4x_cIdx] = CommandsToExecute[SP4x_cIdx].SlaveAdress;

                Tx_buff_Allcommands_Byte_tot += CommandsToExecute[SP4x_cIdx].BytesToTransmit;

                Tx_buff_Onecommand[SP4x_cIdx] = CommandsToExecute[SP4x_cIdx].BytesToTransmit;

                Rx_buff_Allcommands_Byte_tot += CommandsToExecute[SP4x_cIdx].BytesToReceive;

                Rx_buff_Onecommand[SP4x_cIdx] = CommandsToExecute[SP4x_cIdx].BytesToReceive;

                DelayTx2Rx_us[SP4x_cIdx] = CommandsToExecute[SP4x_cIdx].DelayTransmitToReceiveUs;
                DelayPostCommand_us[SP4x_cIdx] = CommandsToExecute[SP4x_cIdx].DelayAfterCommandUs;

                TxCRC_Enable[SP4x_cIdx] = CommandsToExecute[SP4x_cIdx].GenerateCRCForTransmitBytes;

                RxCRC_Check[SP4x_cIdx] = CommandsToExecute[SP4x_cIdx].CheckCRCOfReceiveBytes;

                CommandsStatus_dll[SP4x_cIdx] = 0;
            }

            ///
            /// Allocate buffers for input/output bytes of all commands
            byte[] Tx_bufferComplete = new byte[Tx_buff_Allcommands_Byte_tot];
            byte[] Rx_bufferComplete = new byte[Rx_buff_Allcommands_Byte_tot];
            ///
            UInt32 Tx_buff_cIdx = 0;
            UInt32 Rx_buff_cIdx = 0;
            for (UInt32 SP4x_cIdx = 0; SP4x_cIdx < CommandsToExecute.LongLength; SP4x_cIdx++)
            {
                /// Copy command buffers to complete buffers
                /// 
                for (UInt32 SP4x_b8Idx = 0; SP4x_b8Idx < CommandsToExecute[SP4x_cIdx].BytesToTransmit; SP4x_b8Idx++)
                {
                    // Each TransmitBuffer must hold at least BytesToTransmit bytes, or this throws
                    // IndexOutOfRangeException before any native call.
                    Tx_bufferComplete[Tx_buff_cIdx + SP4x_b8Idx] = CommandsToExecute[SP4x_cIdx].TransmitBuffer[SP4x_b8Idx];
                }
                Tx_buff_cIdx += CommandsToExecute[SP4x_cIdx].BytesToTransmit;
                ///
                for (UInt32 SP4x_b8Idx = 0; SP4x_b8Idx < CommandsToExecute[SP4x_cIdx].BytesToReceive; SP4x_b8Idx++)
                {
                    // The receive area is all zeros going in, so any byte the native side leaves
                    // unwritten reads back as 0.
                    Rx_bufferComplete[Rx_buff_cIdx + SP4x_b8Idx] = 0x00;
                }
                Rx_buff_cIdx += CommandsToExecute[SP4x_cIdx].BytesToReceive;
            }

            ///
            /// Call DLL-function...
            /// 
            MulI2C_FunctionStatus = DLL_SP40Board_ExecuteMulI2CCommands((UInt32)CommandsToExecute.Length, SA_, Tx_bufferComplete, Tx_buff_Onecommand, Rx_bufferComplete, Rx_buff_Onecommand, DelayTx2Rx_us, DelayPostCommand_us, TxCRC_Enable, RxCRC_Check, CommandsStatus_dll);

            // Receive offsets restart at zero and advance in the same order as the packing pass,
            // so each command gets back exactly its own slice.
            Rx_buff_cIdx = 0;
            for (UInt32 SP4x_cIdx = 0; SP4x_cIdx < CommandsToExecute.LongLength; SP4x_cIdx++)
            {
                /// Copy complete receive buffer to command buffers
                /// 
                for (UInt32 SP4x_b8Idx = 0; SP4x_b8Idx < CommandsToExecute[SP4x_cIdx].BytesToReceive; SP4x_b8Idx++)
                {
                    // Each ReceiveBuffer must hold at least BytesToReceive bytes. Data is copied
                    // back whatever the overall status was.
                    CommandsToExecute[SP4x_cIdx].ReceiveBuffer[SP4x_b8Idx] = Rx_bufferComplete[Rx_buff_cIdx + SP4x_b8Idx];
                }
                // Each command's own status is stored on its object, while the method returns only
                // the overall status of the native call.
                CommandsToExecute[SP4x_cIdx].CommandStatus = (FT_STATUS)CommandsStatus_dll[SP4x_cIdx];

                Rx_buff_cIdx += CommandsToExecute[SP4x_cIdx].BytesToReceive;
            }

            return MulI2C_FunctionStatus;
        }
    }
}
