/*
 * Wraps an interface board descriptor as a Mainboard. The constructor builds a new descriptor
 * holding five members taken from the given one, and ToString returns that descriptor's text.
 * CSP49Board declares no members.
 */
using SP49_InterfaceBoard_Library;


namespace PeldeLor.Core
{
    public class CSP49Board
    {

    }

    public class SP49BoardDevice : Mainboard
    {
        public SP49_InterfaceBoard_Descriptor Descriptor;

        public SP49BoardDevice(SP49_InterfaceBoard_Descriptor descr)
        {
            this.Descriptor = new SP49_InterfaceBoard_Descriptor();
            this.Descriptor.DevicePath = descr.DevicePath;
            this.Descriptor.DevicePath_CurMeas = descr.DevicePath_CurMeas;
            this.Descriptor.FWVersion = descr.FWVersion;
            this.Descriptor.Product = descr.Product;
            this.Descriptor.SerialNumber = descr.SerialNumber;
        }

        public override string ToString()
        {
            return this.Descriptor.ToString();
        }
    }
}
