using System;

using IxviTec.Server.Util;

namespace IxviTec.Server
{
    /// <summary>
    /// Editable settings for the adapter's configuration memory; ToProgramData fills every other
    /// field with fixed values.
    /// </summary>
    [Serializable]
    public class Ft2232EepromData
    {
        public Ft2232EepromData()
        {
        }

        public int VendorId
        {
            get
            {
                return (int)vendorId;
            }
            set
            {
                // Checked here because the value is stored as ushort and a cast alone would
                // silently truncate.
                if(value < 0 || value > 0xffff)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                vendorId = (ushort)value;
            }
        }

        public int ProductId
        {
            get
            {
                return (int)productId;
            }
            set
            {
                if(value < 0 || value > 0xffff)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                productId = (ushort)value;
            }
        }

        public string Manufacturer
        {
            get
            {
                return manufacturer;
            }
            set
            {
                // Null is rejected so ToProgramData always passes non-null strings; SerialNumber
                // has no such check and starts null.
                if(value == null)
                {
                    throw new ArgumentNullException("value");
                }
                manufacturer = value;
            }
        }

        public string ManufacturerId
        {
            get
            {
                return manufacturerId;
            }
            set
            {
                if(value == null)
                {
                    throw new ArgumentNullException("value");
                }
                manufacturerId = value;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if(value == null)
                {
                    throw new ArgumentNullException("value");
                }
                description = value;
            }
        }

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
            set
            {
                serialNumber = value;
            }
        }

        /// <summary>
        /// Builds the complete structure for the driver's program call; only vendor id, product id
        /// and the four strings come from this object.
        /// </summary>
        internal FTD2XXNative.FT_PROGRAM_DATA ToProgramData()
        {
            FTD2XXNative.FT_PROGRAM_DATA programData = new FTD2XXNative.FT_PROGRAM_DATA();
            // Signature and version mark the layout of the structure to the driver, so they must
            // match the FT_PROGRAM_DATA definition in use.
            programData.Signature1 = 0x00000000;
            programData.Signature2 = 0xffffffff;
            programData.Version = 2;

            // Options section
            programData.VendorId = vendorId;
            programData.ProductId = productId;
            programData.Manufacturer = manufacturer;
            programData.ManufacturerId = manufacturerId;
            programData.Description = description;
            programData.SerialNumber = serialNumber;
            programData.MaxPower = 0x0190; // 400mA - This value can be used but does not change the hardware.
            programData.PnP = 1; // Switches between Plug and Play (PnP) and Simple mode.
            programData.SelfPowered = 0; // Switches between Self Powered and Bus Powered.
            programData.RemoteWakeup = 0;
            programData.Rev4 = 0; // indicates support for hardware veriosn 4

            // Rev4 chip only - leave at 0 if generating an EEPROM for another version of the chip.
            programData.IsoIn = 0; // Controls drive strength on ACBUS pins of the FT232R (old name: "In _Is_VCP"), * for FT2232 see below.
            programData.IsoOut = 0; // Force synchronous bit bang mode
            programData.PullDownEnable = 0;
            programData.SerNumEnable = 0; // Suppresses transmission of serialnumber when an external eeprom is present.
            programData.USBVersionEnable = 0; // newer usb stack enables explicit controld ander eeprom access.
            programData.USBVersion = 0x0000; // USB Version of the device shown in this descripter


            /* Structure specific to FT2232C/D */
            programData.Rev5 = 1; // indicates support for hardware version 5

            // FT2232C only
            programData.IsoInA = 0; // Controls the IN pipe between the PC and USB chip
            programData.IsoInB = 0; // Controls the IN pipe between the PC and USB chip
            programData.IsoOutA = 0; // Controls the OUT pipe beywwn the PC and USB chip
            programData.IsoOutB = 0; // Controls the OUT pipe beywwn the PC and USB chip
            programData.PullDownEnable5 = 0; // Enables the USB chip to power down the IO pins in ACTIVE mode
            programData.SerNumEnable5 = 1; // Suppreses transmisson of serial number when an external eeprom is present
            programData.USBVersionEnable5 = 0; // new USB stack. enables access to the USB version number stored in teh eeprom
            programData.USBVersion5 = 0x0200; // USB version of the EEPROM contents.
            programData.AIsHighCurrent = 0; // compensates for power losses on units with multiple high powered devices
            programData.BIsHighCurrent = 0; // compensates for power losses on units with multiple high powered devices
            programData.IFAIsFifo = 0; // Configures the dual interface device as a fifo ( as opposed to UART or fast serial)
            programData.IFAIsFifoTar = 0; // Allows the external master to access to FIFO TX pipe
            programData.IFAIsFastSer = 0; // Chooses the FIFO is synchronous serial mode over UART mode
            programData.AIsVCP = 0; // Configures the FTDI Virtual COM Port (VCP) drivers or D2XX
            // Port B is set up as a FIFO interface while port A stays as a serial interface; both
            // ports use D2XX, not the virtual COM port driver.
            programData.IFBIsFifo = 1; // see above
            programData.IFBIsFifoTar = 0; // see above
            programData.IFBIsFastSer = 0; // see above
            programData.BIsVCP = 0; // see above


            // Rev 3
            programData.UseExtOsc = 0; // Ignored on FT2232 serires
            programData.HighDriveIOs = 0; // Ingored on FT2232 series.
            programData.EndpointSize = 0; // Sets the endpoint size used by data pipe. smaller sizes means sorter latencies at the expesnse of maxi mum transfer rates.
            programData.PullDownEnableR = 0; // Enables the FTDI chip to power down when in ACTIVE mode.
            programData.SerNumEnableR = 0; // Supresses transmission of the serial number over USB when an external eeprom is present.


            // Rev 0
            // This entire segment is ignore on Rev 3 or Rev5 parts programmed in Rev5 mode
            programData.InvertTXD = 0; // Inverts the sense of TXD and TXD LED. have not been tested
            programData.InvertRXD = 0; // invert sense of RXD and RXD LED, have not been tested
            programData.InvertRTS = 0; // invert the sense of the RTS and RTS (tx led) pins
            programData.InvertCTS = 0; // invert the sense of the CTS and CTS (rx led) pins
            programData.InvertDTR = 0; // invert the sense of the DTR and DTR pins
            programData.InvertDSR = 0; // invert the sense of the DSR and DSR pins
            programData.InvertDCD = 0; // invert the sense of the DCD (carrier detect) pin
            programData.InvertRI = 0; // invert the sense of the ring indicator pin.
            programData.Cbus0 = 0; // select the special function for the CBUS0 pin
            programData.Cbus1 = 0; // select the special function for the CBUS0 pin
            programData.Cbus2 = 0; // select the special function for the CBUS0 pin
            programData.Cbus3 = 0; // select the special function for the CBUS0 pin
            programData.Cbus4 = 0; // select the special function for the CBUS0 pin
            programData.RIsVCP = 0;// Configures the FTDI VCP drivers or D2XX device
            // --end of segment

            return programData;
        }

        #region Variables

        private ushort vendorId;
        private ushort productId;
        private string manufacturer = "";
        private string manufacturerId = "";
        private string description = "";
        private string serialNumber;

        #endregion
    }
}
