/*
 * Reads the FTDI D2XX device information list and turns it into either Ft2232Device objects or a
 * text report. Both public methods go through QueryConnectedDevices, which throws IxviTecException
 * when either driver call fails. GetConnectedDevices keeps a node only when CheckNode accepts it,
 * a partner node for the other port is found, and the node itself is port A. As a result, a device
 * shows up only when both of its ports appear in the list.
 */
using System;
using System.Collections;
using System.Text;

using IxviTec.Client;
using IxviTec.Server.Util;

namespace IxviTec.Server
{
    class Ft2232DeviceEnumerator
    {
        /// <summary>
        /// Writes flags, type, ID, location id and handle as eight-digit hex, plus the serial
        /// number and description, one field per line with a blank line after each node. No
        /// filtering is applied, so unpaired and other-type nodes appear too.
        /// </summary>
        public static string ReportFtdiDeviceNodes()
        {
            StringBuilder sb = new StringBuilder();


                FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes = QueryConnectedDevices();
                if(nodes != null)
                {
                    foreach(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node in nodes)
                    {
                        sb.AppendFormat("Flags: {0:X8}",node.Flags);
                        sb.AppendLine();
                        sb.AppendFormat("Type: {0:X8}",node.Type);
                        sb.AppendLine();
                        sb.AppendFormat("ID: {0:X8}",node.ID);
                        sb.AppendLine();
                        sb.AppendFormat("LocId: {0:X8}",node.LocId);
                        sb.AppendLine();
                        sb.AppendFormat("SerialNumber: {0}",node.SerialNumber);
                        sb.AppendLine();
                        sb.AppendFormat("Description: {0}",node.Description);
                        sb.AppendLine();
                        sb.AppendFormat("Handle: 0x{0:X8}",node.Handle);
                        sb.AppendLine();
                        sb.AppendLine();
                    }
                }

            return sb.ToString();
        }

        public static Ft2232Device[] GetConnectedDevices()
        {
            ArrayList deviceList = new ArrayList();
            FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes = QueryConnectedDevices();

            if(nodes != null)
            {
                foreach(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node in nodes)
                {
                    // Pairing is checked before the port test, so a lone port A node is dropped.
                    // Port B nodes are skipped, so a device is not added twice.
                    if(CheckNode(node))
                    {
                        if(IndexOfPartnerNode(node,nodes) != -1)
                        {
                            if(IsPortA(node))
                            {
                                deviceList.Add(CreateDevice(node));
                            }
                        }
                    }
                }
            }

            return (Ft2232Device[])deviceList.ToArray(typeof(Ft2232Device));
        }

        private static FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] QueryConnectedDevices()
        {
            System.Threading.Thread.Sleep(700);
            int deviceCount;
            // The first call builds the driver's list and reports its length, which sizes the
            // array passed to the second call.
            FTD2XXNative.FT_STATUS status = FTD2XXNative.FT_CreateDeviceInfoList(out deviceCount);
            if (status != FTD2XXNative.FT_STATUS.FT_OK)
            {
                throw new IxviTecException("Unable to retrieve FTDI device list. FT_CreateDeviceInfoList returned " + status.ToString() + ".");
            }

            FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes = new FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[deviceCount];

            // deviceCount is passed by ref and comes back holding the number of filled entries,
            // which the trim below relies on.
            status = FTD2XXNative.FT_GetDeviceInfoList(nodes,ref deviceCount);
            if (status != FTD2XXNative.FT_STATUS.FT_OK)
            {
                throw new IxviTecException("Unable to retrieve FTDI device list. FT_GetDeviceInfoList returned " + status.ToString() + ".");
            }

            // Trim the array to the number of retrieved entries.
            if(deviceCount < nodes.Length)
            {
                FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] tempNodes = new FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[deviceCount];
                Array.Copy(nodes,tempNodes,deviceCount);
                nodes = tempNodes;
            }

            return nodes;
        }

        private static bool IsPortA(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node)
        {
            // The port is read from the last character of the serial number, so a serial ending in
            // anything else is neither A nor B.
            return node.SerialNumber.EndsWith("A");
        }

        private static bool IsPortB(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node)
        {
            return node.SerialNumber.EndsWith("B");
        }

        private static bool CheckNode(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node)
        {
            // Only nodes whose driver type equals 4 pass. IndexOf applies the same test, so a
            // partner must pass it too.
            if(node.Type != 4)
            {
                return false;
            }

            if(node.SerialNumber == null || node.SerialNumber.Length == 0)
            {
                return false;
            }

            return true;
        }

        private static int IndexOfPartnerNode(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node, FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes)
        {
            uint locId;

            // A one-character serial holds only the port letter, leaving no base to build a
            // partner serial from. The partner is found by location id instead: for example, A at
            // LocId 0x21 looks for 0x22.
            if(node.SerialNumber.Length == 1)
            {
                // This is not a valid serial number and will not work with the eeprom programming
                // so we will use the location id stored in the node.

                if(IsPortA(node))
                {
                    locId = node.LocId + 1;
                }
                else if(IsPortB(node))
                {
                    locId = node.LocId - 1;
                }
                else
                {
                    return -1;
                }

                // Now search through the nodes to find the index of the
                // other node.
                return IndexOf(nodes,locId);
            }
            else
            {
                string partnerSerialNumber;

                if(IsPortA(node))
                {
                    // For example, FT1234A has the base FT1234 and looks for FT1234B, using an
                    // exact ordinal comparison.
                    partnerSerialNumber = NormalizeSerialNumber(node.SerialNumber) + "B";
                }
                else if(IsPortB(node))
                {
                    partnerSerialNumber = NormalizeSerialNumber(node.SerialNumber) + "A";
                }
                else
                {
                    return -1;
                }

                // Now search through the nodes to find the index of the
                // other node.
                return IndexOf(nodes,partnerSerialNumber);
            }

        }

        /// <summary>
        /// Returns the first index whose node passes CheckNode and matches, or -1 if none does.
        /// </summary>
        private static int IndexOf(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes,string serialNumber)
        {
            for(int i = 0; i < nodes.Length; i++)
            {
                if(CheckNode(nodes[i]))
                {
                    if(String.Equals(serialNumber,nodes[i].SerialNumber))
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Same search by location id, which the partner logic always sets one away from the node's
        /// own id.
        /// </summary>
        private static int IndexOf(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE[] nodes,uint locId)
        {
            for(int i = 0; i < nodes.Length; i++)
            {
                if(CheckNode(nodes[i]))
                {
                    if(locId == nodes[i].LocId)
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        private static string NormalizeSerialNumber(string sn)
        {
            if(sn == null || sn.Length == 0)
            {
                return "";
            }
            else
            {
                // Drops the trailing port letter, so FT1234A becomes FT1234.
                return sn.Substring(0,sn.Length - 1);
            }
        }

        private static string NormalizeDescription(string description)
        {
            // Drops the last two characters, so "Board A" becomes "Board". A description of two
            // characters or fewer becomes empty rather than throwing.
            if(description == null || description.Length <= 2)
            {
                return "";
            }
            else
            {
                return description.Substring(0,description.Length - 2);
            }
        }

        private static Ft2232Device CreateDevice(FTD2XXNative.FT_DEVICE_LIST_INFO_NODE node)
        {
            Ft2232Device device = new Ft2232Device();
            device.Set_Flags(node.Flags);

            // Driver type values without a matching D2xxType member map to Unknown instead of an
            // undefined enum value.
            if(Enum.IsDefined(typeof(D2xxType),node.Type))
            {
                device.Set_Type((D2xxType)node.Type);
            }
            else
            {
                device.Set_Type(D2xxType.Unknown);
            }

            device.Set_SerialNumber(NormalizeSerialNumber(node.SerialNumber));
            device.Set_Description(NormalizeDescription(node.Description));

            // The high 16 bits of ID give the vendor id and the low 16 bits give the product id:
            // for example, 0x12345678 gives 0x1234 and 0x5678.
            device.Set_VendorId((int)((node.ID >> 16) & 0x000000000000ffff));
            device.Set_ProductId((int)(node.ID & 0x000000000000ffff));

            // Only the node's own port gets its location id from the driver. The other port's id
            // is taken as one higher for B or one lower for A, matching the pairing rule in
            // IndexOfPartnerNode.
            if(IsPortA(node))
            {
                device.Set_LocationIdPortA(node.LocId);
                device.Set_LocationIdPortB(node.LocId + 1);
            }
            else
            {
                device.Set_LocationIdPortB(node.LocId);
                device.Set_LocationIdPortA(node.LocId - 1);
            }

            return device;
        }
    }
}
