/*
 * Loads the default FPGA configuration bytes from the assembly's embedded resources, through one
 * shared resource manager.
 */
namespace IxviTec.Server {
    /// <summary>
    /// Strongly typed access to the library's embedded resources.
    /// </summary>
    internal static class IxviTecResources {

        private static readonly global::System.Resources.ResourceManager resourceMan =
            new global::System.Resources.ResourceManager("IxviTec.Server.IxviTecResources", typeof(IxviTecResources).Assembly);

        public static byte[] DefaultFpgaConfig {
            get {
                // Looked up on every read. The cast throws if the resource holds something other
                // than a byte array.
                return ((byte[]) (resourceMan.GetObject("DefaultFpgaConfig")));
            }
        }
    }
}
