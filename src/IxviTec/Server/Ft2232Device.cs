/*
 * Holds a serializable snapshot of one dual-port FTDI device, which
 * Ft2232DeviceEnumerator.CreateDevice fills through the internal Set_ methods, so outside the
 * assembly it is read-only. Unsigned driver values are stored as uint and widened to long on read,
 * so values above int.MaxValue stay positive.
 */
using System;


namespace IxviTec.Server
{
    [Serializable]
    public class Ft2232Device
    {
        /// <summary>
        /// Strings start empty and the type starts as Unknown, while numeric fields stay zero until
        /// their setters run.
        /// </summary>
        internal Ft2232Device()
        {
            type = IxviTec.Client.D2xxType.Unknown;
            serialNumber = "";
            description = "";
        }

        /// <summary>
        /// Widening the uint to long keeps a set bit 31 from making the value negative.
        /// </summary>
        public long Flags
        {
            get
            {
                return (long)flags;
            }
        }

        internal void Set_Flags(uint value)
        {
            flags = value;
        }

        public IxviTec.Client.D2xxType Type
        {
            get
            {
                return type;
            }
        }

        internal void Set_Type(IxviTec.Client.D2xxType value)
        {
            type = value;
        }

        public int VendorId
        {
            get
            {
                return vendorId;
            }
        }

        internal void Set_VendorId(int value)
        {
            vendorId = value;
        }

        public int ProductId
        {
            get
            {
                return productId;
            }
        }

        internal void Set_ProductId(int value)
        {
            productId = value;
        }

        public string SerialNumber
        {
            get
            {
                return serialNumber;
            }
        }

        internal void Set_SerialNumber(string value)
        {
            serialNumber = value;
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        internal void Set_Description(string value)
        {
            description = value;
        }

        /// <summary>
        /// This id is set independently of port B's. CreateDevice derives one port's id from the
        /// other by adding or subtracting one.
        /// </summary>
        public long LocationIdPortA
        {
            get
            {
                return (long)locationIdPortA;
            }
        }

        internal void Set_LocationIdPortA(uint value)
        {
            locationIdPortA = value;
        }

        public long LocationIdPortB
        {
            get
            {
                return (long)locationIdPortB;
            }
        }

        internal void Set_LocationIdPortB(uint value)
        {
            locationIdPortB = value;
        }

        private uint flags;
        private IxviTec.Client.D2xxType type;
        private int vendorId;
        private int productId;
        private uint locationIdPortA;
        private uint locationIdPortB;

        private string serialNumber;
        private string description;
    }
}
