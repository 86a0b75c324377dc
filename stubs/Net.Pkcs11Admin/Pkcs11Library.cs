// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>A loaded PKCS#11 driver and its slots.</summary>
    public class Pkcs11Library
    {
        private readonly IPkcs11Library _library;

        internal Pkcs11Library(IPkcs11Library library, string tokenLabel, string tokenSerialNumber, bool includeSlotsWithoutToken, bool readOnlySessions)
        {
            _library = library;
            Slots = new List<Pkcs11Slot>();

            SlotsType slotsType = includeSlotsWithoutToken ? SlotsType.WithOrWithoutTokenPresent : SlotsType.WithTokenPresent;
            foreach (ISlot slot in library.GetSlotList(slotsType))
            {
                if (tokenLabel != null || tokenSerialNumber != null)
                {
                    ITokenInfo info = slot.GetTokenInfo();
                    if (tokenLabel != null && info.Label.Trim() != tokenLabel)
                    {
                        continue;
                    }
                    if (tokenSerialNumber != null && info.SerialNumber.Trim() != tokenSerialNumber)
                    {
                        continue;
                    }
                }
                Slots.Add(new Pkcs11Slot(slot, readOnlySessions));
            }
        }

        /// <summary>The slots found when the driver was loaded (by default only those with a token).</summary>
        public List<Pkcs11Slot> Slots { get; }

        /// <summary>Forgets the sessions and finalizes the driver (C_Finalize closes every session).</summary>
        internal void Unload()
        {
            foreach (Pkcs11Slot slot in Slots)
            {
                slot.ForgetSession();
            }
            _library.Dispose();
        }
    }
}
