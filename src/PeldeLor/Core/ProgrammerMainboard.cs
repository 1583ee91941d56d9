/*
 * Wraps one selected programmer mainboard and hides which of four kinds it is: an FPGA-based
 * UWLink device driven through a MasterBoard, any other UWLink device spoken to with numbered SIB
 * messages over the serial link this class inherits, an SP49 interface board driven with raw I2C
 * frames, or an SP4x prog board driven through a shared FTDI board manager. FindDevices lists
 * candidates of all kinds, a ConnectToMainBoard overload stores the chosen one in
 * _SelectedMainBoard and opens it, and every read method then branches on that field's runtime
 * type. On the SIB message path, OnDataReceived and SendMessageWaitForReply share MessageFifo
 * under a lock. Incoming frames are queued there, and a sender polls the queue until a reply
 * carries its frame ID. Most read methods return "n.a." or an empty array when a board kind has no
 * such data or a step fails, while the SIB message path throws instead.
 */
using PeldeLor;
using PeldeLor.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IxviTec.Server;
using IxviTec.Server.Commands;
using IxviTec.Server.Communication;
using SP4xFTDIBoardInterface_NET;
using SP49_InterfaceBoard_Library;
using SP49_InterfaceBoard_Descriptor = SP49_InterfaceBoard_Library.SP49_InterfaceBoard_Descriptor;
using SP49_InterfaceBoard_I2CFrame = SP49_InterfaceBoard_Library.SP49_InterfaceBoard_I2CFrame;

namespace PeldeLor.Core
{
    public class ProgrammerMainboard : CUWLink
    {
        /// <summary>
        /// Default baudrate for communication with programmer board
        /// </summary>
        public const uint DefaultSIBBaudrate = 19200;

        /// <summary>
        /// Eight times DefaultSIBBaudrate (19200 × 8 = 153600).
        /// </summary>
        public const uint FastSIBBaudrate = 153600;

        /// <summary>
        /// The frame terminator bytes: 0x55, DLE, EOT.
        /// </summary>
        public byte[] SIBEOM = new byte[] { 0x55, 0x10, 0x04 };

        /// <summary>
        /// List of silicon versions that should be programmable
        /// </summary>
        public string[] SiliconVersions;
        /// <summary>
        /// List of possible programming start adresses
        /// </summary>
        public uint[] Startadresses;
        /// <summary>
        /// Currently selected silicon version
        /// </summary>
        public string _SelectedSiliconVersion;
        /// <summary>
        /// Currently selected startadress
        /// </summary>
        public uint _SelectedStartadresses;

        /// <summary>
        /// Internal Instance used to encapsualte FTDI-Low-level functionality.
        /// </summary>
        public MasterBoard SIBBoardInstance;

        /// <summary>
        /// One interface object per instance, built in the constructor. Close,
        /// DisconnectFromSIBBoard and the finalizer disconnect it, and ConnectToSP49Board and
        /// ReadSubboardID reconnect it.
        /// </summary>
        public SP49_InterfaceBoard SP49IFBoard;
        /// <summary>
        /// Static, so every ProgrammerMainboard shares one manager. A Close or disconnect on any
        /// instance therefore disconnects the target board for all of them.
        /// </summary>
        public static SP4xFTDIBoardInterface_Manager BoardInterface;
        /// <summary>
        /// Set to 200000 in the constructor and passed on each connect to an SP4x prog board.
        /// </summary>
        private UInt32 SP4xProgBoardI2CBaudrate;

        /// <summary>
        /// Decides which branch every connect, disconnect and read method takes. In this class it
        /// is set only by the ConnectToMainBoard overloads, and while it is null most methods fall
        /// to their final else branch.
        /// </summary>
        protected Mainboard _SelectedMainBoard;

        /// <summary>
        /// Internal Fifo for received Messages from SIB
        /// </summary>
        private List<SIBMessage> MessageFifo;

        /// <summary>
        /// This ID is sent to SIB within a Message, the response will be attached to the same ID
        /// </summary>
        protected UInt16 LastSentMessageID;

        /// <summary>
        /// Starts empty in the constructor.
        /// </summary>
        public List<AdvancedFeature> SupportedAdvancedFeatures;

        /// <summary>
        /// Connects to the selected SIB board, either FPGA based or via UWLink.
        /// </summary>
        /// <param name="DoDevicereset"></param>
        public void ConnectToSIBBoard(bool DoDevicereset = true)
        {
            // if a SIB-Board is connected
            if (_SelectedMainBoard is UWLinkDevice && ((UWLinkDevice)_SelectedMainBoard).IsFpgaBased)
            {
                // An already open instance is closed first so that Open below can start a fresh
                // session, even when the same instance is reused.
                if (SIBBoardInstance != null && SIBBoardInstance.IsOpen)
                {
                    SIBBoardInstance.Close();
                }

                // Configuration is reloaded from the application config on every connect, before
                // the device object is built.
                SibConfiguration.ConfigureFromAppConfig();
                var device = new Ft2232Device();
                device.Set_SerialNumber(((UWLinkDevice)_SelectedMainBoard).SerialNumberMain);
                device.Set_Description(((UWLinkDevice)_SelectedMainBoard).Description);

                // The existing MasterBoard is kept when its serial number matches the selected
                // board. Only a new board or the first connect creates a new instance, and in the
                // reuse case the device object built above is not used.
                if (SIBBoardInstance == null || SIBBoardInstance.SerialNumber != ((UWLinkDevice)_SelectedMainBoard).SerialNumberMain)
                {
                    SIBBoardInstance = new MasterBoard(device);
                }

                SIBBoardInstance.Open();
                if (DoDevicereset)
                {
                    // The reset comes after Open, so it goes to the freshly opened board.
                    SIBBoardInstance.Reset();
                }
            }
            else if (_SelectedMainBoard is UWLinkDevice)
            {
                // This calls the Close override below with its default argument. That also
                // disconnects the SP49 and SP4x interfaces and closes the base link, but it leaves
                // SIBBoardInstance open.
                Close();

                if (DoDevicereset)
                {
                    ResetDevice((UWLinkDevice)_SelectedMainBoard);
                }

                // The non-FPGA link always opens at the 19200 default rate with SIBEOM as the
                // frame terminator. Incoming frames then arrive through OnDataReceived.
                Open((UWLinkDevice)_SelectedMainBoard, DefaultSIBBaudrate, SIBEOM);
            }
        }

        public void ConnectToSP49Board(bool DoDevicereset = true)
        {
            if (_SelectedMainBoard is SP49BoardDevice)
            {
                // Existing links are closed before the SP49 board is connected through its
                // descriptor.
                Close();

                // Any status other than OK becomes an exception, so callers must catch it rather
                // than check a return value.
                if (SP49IFBoard.Board_ConnectToBoard(((SP49BoardDevice)_SelectedMainBoard).Descriptor) != SP49_InterfaceBoard_StatusValue.SP49_IBManager_OK)
                {
                    throw new Exception("Connect to SP49 board failed");
                }
            }
        }

        public void ConnectToSP4xProgBoard(bool DoDevicereset = true)
        {
            if (_SelectedMainBoard is SP4xProgBoardDevice)
            {
                // The board is identified here by the selected device's ToString() and opened at
                // the I2C rate set in the constructor. A non-OK FTDI status throws.
                if (BoardInterface.Interface_ConnectToTargetboard(_SelectedMainBoard.ToString(), SP4xProgBoardI2CBaudrate, true) != FT_STATUS.FT_OK)
                {
                    throw new Exception("Connect to SP4x-Prog-board failed");
                }
            }
        }

        public ProgrammerMainboard()
            :base()
        {
            // The queue must exist before any data arrives, because OnDataReceived locks on it.
            MessageFifo = new List<SIBMessage>();
            // The first message sent gets ID 1, because SendMessageWaitForReply increments before
            // it sends.
            LastSentMessageID = 0;

            SupportedAdvancedFeatures = new List<AdvancedFeature>();

            SP49IFBoard = new SP49_InterfaceBoard();
            // Only the first instance creates the static manager, and later instances reuse it.
            if (BoardInterface == null)
            {
                BoardInterface = new SP4xFTDIBoardInterface_Manager();
            }

            SP4xProgBoardI2CBaudrate = 200000;
        }

        ~ProgrammerMainboard()
        {
            // Disconnects the SP49 board when the object is finalized, even if Close was never
            // called.
            if (SP49IFBoard != null)
            {
                SP49IFBoard.Board_Disconnect();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="CloseSIBBoardInstanceAlso"></param>
        public override void Close(bool CloseSIBBoardInstanceAlso = false)
        {
            // Both board interfaces are disconnected regardless of which board is selected. The
            // SP49 call acts on this instance, while the SP4x call acts on the shared static
            // manager.
            if (SP49IFBoard != null)
            {
                SP49IFBoard.Board_Disconnect();
            }
            if (BoardInterface != null)
            {
                BoardInterface.Interface_DisconnectFromTargetboard();
            }
            // The MasterBoard is closed only on request, so a plain Close leaves an FPGA-based
            // session open.
            if (CloseSIBBoardInstanceAlso)
            {
                if (SIBBoardInstance != null && SIBBoardInstance.IsOpen)
                {
                    SIBBoardInstance.Close();
                }
            }
            // The base link is always closed with false, whatever value this override received.
            base.Close(false);
        }

        /// <summary>
        /// Connects to a UWLink based Mainboard.
        /// </summary>
        /// <param name="UWLinkForSIBBoard"></param>
        public void ConnectToMainBoard(UWLinkDevice UWLinkForSIBBoard, bool DoDevicereset = true)
        {
            // The null check runs before the field is assigned, so a null argument leaves the
            // previous selection in place.
            if (UWLinkForSIBBoard == null) throw new Exception("Invalid device to connect to!");

            // The selection is stored before connecting. If the connect step throws, the new board
            // stays selected anyway.
            _SelectedMainBoard = UWLinkForSIBBoard;

            ConnectToSIBBoard(DoDevicereset);
        }

        /// <summary>
        /// Connects to an SP49 board.
        /// </summary>
        /// <param name="SP49BoardForMainboard"></param>
        public void ConnectToMainBoard(SP49BoardDevice SP49BoardForMainboard, bool DoDevicereset = true)
        {
            if (SP49BoardForMainboard == null) throw new Exception("Invalid device to connect to!");

            // The field is stored before connecting, as in the UWLink overload, so a failed
            // connect still leaves this board selected.
            _SelectedMainBoard = SP49BoardForMainboard;

            ConnectToSP49Board(DoDevicereset);
        }

        public void ConnectToMainBoard(SP4xProgBoardDevice SP49BoardForMainboard, bool DoDevicereset = true)
        {
            if (SP49BoardForMainboard == null) throw new Exception("Invalid device to connect to!");

            // Stored before connecting. ConnectToSP4xProgBoard throws on a failed connect, and the
            // selection is kept.
            _SelectedMainBoard = SP49BoardForMainboard;

            ConnectToSP4xProgBoard(DoDevicereset);
        }

        public void DisconnectFromSIBBoard()
        {
            // Each branch closes only the link that belongs to the selected board kind, unlike
            // Close, which disconnects all of them.
            if (_SelectedMainBoard is UWLinkDevice && ((UWLinkDevice)_SelectedMainBoard).IsFpgaBased)
            {
                if (SIBBoardInstance != null && SIBBoardInstance.IsOpen)
                {
                    SIBBoardInstance.Close();
                }
            }
            else if (_SelectedMainBoard is SP49BoardDevice)
            {
                if (SP49IFBoard != null)
                {
                    SP49IFBoard.Board_Disconnect();
                }
            }
            else if (_SelectedMainBoard is SP4xProgBoardDevice)
            {
                if (BoardInterface != null)
                {
                    BoardInterface.Interface_DisconnectFromTargetboard();
                }
            }
            else
            {
                // This branch covers non-FPGA UWLink devices and also the case where nothing is
                // selected. It returns quietly when the inherited port B handle is missing or
                // already closed.
                if (UwlinkPortBHandle == null || !UwlinkPortBHandle.IsOpen)
                {
                    return;
                }

                // Calls the Close override, which also disconnects the SP49 and SP4x interfaces.
                Close();
            }
        }

        public SIBMessage SendMessageWaitForReply(SIBMessage.CMDTypes CMDType, byte[] Data, int TimeoutMS = 2000)
        {
            // The ID wraps as a ushort. After 65535 the sum 65536 is cast to 0, so IDs repeat
            // after 65536 messages.
            ushort IDOfSentMessage = (ushort)(LastSentMessageID + 1);
            LastSentMessageID = IDOfSentMessage;
            SIBMessage MessageToSend = new SIBMessage(IDOfSentMessage, CMDType, Data);
            // The message is serialized and sent before polling starts, so a reply can arrive at
            // any point during the loop below.
            Send(MessageToSend.ToRawByteArray());

            int CNTmS = 0;
            SIBMessage RspMessage = null;
            // The loop counts 1 ms sleeps instead of reading the clock. With the default of 2000
            // it polls up to 2000 times and waits at least two seconds.
            while (CNTmS < TimeoutMS && RspMessage == null)
            {
                Thread.Sleep(1);
                CNTmS++;

                // Takes the same lock as OnDataReceived, so the queue cannot change while it is
                // being scanned.
                lock (MessageFifo)
                {
                    for (int i = 0; i < MessageFifo.Count; i++)
                    {
                        // Only the first queued frame with a matching ID is taken and removed.
                        // Frames for other IDs stay until OnDataReceived prunes them after 30
                        // seconds.
                        if (MessageFifo[i].FrameID == MessageToSend.FrameID)
                        {
                            RspMessage = MessageFifo[i];
                            MessageFifo.Remove(RspMessage);
                            break;
                        }
                    }
                }
            }

            if (RspMessage == null)
            {
                // A timeout always throws here. It never returns null, so callers only need to
                // check Acknowledged.
                throw new Exception("No reply from SIB-Board, check firmware and connection!");
            }

            return RspMessage;
        }

        /// <summary>
        /// Returns the ID of the Mainboard wrapped in the eeprom content.
        /// </summary>
        /// <returns></returns>
        public string ReadMainboardID()
        {
            if (_SelectedMainBoard is UWLinkDevice && ((UWLinkDevice)_SelectedMainBoard).IsFpgaBased)
            {
                if (SIBBoardInstance != null)
                {
                    // The FPGA path takes the ID from the EEPROM content held by MasterBoard and
                    // sends no query.
                    return SIBBoardInstance.EepromContent.BoardId;
                }
                else
                {
                    return "n.a."; //no instance => no SIB connected and no ID available
                }
            }
            else if (_SelectedMainBoard is UWLinkDevice)
            {
                // Sends a two-byte zero payload and waits up to 2000 ms. A missing reply throws
                // inside SendMessageWaitForReply.
                SIBMessage RspMessage = this.SendMessageWaitForReply(SIBMessage.CMDTypes.GetMainboardID, new byte[2], 2000);
                if (RspMessage.Acknowledged == false)
                {
                    throw new Exception("Read Mainboard ID command was not acknowledged!");
                }
                else
                {
                    string MB_ID_String = "";
                    // The first content byte is skipped and every later byte is cast to a char.
                    // For example, content {0x00, 'M', 'B'} gives "MB".
                    for (int i = 1; i < RspMessage.Content.Length; i++)
                    {
                        MB_ID_String += (char)RspMessage.Content[i];
                    }
                    return MB_ID_String;
                }
            }
            else if (_SelectedMainBoard is SP49BoardDevice)
            {
                // SP49 boards report the product string from their descriptor, and SP4x boards
                // report their serial number, with no board traffic.
                return ((SP49BoardDevice)_SelectedMainBoard).Descriptor.Product;
            }
            else if (_SelectedMainBoard is SP4xProgBoardDevice)
            {
                return ((SP4xProgBoardDevice)_SelectedMainBoard).BoardSN;
            }
            else
            {
                return "n.a.";
            }
        }

        /// <summary>
        /// Returns the ID of the Subboard wrapped in the eeprom content.
        /// </summary>
        /// <returns>"n.a." if no Subboard is connected</returns>
        public string ReadSubboardID()
        {
            if (_SelectedMainBoard is UWLinkDevice && ((UWLinkDevice)_SelectedMainBoard).IsFpgaBased)
            {
                if (SIBBoardInstance != null)
                {
                    // An ID is returned only when exactly one subboard is reported. Zero subboards
                    // or several give "n.a.".
                    if (SIBBoardInstance.GetConnectedSubboards().Length == 1)
                    {
                        return SIBBoardInstance.GetConnectedSubboards()[0].BoardId;
                    }
                    else
                    {
                        return "n.a.";
                    }
                }
                else
                {
                    return "n.a."; //no instance => no SIB connected and no ID available
                }
            }
            else if (_SelectedMainBoard is UWLinkDevice)
            {
                // Works like the mainboard ID query but uses the subboard command. Content byte 0
                // is dropped in the same way.
                SIBMessage RspMessage = this.SendMessageWaitForReply(SIBMessage.CMDTypes.GetSubboardID, new byte[2], 2000);
                if (RspMessage.Acknowledged == false)
                {
                    throw new Exception("Read Subboard ID command was not acknowledged!");
                }
                else
                {
                    string SB_ID_String = "";
                    for (int i = 1; i < RspMessage.Content.Length; i++)
                    {
                        SB_ID_String += (char)RspMessage.Content[i];
                    }
                    return SB_ID_String;
                }
            }
            else if (_SelectedMainBoard is SP49BoardDevice)
            {
                // Reconnects to the SP49 board on every call, even if it is already connected.
                if (SP49IFBoard.Board_ConnectToBoard(((SP49BoardDevice)_SelectedMainBoard).Descriptor) != SP49_InterfaceBoard_StatusValue.SP49_IBManager_OK)
                {
                    return "n.a.";
                }

                SP49_InterfaceBoard_StatusValue status = 0;
                // The reset pin is set and then cleared, and either failing status ends with
                // "n.a.". After that the I2C bus is enabled, isolation is turned off, and a 20 ms
                // wait follows before any I2C traffic.
                status = SP49IFBoard.IO_ActivateResetPin(true);
                if (status != SP49_InterfaceBoard_StatusValue.SP49_IBManager_OK)
                {
                    return "n.a.";
                }
                status = SP49IFBoard.IO_ActivateResetPin(false);
                if (status != SP49_InterfaceBoard_StatusValue.SP49_IBManager_OK)
                {
                    return "n.a.";
                }
                SP49IFBoard.I2C_SetI2CBusOnOff(true);
                SP49IFBoard.IO_ActivateIsolatePin(false);
                Thread.Sleep(20);

                //put it into programming mode
                SP49_InterfaceBoard_I2CFrame[] frame_ProgMode = new SP49_InterfaceBoard_I2CFrame[1];
                byte[] data_ProgMode = new byte[] { 0x1F, 0x5A };
                frame_ProgMode[0] = new SP49_InterfaceBoard_I2CFrame(false, 0x00, data_ProgMode, 0x0000);
                // All three transfers in this branch pass the same 0x36 and 10000 arguments. Any
                // non-OK status gives "n.a." instead of an exception.
                if (SP49IFBoard.I2C_TransferI2CFrames(ref frame_ProgMode, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SP49_IBManager_OK)
                {
                    return "n.a.";
                }
                //read out the device ID directly
                SP49_InterfaceBoard_I2CFrame[] frame_DevId = new SP49_InterfaceBoard_I2CFrame[2];
                List<byte> i2c1_command = new List<byte>();
                i2c1_command.Clear();
                i2c1_command.Add(0xA2);
                i2c1_command.Add(0xB3);
                i2c1_command.Add(0xE0);
                // A CRC-16/CCITT with start value 0xFFFF is computed over the three command bytes
                // and appended high byte first. A CRC of 0x1234 appends 0x12 and then 0x34.
                ushort u16Crc = SIBMessage.crc16_ccitt(0xFFFF, i2c1_command.ToArray(), i2c1_command.Count);
                i2c1_command.Add((byte)(u16Crc / 256));
                i2c1_command.Add((byte)(u16Crc & 0xFF));
                frame_DevId[0] = new SP49_InterfaceBoard_I2CFrame(false, 0x00, i2c1_command.ToArray(), 10);
                // The second frame is built with true and no buffer. After the transfer its
                // TransmitBuffer is read as the device's reply.
                frame_DevId[1] = new SP49_InterfaceBoard_I2CFrame(true, 0x22, null, 0);
                if (SP49IFBoard.I2C_TransferI2CFrames(ref frame_DevId, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SP49_IBManager_OK)
                {
                    return "n.a.";
                }
                // Each check first requires at least four bytes so that index 3 exists. The reply
                // then has to start with the ASCII text "SP40", "SP41" or "SP47". A reply such as
                // "SP42" falls through to the OTP mask read below.
                if (frame_DevId[1].TransmitBuffer != null && frame_DevId[1].TransmitBuffer.Length > 3 && frame_DevId[1].TransmitBuffer[0] == (byte)'S' && frame_DevId[1].TransmitBuffer[1] == (byte)'P' && frame_DevId[1].TransmitBuffer[2] == (byte)'4' && frame_DevId[1].TransmitBuffer[3] == (byte)'0')
                {
                    return "SP40";
                }
                if (frame_DevId[1].TransmitBuffer != null && frame_DevId[1].TransmitBuffer.Length > 3 && frame_DevId[1].TransmitBuffer[0] == (byte)'S' && frame_DevId[1].TransmitBuffer[1] == (byte)'P' && frame_DevId[1].TransmitBuffer[2] == (byte)'4' && frame_DevId[1].TransmitBuffer[3] == (byte)'1')
                {
                    return "SP41";
                }
                if (frame_DevId[1].TransmitBuffer != null && frame_DevId[1].TransmitBuffer.Length > 3 && frame_DevId[1].TransmitBuffer[0] == (byte)'S' && frame_DevId[1].TransmitBuffer[1] == (byte)'P' && frame_DevId[1].TransmitBuffer[2] == (byte)'4' && frame_DevId[1].TransmitBuffer[3] == (byte)'7')
                {
                    return "SP47";
                }

                //read out the OTP masks directly
                SP49_InterfaceBoard_I2CFrame[] frame_OtpMask = new SP49_InterfaceBoard_I2CFrame[2];
                // The list is cleared and refilled with a second three-byte command. Its CRC is
                // recomputed the same way because the command bytes differ.
                i2c1_command.Clear();
                i2c1_command.Add(0xA2);
                i2c1_command.Add(0x00);//OTP MASK1
                i2c1_command.Add(0x40);
                u16Crc = SIBMessage.crc16_ccitt(0xFFFF, i2c1_command.ToArray(), i2c1_command.Count);
                i2c1_command.Add((byte)(u16Crc / 256));
                i2c1_command.Add((byte)(u16Crc & 0xFF));
                frame_OtpMask[0] = new SP49_InterfaceBoard_I2CFrame(false, 0x00, i2c1_command.ToArray(), 10);
                frame_OtpMask[1] = new SP49_InterfaceBoard_I2CFrame(true, 0x23, null, 0);
                if (SP49IFBoard.I2C_TransferI2CFrames(ref frame_OtpMask, 0x36, 10000) != SP49_InterfaceBoard_StatusValue.SP49_IBManager_OK)
                {
                    return "n.a.";
                }
                // At least three bytes are needed. Byte 1 must be 10 to 15 and byte 2 must be 17
                // to 25. For example, {x, 12, 20} gives "SP49", while {x, 9, 20} or {x, 12, 26}
                // gives "n.a.".
                if (frame_OtpMask[1].TransmitBuffer != null && frame_OtpMask[1].TransmitBuffer.Length > 2 && frame_OtpMask[1].TransmitBuffer[1] >= 10 && frame_OtpMask[1].TransmitBuffer[1] <= 15 && frame_OtpMask[1].TransmitBuffer[2] >= 17 && frame_OtpMask[1].TransmitBuffer[2] <= 25)
                {
                    return "SP49";
                }
                return "n.a.";
            }
            else if (_SelectedMainBoard is SP4xProgBoardDevice)
            {
                // The board is connected by its serial number, not by ToString() as in
                // ConnectToSP4xProgBoard. A failed connect returns "n.a." instead of throwing.
                if (BoardInterface.Interface_ConnectToTargetboard(((SP4xProgBoardDevice)_SelectedMainBoard).BoardSN, SP4xProgBoardI2CBaudrate, true) != FT_STATUS.FT_OK)
                {
                    return "n.a.";
                }

                FT_STATUS status = 0;
                // The target is put into reset and then switched to non-isolated run, with a 20 ms
                // wait after each step, before programming mode is entered.
                status = BoardInterface.SP40Board_SetPinMode(SP4xFTDIBoardInterface_NET.SP40Board_TargetPinMode.ResetDUT);
                if (status != FT_STATUS.FT_OK)
                {
                    return "n.a.";
                }
                Thread.Sleep(20);
                status = BoardInterface.SP40Board_SetPinMode(SP4xFTDIBoardInterface_NET.SP40Board_TargetPinMode.RunDUTNonIsolated);
                if (status != FT_STATUS.FT_OK)
                {
                    return "n.a.";
                }
                Thread.Sleep(20);

                //put it into programming mode
                if (BoardInterface.SP40Board_ExecuteMulI2CCommands(new SP4xFTDIBoardInterface_NET.SP4xI2CCommand[] { new SP4xFTDIBoardInterface_NET.SP4xI2CCommandEnterPM() }) != FT_STATUS.FT_OK)
                {
                    return "n.a.";
                }
                 //read out the device ID directly
                SP4xI2CCommand i2c_ReadDevId = new SP4xI2CCommandPMReadLine(0xB3E0);
                status = BoardInterface.SP40Board_ExecuteMulI2CCommands(new SP4xFTDIBoardInterface_NET.SP4xI2CCommand[] { i2c_ReadDevId });
                if (status != FT_STATUS.FT_OK)
                {
                    return "n.a.";
                }
                // These are the same four-byte ASCII checks as the SP49 branch, but read from
                // ReceiveBuffer. No OTP mask fallback exists here, so an unknown prefix gives
                // "n.a.".
                if (i2c_ReadDevId.ReceiveBuffer != null && i2c_ReadDevId.ReceiveBuffer.Length > 3 && i2c_ReadDevId.ReceiveBuffer[0] == (byte)'S' && i2c_ReadDevId.ReceiveBuffer[1] == (byte)'P' && i2c_ReadDevId.ReceiveBuffer[2] == (byte)'4' && i2c_ReadDevId.ReceiveBuffer[3] == (byte)'0')
                {
                    return "SP40";
                }
                if (i2c_ReadDevId.ReceiveBuffer != null && i2c_ReadDevId.ReceiveBuffer.Length > 3 && i2c_ReadDevId.ReceiveBuffer[0] == (byte)'S' && i2c_ReadDevId.ReceiveBuffer[1] == (byte)'P' && i2c_ReadDevId.ReceiveBuffer[2] == (byte)'4' && i2c_ReadDevId.ReceiveBuffer[3] == (byte)'1')
                {
                    return "SP41";
                }
                if (i2c_ReadDevId.ReceiveBuffer != null && i2c_ReadDevId.ReceiveBuffer.Length > 3 && i2c_ReadDevId.ReceiveBuffer[0] == (byte)'S' && i2c_ReadDevId.ReceiveBuffer[1] == (byte)'P' && i2c_ReadDevId.ReceiveBuffer[2] == (byte)'4' && i2c_ReadDevId.ReceiveBuffer[3] == (byte)'7')
                {
                    return "SP47";
                }
                return "n.a.";
            }
            else
            {
                return "n.a.";
            }
        }

        public byte[] ReadBoardInfo(string BoardID)
        {
            if (_SelectedMainBoard is UWLinkDevice && ((UWLinkDevice)_SelectedMainBoard).IsFpgaBased)
            {
                if (SIBBoardInstance != null)
                {
                    // Read Subboard Board-Info:
                    IList RequestFrames = new GetSubboardInfoCommand(BoardID).GenerateRequestFrames();
                    // The request frames are sent through MasterBoard using that board's own
                    // timeout.
                    IList ResponseFrames = SIBBoardInstance.Query(RequestFrames, SIBBoardInstance.Timeout);
                    // Only a single response frame is accepted. Any other count returns an empty
                    // array.
                    if (ResponseFrames.Count == 1)
                    {
                        // This cast succeeds only if Query returns a ResponseFrame array. Any
                        // other IList type throws InvalidCastException.
                        ResponseFrame ResponseFrame = ((ResponseFrame[])ResponseFrames)[0];
                        return ResponseFrame.GetData();
                    }
                    else
                    {
                        return new byte[0];
                    }
                }
                else
                {
                    return new byte[0]; //no instance => no SIB connected and no board info available
                }
            }
            else if (_SelectedMainBoard is UWLinkDevice)
            {
                // Each char is cast straight to a byte, so a char above 0xFF keeps only its low
                // byte. The ID is sent without a terminator, and its length sets the payload
                // length.
                byte[] BoardID_Array = new byte[BoardID.Length];
                for (int i = 0; i < BoardID_Array.Length; i++)
                {
                    BoardID_Array[i] = (byte)BoardID[i];
                }
                SIBMessage RspMessage = this.SendMessageWaitForReply(SIBMessage.CMDTypes.GetBoardInfo, BoardID_Array, 2000);
                if (RspMessage.Acknowledged == false)
                {
                    // A non-acknowledged reply of exactly two bytes with byte 1 equal to 0x01 gets
                    // its own "ID not found" message. Every other rejection gets the generic
                    // message.
                    if (RspMessage.Content != null && RspMessage.Content.Length == 2 && RspMessage.Content[1] == 0x01)
                    {
                        throw new Exception("Read Board Info failed: ID not found!");
                    }
                    else
                    {
                        throw new Exception("Read Board Info was not acknowledged!");
                    }
                }
                else
                {
                    // The board info is the reply content minus its first byte. A reply of {0x00,
                    // a, b} yields {a, b}.
                    byte[] BOARD_INFO = new byte[RspMessage.Content.Length - 1];
                    for (int i = 0; i < BOARD_INFO.Length; i++)
                    {
                        BOARD_INFO[i] = RspMessage.Content[i + 1];
                    }
                    return BOARD_INFO;
                }
            }
            else if (_SelectedMainBoard is SP49BoardDevice)
            {
                //no board info on SP49 boards => skip
                return new byte[0];
            }
            else if (_SelectedMainBoard is SP4xProgBoardDevice)
            {
                //no board info on SP4xProg boards => skip
                return new byte[0];
            }
            else
            {
                return new byte[0];
            }
        }


        public byte[] ReadFirmwareInfo()
        {
            if (_SelectedMainBoard is UWLinkDevice && ((UWLinkDevice)_SelectedMainBoard).IsFpgaBased)
            {
                if (SIBBoardInstance != null)
                {
                    // Read Firmware-Info:
                    IList RequestFrames = new GetFirmwareInfoCommand().GenerateRequestFrames();
                    // Works like ReadBoardInfo but with a firmware info command, and has the same
                    // single-frame rule and array cast precondition.
                    IList ResponseFrames = SIBBoardInstance.Query(RequestFrames, SIBBoardInstance.Timeout);
                    if (ResponseFrames.Count == 1)
                    {
                        ResponseFrame ResponseFrame = ((ResponseFrame[])ResponseFrames)[0];
                        return ResponseFrame.GetData();
                    }
                    else
                    {
                        return new byte[0];
                    }
                }
                else
                {
                    return new byte[0]; //no instance => no SIB connected and no firmware info available
                }
            }
            else if (_SelectedMainBoard is UWLinkDevice)
            {
                // Sends the same two-byte zero payload as the ID queries. The returned info again
                // drops content byte 0.
                SIBMessage RspMessage = this.SendMessageWaitForReply(SIBMessage.CMDTypes.GetFWInfo, new byte[2], 2000);
                if (RspMessage.Acknowledged == false)
                {
                    throw new Exception("Read FirmwareInfo command was not acknowledged!");
                }
                else
                {
                    byte[] FirmwareInfo = new byte[RspMessage.Content.Length - 1];
                    for (int i = 0; i < FirmwareInfo.Length; i++)
                    {
                        FirmwareInfo[i] = RspMessage.Content[i + 1];
                    }
                    return FirmwareInfo;
                }
            }
            else if (_SelectedMainBoard is SP49BoardDevice)
            {
                // SP49, SP4x and unselected boards have no firmware info here, so they get an
                // empty array.
                return new byte[0];
            }
            else if (_SelectedMainBoard is SP4xProgBoardDevice)
            {
                return new byte[0];
            }
            else
            {
                return new byte[0];
            }
        }

        public virtual byte[] WriteBoardInfo(string BoardID, byte[] BoardInfoData, BoardInfo Info = null)
        {
            //Create byte array for this command
            byte[] BoardInfoBlob = new byte[8 + BoardInfoData.Length + 2];//ID, offset and data
            for (int i = 0; i < BoardID.Length; i++)//ID
            {
                BoardInfoBlob[i] = (byte)BoardID[i];
            }
            // Both offset bytes are written after the ID loop, so they hold zero in the blob that
            // is sent.
            BoardInfoBlob[8] = 0;//data at offset 0
            BoardInfoBlob[9] = 0;//data at offset 0
            for (int i = 0; i < BoardInfoData.Length; i++)//data
            {
                BoardInfoBlob[8 + i + 2] = BoardInfoData[i];
            }

            // This method always uses the SIB message path and does not branch on the selected
            // board kind. Without a UWLink link open, no reply arrives and the wait throws.
            SIBMessage RspMessage = this.SendMessageWaitForReply(SIBMessage.CMDTypes.WriteEeprom, BoardInfoBlob, 2000);
            if (RspMessage.Acknowledged == false)
            {
                if (RspMessage.Content != null && RspMessage.Content.Length == 2 && RspMessage.Content[1] == 0x01)
                {
                    // The rejection check is the same as in ReadBoardInfo: a two-byte reply with
                    // byte 1 equal to 0x01 selects this message.
                    throw new Exception("Read Board Info failed: ID not found!");
                }
                else
                {
                    throw new Exception("Read Board Info was not acknowledged!");
                }
            }
            else
            {
                // Returns the reply content without its first byte, as the read methods do.
                byte[] BOARD_INFO = new byte[RspMessage.Content.Length - 1];
                for (int i = 0; i < BOARD_INFO.Length; i++)
                {
                    BOARD_INFO[i] = RspMessage.Content[i + 1];
                }
                return BOARD_INFO;
            }
        }

        public virtual void ProgramHexFile(String FilePath, TreeNode[] Options, BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual string GetDeviceName()
        {
            throw new Exception("Not implemented!");
        }

        public virtual byte[] ReadSensorID(TreeNode[] options)
        {
            throw new Exception("Not implemented!");
        }

        public virtual TreeNode[] GetOptionsTree()
        {
            throw new Exception("Not implemented!");
        }

        public virtual string[] GetOptionsRules()
        {
            throw new Exception("Not implemented!");
        }

        public virtual HexFileInterpreter ReadoutCustomerCodeFlash(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual HexFileInterpreter ReadoutUserConfigSectorFlash(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual HexFileInterpreter ReadoutBRIRARAConfigFlash(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual HexFileInterpreter ReadoutBootFlash(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual void SetNormalMode()
        {
            throw new Exception("Not implemented!");
        }

        public virtual void SetShippingState(TreeNode[] options)
        {
            throw new Exception("Not implemented!");
        }

        public virtual Byte[] ReadFlashData(int adress, int count)
        {
            throw new Exception("Not implemented!");
        }

        public virtual int[] ReadA(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual int[] ReadP(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual int[] ReadT(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual int[] ReadV(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual int[] ReadT_TM(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual int[] ReadV_TM(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual int[] DiagRCOsc(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        public virtual int[] CheckExtCaps(BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        /// <summary>
        /// This function will program the currently connected device for use with client tools.
        /// </summary>
        /// <param name="FilePath"></param>
        public virtual void ProgramHexFile_BRIRARAConfig(string FilePath, TreeNode[] options, BackgroundWorker worker)
        {
            throw new Exception("Not implemented!");
        }

        /// <summary>
        /// Runs whenever the inherited link delivers a frame. It is the only producer for the queue
        /// that SendMessageWaitForReply consumes.
        /// </summary>
        protected override void OnDataReceived(UWLinkRxEventArgs e)
        {
            lock (MessageFifo)
            {
                // The raw data is parsed into a SIBMessage, which provides the FrameID and
                // ReceptionTimeStamp used in matching and pruning.
                MessageFifo.Add(new SIBMessage(e.Data));//put new frame into fifo
                for (int i = 0; i < MessageFifo.Count; i++)//iterate trough fifo and throw out old frames
                {
                    // Frames received more than 30 seconds ago are dropped. Pruning runs only when
                    // a new frame arrives, so stale frames can stay queued while the link is
                    // quiet.
                    if(DateTime.Now - MessageFifo[i].ReceptionTimeStamp > new TimeSpan(0,0,30))//erase frames older than 30sec.
                    {
                        MessageFifo.RemoveAt(i);//if you delete stuff inside the list you need to iterate one step back
                        // Stepping back one place after RemoveAt keeps the element that moved into
                        // slot i from being skipped.
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Searches for UWLink compatible devices, SP49 boards and SP4xProg boards and returns them as array of Mainboards
        /// </summary>
        /// <returns></returns>
        public override Mainboard[] FindDevices()
        {
            // The base class supplies the UWLink devices first, and their order is kept at the
            // front of the result.
            Mainboard[] UwlinkBoards = base.FindDevices();

            //search for SP49 boards
            SP49_InterfaceBoard_Descriptor[] SP49_boards = SP49IFBoard.Board_GetConnectedBoards();
            // One SP49BoardDevice is wrapped around each descriptor the interface library reports.
            SP49BoardDevice[] SP49Devices = new SP49BoardDevice[SP49_boards.Length];
            for (int i = 0; i < SP49Devices.Length; i++)
            {
                SP49Devices[i] = new SP49BoardDevice(SP49_boards[i]);
            }

            //search for SP4xProg boards
            UInt32 NumSP4xProgBoards = BoardInterface.Interface_GetNumConnectedTargetBoards();
            SP4xProgBoardDevice[] SP4xProgDevices = new SP4xProgBoardDevice[NumSP4xProgBoards];
            for (UInt32 i = 0; i < NumSP4xProgBoards; i++)
            {
                String SerialNum = "";
                BoardInterface.Interface_GetSerialOfTargetboard(i, ref SerialNum);
                SP4xProgDevices[i] = new SP4xProgBoardDevice(SerialNum);
            }


            // The three lists are joined in a fixed order: UWLink, then SP49, then SP4x. With 2, 1
            // and 3 devices the array has 6 entries, with the SP49 board at index 2 and the SP4x
            // boards at indexes 3 to 5.
            Mainboard[] ResultArray = new Mainboard[UwlinkBoards.Length + SP49Devices.Length + SP4xProgDevices.Length];
            for (int i = 0; i < UwlinkBoards.Length; i++)
            {
                ResultArray[i] = UwlinkBoards[i];
            }
            for (int i = 0; i < SP49Devices.Length; i++)
            {
                ResultArray[i + UwlinkBoards.Length] = SP49Devices[i];
            }
            for (int i = 0; i < SP4xProgDevices.Length; i++)
            {
                ResultArray[i + UwlinkBoards.Length + SP49Devices.Length] = SP4xProgDevices[i];
            }
            return ResultArray;
        }
    }
}
