namespace SIBClientSP35 {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal sealed class SP35DeviceResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        private SP35DeviceResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Creation is lazy and unlocked, so two threads may each build a manager, and
                // either result is equivalent.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SIBClientSP35.SP35DeviceResources", typeof(SP35DeviceResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

		/// <summary>
		/// Used to ignore the CurrentCulture property 
		/// </summary>
		public static global::System.Globalization.CultureInfo Culture {
			get {
				// Null means lookups use the current UI culture.
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

        /// <summary>
        ///   Returns the array of bytes used to configure the FPGA.
        /// </summary>
        public static byte[] FpgaConfig {
            get {
                // Returns null when no FpgaConfig resource is found.
                return ((byte[]) (ResourceManager.GetObject("FpgaConfig", resourceCulture)));
            }
        }
        
        /// <summary>
        ///   Returns the current version of the FPGA.
        /// </summary>
        public static int FpgaVersion {
            get {
                // The cast to int throws when the resource is absent or holds another type, unlike
                // FpgaConfig, which returns null in that case.
                return ((int) (ResourceManager.GetObject("FpgaVersion", resourceCulture)));
            }
        }
    }
}
