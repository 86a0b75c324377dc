// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

using Net.Pkcs11Admin.Configuration;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>Process-wide entry point: loads one PKCS#11 driver at a time.</summary>
    public class Pkcs11Admin
    {
        private Pkcs11Admin()
        {
            Factories = new Pkcs11InteropFactories();
            Config = new Pkcs11AdminConfig();
        }

        /// <summary>The single instance.</summary>
        public static Pkcs11Admin Instance { get; } = new Pkcs11Admin();

        /// <summary>The loaded driver, or null before the first successful load.</summary>
        public Pkcs11Library Library { get; private set; }

        /// <summary>The Pkcs11Interop factories used for every library, attribute and mechanism.</summary>
        public Pkcs11InteropFactories Factories { get; }

        /// <summary>Key attribute definitions (RSA defaults).</summary>
        public Pkcs11AdminConfig Config { get; }

        /// <summary>Unloads the current driver (C_Finalize) and loads the one at libraryPath.</summary>
        /// <param name="libraryPath">Path or bare file name of the PKCS#11 driver.</param>
        /// <param name="tokenLabel">When not null, keep only slots whose token has this label.</param>
        /// <param name="tokenSerialNumber">When not null, keep only slots whose token has this serial number.</param>
        /// <param name="includeSlotsWithoutToken">Also list slots that have no token inserted.</param>
        /// <param name="readOnlySessions">Open read-only sessions instead of read/write ones.</param>
        public void LoadLibrary(string libraryPath, string tokenLabel, string tokenSerialNumber, bool includeSlotsWithoutToken, bool readOnlySessions)
        {
            if (Library != null)
            {
                Pkcs11Library previous = Library;
                Library = null;
                previous.Unload();
            }

            IPkcs11Library library = Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Factories, libraryPath, AppType.MultiThreaded);
            try
            {
                Library = new Pkcs11Library(library, tokenLabel, tokenSerialNumber, includeSlotsWithoutToken, readOnlySessions);
            }
            catch
            {
                library.Dispose();
                throw;
            }
        }
    }
}
