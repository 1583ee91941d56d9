using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using FTD2XX_NET;

namespace PeldeLor.Core
{
    /// <summary>
    /// Low-level class for Device-Sharing via UWLink
    /// </summary>
    public class CUWLink
    {
        #region Members & Events

        //UWLink related
        protected UWLinkDevice[] Devs;
        /// <summary>
        /// Handle to the board's data (B) port. It is replaced on every Open; Close, Send and the
        /// receive thread all use it.
        /// </summary>
        protected FTDI UwlinkPortBHandle;
        //RX-Thread & process
        private ManualResetEvent RxEvent = new ManualResetEvent(false);
        /// <summary>
        /// Both events belong to this CUWLink instance. Setting them wakes only this instance's
        /// receive thread.
        /// </summary>
        private AutoResetEvent AbortThread = new AutoResetEvent(false);
        private Thread RxThread;
        private bool WaitForRxData;
        /// <summary>
        /// Bytes gathered so far for the current message. Only the receive thread fills and clears
        /// it.
        /// </summary>
        protected List<byte> RxMessage;
        /// <summary>
        /// End-of-message bytes set by Open. Null or empty means every read is passed on at once as
        /// a message.
        /// </summary>
        private byte[] EOMSpecifier;
        //EventHandler
        public event EventHandler<UWLinkRxEventArgs> DataReceived;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// UwlinkPortBHandle is always null here, so a fresh, unopened handle is always created.
        /// That lets Close and IsOpen run before any Open without a null check.
        /// </summary>
        public CUWLink()
        {
            if (UwlinkPortBHandle == null)
            {
                UwlinkPortBHandle = new FTDI();
            }
        }

        /// <summary>
        /// Closes only this instance's port: the virtual Close of ProgrammerMainboard would also
        /// drop the SP4x board connection that every instance shares.
        /// </summary>
        ~CUWLink()
        {
            //close all opened ports
            if (UwlinkPortBHandle != null && UwlinkPortBHandle.IsOpen)
            {
                UwlinkPortBHandle.Close();
            }

            //close rx-thread if present
            if (RxThread != null)
            {
                EndRxThread();
            }
        }

        #endregion

        #region Device management

        /// <summary>
        /// Looks up PC for UWLink- or SIB-Board (incl.) devices and reads all found PCBs A+B ports
        /// 1. Scans for all Uwlink- and sib-based devices connected to PC
        /// 2. Lists found devices as 2 devices
        /// 3. Stores all devices -> Devs = FTDI.GetList()
        /// 4. Find partner-devices -> A+B same SN except last letter
        /// 5. Store partner devices in new array -> Checks A port SN and compares to B port SN
        /// 6. Removes all other odd uwlinks not connected -> Among Devs includes UWLinks that contain only A or only B!
        /// </summary>
        /// <returns> UWLink object and thus detected UWLink devices</returns>
        public virtual Mainboard[] FindDevices()
        {
            // Declared variables
            FTDI.FT_DEVICE_INFO_NODE[] DeviceInfos = null;
            // Throwaway handle used only for listing devices. No port is opened with it.
            FTDI TempFtdiHandle = new FTDI();
            uint NumberOfDevices = 0;
            int DevCounterA = 0;
            int DevCounterB = 0;
            int Loops = 0;

            //scan devices if there are pairs -> if found proceed, if not try again max counter times
            do
            {
                DevCounterA = 0;
                DevCounterB = 0;
                TempFtdiHandle.GetNumberOfDevices(ref NumberOfDevices);
                // The array is sized from the count just read. GetDeviceList then fills one node
                // per attached device.
                DeviceInfos = new FTDI.FT_DEVICE_INFO_NODE[NumberOfDevices];
                TempFtdiHandle.GetDeviceList(DeviceInfos);

                for (int i = 0; i < DeviceInfos.Length; i++)
                {
                    if (DeviceInfos[i].Description.Contains("Uwlink A") || 
                        DeviceInfos[i].Description.Contains("SIB V2.0 A"))
                    {
                        DevCounterA++;
                    }
                    if (DeviceInfos[i].Description.Contains("Uwlink B") ||
                        DeviceInfos[i].Description.Contains("SIB V2.0 B"))
                    {
                        DevCounterB++;
                    }
                }

                Loops++;

            } while (DevCounterA != DevCounterB && Loops < 15);

            //initial SN-based division into A+B
            int DevCounter = 0;
            // One entry is created per A port. The B fields stay empty until a partner is found
            // below.
            List<UWLinkDevice> TempDevs = new List<UWLinkDevice>();
            for (int i = 0; i < NumberOfDevices; i++)
            {
                if (DeviceInfos[i].Description.Contains("Uwlink A") ||
                    DeviceInfos[i].Description.Contains("SIB V2.0 A"))
                {
                    DevCounter++;
                    TempDevs.Add(new UWLinkDevice(DeviceInfos[i].Description, (int)DeviceInfos[i].ID, DeviceInfos[i].SerialNumber, DeviceInfos[i].Type.ToString(), "", 0, "", ""));
                }
            }
            Devs = TempDevs.ToArray();
            for (int i = 0; i < Devs.Length; i++)
            {
                for (int j = 0; j < DeviceInfos.Length; j++)
                {
                    // The partner B port has the A serial with its last character replaced by "B".
                    // For example, "FT12AB3A" pairs with "FT12AB3B". An A serial of length 0 makes
                    // Substring throw.
                    if (DeviceInfos[j].SerialNumber == Devs[i].SerialNumberA.Substring(0, Devs[i].SerialNumberA.Length - 1) + "B")
                    {
                        Devs[i].DescriptionB = DeviceInfos[j].Description;
                        Devs[i].IDB = (int)DeviceInfos[j].ID;
                        Devs[i].SerialNumberB = DeviceInfos[j].SerialNumber;
                        Devs[i].TypeB = DeviceInfos[j].Type.ToString();
                        break;
                    }
                }
            }

            //clear unpaired devices
            for (int i = 0; i < Devs.Length; i++)
            {
                // An entry with no matching B keeps DescriptionB as "", which fails both Contains
                // checks, so it is dropped.
                if ((!Devs[i].DescriptionA.Contains("Uwlink A") && !Devs[i].DescriptionA.Contains("SIB V2.0 A")) || 
                    (!Devs[i].DescriptionB.Contains("Uwlink B") && !Devs[i].DescriptionB.Contains("SIB V2.0 B")))
                {
                    //Create temporary list with same members as current Devs-list
                    List<UWLinkDevice> TempList = Devs.ToList();

                    //Remove not paired UWLink
                    TempList.RemoveAt(i);

                    //Write back changed list
                    Devs = TempList.ToArray();
                    // After RemoveAt the next entry moves down into index i. Stepping back makes
                    // sure it is checked too.
                    i--;
                }
            }

            return Devs;
        }

        /// <summary>
        /// Returns array of all UWLink devices
        /// </summary>
        /// <returns> Array of UWLink objects and thus detected UWLink devices</returns>
        public UWLinkDevice[] GetDeviceArray()
        {
            // The list is built lazily once. Boards plugged in later are not seen until
            // FindDevices is called again.
            if (Devs == null)
            {
                FindDevices();
            }

            return Devs;
        }

        /// <summary>
        /// Performs a reset on the specified device
        /// </summary>
        public void ResetDevice(UWLinkDevice DevToReset)
        {
            // Declared variables
            FTDI.FT_STATUS Status;
            // Reset works through the A port on its own short-lived handle. The B port handle and
            // its receive thread are left untouched.
            FTDI UWLinkAHandle = new FTDI();

            //open port A and data transfer-preparing - order has been taken from IFXTPMSFlashTool
            Status = UWLinkAHandle.OpenBySerialNumber(DevToReset.SerialNumberA);
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not open specified UWLink by Serialnumber!\r Further info: " + Status);
            }
            Status = UWLinkAHandle.ResetDevice();
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not reset the FTDI-chip!");
            }

            // In D2XX, mode 0x00 resets the bit mode and 0x02 selects MPSSE. The 500 ms pause
            // separates the two mode changes.
            Status = UWLinkAHandle.SetBitMode(0xFF, 0x00);
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not set Bitmode of FTDI-chip to Zero!\r Further info: " + Status);
            }
            Thread.Sleep(500);
            Status = UWLinkAHandle.SetBitMode(0xFF, 0x02);
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not set Bitmode of FTDI-chip to Two!\r Further info: " + Status);
            }

            // Convert data to be written to
            byte[] dataA = { 0x82 };
            uint ByteWritten = 0;

            //send data
            Status = UWLinkAHandle.Write(dataA, dataA.Length, ref ByteWritten);
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not send data to FTDI-chip during reset (position 0)!\r Further info: " + Status);
            }
            Status = UWLinkAHandle.Write(dataA, dataA.Length, ref ByteWritten);
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not send data to FTDI-chip during reset (position 1)!\r Further info: " + Status);
            }
            Status = UWLinkAHandle.Write(dataA, dataA.Length, ref ByteWritten);
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not send data to FTDI-chip during reset (position 2)!\r Further info: " + Status);
            }

            // close the port
            Status = UWLinkAHandle.Close();
        }

        /// <summary>
        /// Opens specified UWLink device on B-port and sets all communication paramereters except baudrate
        /// 1. Close already open connection if present
        /// 2. Open specified UWLink B port
        /// 3. Sets the commmunication parameters for the transfer and purge buffers
        /// 4. Activate RX-thread
        /// </summary>
        /// <param name="DevToOpen">Device to open</param>
        /// <param name="Baudrate">The communication baudrate</param>
        /// <param name="eom">End of message specifier</param>
        public void Open(UWLinkDevice DevToOpen, uint Baudrate, byte[] eom)
        {
            // Boards found without a B partner are already removed by FindDevices. This guards
            // devices built some other way.
            if (DevToOpen.SerialNumberB == "")
            {
                throw new Exception("UWLink to be opened has a invalid PortB Serialnumber!");
            }

            // The end marker is stored before the early return below. A repeated Open on the same
            // board therefore still changes the marker.
            EOMSpecifier = eom;

            //Declared variables
            FTDI.FT_STATUS Status = FTDI.FT_STATUS.FT_OK;

            //Close already open port if present
            if ((UwlinkPortBHandle != null))
            {
                if (UwlinkPortBHandle.IsOpen)
                {
                    string sn = "";
                    Status = UwlinkPortBHandle.GetSerialNumber(out sn);
                    if (Status != FTDI.FT_STATUS.FT_OK)
                    {
                        throw new Exception("Could not get Serialnumber of currently opened device!\r Further info: " + Status);
                    }
                    // Same board already open: the method returns without applying the new baud
                    // rate, purging, or restarting the receive thread.
                    if (sn == DevToOpen.SerialNumberB)
                    {
                        return;
                    }
                    Status = UwlinkPortBHandle.Close();
                    if (Status != FTDI.FT_STATUS.FT_OK)
                    {
                        throw new Exception("Could not close old connection while trying to open a new one!\r Further info: " + Status);
                    }
                }
            }

            //initialize new FTDI
            UwlinkPortBHandle = new FTDI();

            //open specified device
            Status = UwlinkPortBHandle.OpenBySerialNumber(DevToOpen.SerialNumberB);
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not open the specified device!\r Further info: " + Status);
            }

            try
            {
                //Set baud
                Status = UwlinkPortBHandle.SetBaudRate(Baudrate);
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    throw new Exception("Could not set the desired baudrate!\r Further info: " + Status);
                }

                //Clear Buffers
                Status = UwlinkPortBHandle.Purge(3);
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    throw new Exception("Could not clear buffers!\r Further info: " + Status);
                }

                //start RXThread
                StartRxThread();

                //Set up RX notification
                Status = UwlinkPortBHandle.SetEventNotification(FTDI.FT_EVENTS.FT_EVENT_RXCHAR, RxEvent);
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    throw new Exception("Could not set event notification!\r Further info: " + Status);
                }
            }
            catch (Exception e)
            {
                // On any setup failure the port is closed again so no half-configured handle stays
                // open. The original exception is then passed on.
                Status = UwlinkPortBHandle.Close();
                throw e;
            }
        }

        /// <summary>
        /// Closes currently opened device and ends Rx-thread
        /// </summary>
        public virtual void Close(bool CloseSIBBoardInstanceAlso = false)
        {
            //close RX-thread since port needs to wait for TX
            EndRxThread();

            //Close port if open
            if (UwlinkPortBHandle.IsOpen)
            {
                FTDI.FT_STATUS Status = UwlinkPortBHandle.Close();
                if (Status != FTDI.FT_STATUS.FT_OK)
                {
                    throw new Exception("Could not close the already open connection!\r Further info: " + Status);
                }
            }
        }

        #endregion

        #region Data communication

        /// <summary>
        /// Sends string message over specified UWLink device if it is open (ASCII)
        /// </summary>
        /// <param name="data">string that will be send</param>
        public void Send(string data)
        {
            //check if port is open
            if (!UwlinkPortBHandle.IsOpen)
            {
                throw new Exception("No device is opened to send data!");
            }

            // Declared variables
            FTDI.FT_STATUS Status;
            uint BytesWritten = 0;

            //send data
            Status = UwlinkPortBHandle.Write(data, data.Length, ref BytesWritten);
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not send data!\r Further info: " + Status);
            }
        }

        /// <summary>
        /// Sends byte-array over specified UWLink device if it is open
        /// </summary>
        /// <param name="data">byte-array that will be send</param>
        public void Send(byte[] data)
        {
            //check if port is open
            if (!UwlinkPortBHandle.IsOpen)
            {
                throw new Exception("No device is opened to send data!");
            }

            // Declared variables
            FTDI.FT_STATUS Status;
            uint BytesWritten = 0;

            //send data
            Status = UwlinkPortBHandle.Write(data, (uint)data.Length, ref BytesWritten);
            if (Status != FTDI.FT_STATUS.FT_OK)
            {
                throw new Exception("Could not send data!\r Further info: " + Status);
            }
        }

        #endregion

        #region RX-Thread
        /// <summary>
        /// Starts a new Thread that processes all received messages
        /// </summary>
        private void StartRxThread()
        {
            //end current thread if it is present
            if (RxThread != null && RxThread.IsAlive)
            {
                EndRxThread();
                RxThread.Join();
            }
            // An abort request no thread took (a second Close while the old thread was ending) must
            // not end the new thread.
            AbortThread.Reset();

            //Create and start new thread
            WaitForRxData = true;
            RxThread = new Thread(RxThreadWork);
            // As a background thread it does not keep the process alive on exit.
            RxThread.IsBackground = true;
            RxThread.Start();
        }

        /// <summary>
        /// Ends currently opened RX-thread
        /// </summary>
        private void EndRxThread()
        {
            // Clearing the flag alone does not wake a thread blocked in WaitOne. The events below
            // do that.
            WaitForRxData = false;

            if (RxThread != null && RxThread.IsAlive)
            {
                // AbortThread is set first so that, once RxEvent wakes the thread, the abort check
                // sees it and returns before touching the port.
                AbortThread.Set();
                RxEvent.Set();              //needs to be called twice due to different wait-callbacks
            }
        }

        /// <summary>
        /// This thread receives data from the specified UWLink device and performs event calling
        /// </summary>
        private void RxThreadWork()
        {
            while (WaitForRxData)
            {
                //wait for Rx incoming event
                RxEvent.WaitOne();
                // RxEvent is a manual-reset event, so it must be reset here or the loop would
                // spin. Bytes that arrive between wake and reset are still read by the
                // GetRxBytesAvailable call below.
                RxEvent.Reset();

                //Abort thread if request is set
                if (AbortThread.WaitOne(0))
                {
                    return;
                }

                try
                {
                    //read all available data
                    uint BytesRead = 0;
                    UwlinkPortBHandle.GetRxBytesAvailable(ref BytesRead);
                    // The buffer is sized to the bytes reported as available at this moment. Later
                    // bytes are picked up on the next event.
                    byte[] Buffer = new byte[BytesRead];
                    uint Read = 0;
                    UwlinkPortBHandle.Read(Buffer, BytesRead, ref Read);

                    //add current bytes to list
                    if (RxMessage == null)
                    {
                        RxMessage = new List<byte>();
                    }
                    foreach (byte Rxdata in Buffer)
                    {
                        RxMessage.Add(Rxdata);
                    }

                    //fire event if no EOM is set
                    if (EOMSpecifier == null || EOMSpecifier.Length == 0)
                    {
                        UWLinkRxEventArgs EventArgs = new UWLinkRxEventArgs(RxMessage.ToArray());
                        OnDataReceived(EventArgs);
                        //reset message after event handling done
                        RxMessage.Clear();
                        continue;
                    }

                    //Check if there is a EOM specified
                    bool SendEvent = true;
                    // Compares the last EOMSpecifier.Length bytes of the message with the marker.
                    // For example, with marker {0x0D,0x0A} and message {0x41,0x0D,0x0A}, i=2
                    // compares index 1 with 0x0D and i=1 compares index 2 with 0x0A. Both match,
                    // so the event fires.
                    for (int i = EOMSpecifier.Length; i > 0; i--)
                    {
                        //Check if EOM is larger than receive buffer
                        if ((RxMessage.Count - i) < 0)
                        {
                            SendEvent = false;
                            break;
                        }

                        //Check if any Eom byte does not fit
                        if (RxMessage[RxMessage.Count - i] != EOMSpecifier[EOMSpecifier.Length - i])
                        {
                            SendEvent = false;
                        }
                    }

                    //Send event if EOM fits
                    if (SendEvent)
                    {
                        //fire receive event
                        UWLinkRxEventArgs EventArgs = new UWLinkRxEventArgs(RxMessage.ToArray());
                        OnDataReceived(EventArgs);
                        //reset message after event handling done
                        RxMessage.Clear();
                    }
                }
                catch (Exception e)
                {
                    // Errors are shown in a box and the loop continues. Bytes already collected
                    // stay in RxMessage.
                    MessageBox.Show("Error during reception of data:\r" + e);
                }
            }
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Checks if the UWLink is Open or not
        /// </summary>
        public bool IsOpen()
        {
            if (UwlinkPortBHandle == null)
            {
                return false;
            }
            else if(UwlinkPortBHandle.IsOpen)
            {
                return true;
            }
            return false;
        }

        protected virtual void OnDataReceived(UWLinkRxEventArgs e)
        {
            // A local copy keeps the null check and the call on the same delegate if handlers
            // change meanwhile.
            EventHandler<UWLinkRxEventArgs> handler = DataReceived;

            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Different methods

        /// <summary>
        /// Performs a reset on all UWLinks
        /// </summary>
        public void ResetAllDevices()
        {
            // Devs must have been filled by FindDevices first. The first board whose reset throws
            // stops the remaining resets.
            foreach (UWLinkDevice dev in Devs)
            {
                ResetDevice(dev);
            }
        }

        #endregion
    }

    /// <summary>
    /// Class for UWLinks or SIBs with TPMS chips
    /// </summary>
    public class UWLinkDevice : Mainboard
    {
        #region Members

        public string Description;
        public string DescriptionA;
        public string DescriptionB;
        public int IDA;
        public int IDB;
        public string SerialNumberA;
        public string SerialNumberB;
        /// <summary>
        /// Serial shared by both ports, equal to the A serial minus its last character.
        /// </summary>
        public string SerialNumberMain;
        public string TypeA;
        public string TypeB;

        /// <summary>
        /// True when the A description contains "SIB V2.0". Set only in the constructor.
        /// </summary>
        public bool IsFpgaBased;

        #endregion

        #region Constructor boiler plate

        public UWLinkDevice(string desca, int ia, string sna, string tpa, string descb = "", int ib = 0, string snb = "", string tpb = "")
        {
            DescriptionA = desca;
            // Description is the text before the first " A", so "Uwlink A" becomes "Uwlink".
            if (DescriptionA.Contains(" A"))
            {
                Description = DescriptionA.Substring(0, DescriptionA.IndexOf(" A"));
            }
            else
            {
                Description = DescriptionA;
            }
            IDA = ia;
            SerialNumberA = sna;
            TypeA = tpa;
            DescriptionB = descb;
            IDB = ib;
            SerialNumberB = snb;
            TypeB = tpb;
            // sna must not be empty, or Substring throws.
            SerialNumberMain = SerialNumberA.Substring(0, SerialNumberA.Length - 1);
            if (desca.Contains("SIB V2.0"))
            {
                IsFpgaBased = true;
            }
            else
            {
                IsFpgaBased = false;
            }
        }
        #endregion

        public override string ToString()
        {
            if (IsFpgaBased)
            {
                return "SIBBoard: " + SerialNumberA;
            }
            else
            {
                return "UWLink: " + SerialNumberA;
            }
        }
    }

    public class UWLinkRxEventArgs : EventArgs
    {
        /// <summary>
        /// Holds a copy of the receive buffer taken when the event fires, so later receptions do
        /// not change it.
        /// </summary>
        public readonly byte[] Data;

        public UWLinkRxEventArgs(byte[] data)
        {
            Data = data;
        }
    }
}
