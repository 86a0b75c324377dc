// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

using Net.Pkcs11Interop.Common;

namespace Net.Pkcs11Admin
{
    /// <summary>Definition of one object attribute: its type, default value and which templates use it.</summary>
    public class ClassAttribute
    {
        /// <summary>Creates a definition; the name is the CKA constant's name.</summary>
        public ClassAttribute(CKA type, object defaultValue, bool createSetByDefault, bool generateSetByDefault, bool generatePfxSetByDefault)
        {
            Type = (ulong)type;
            Name = type.ToString();
            DefaultValue = defaultValue;
            CreateSetByDefault = createSetByDefault;
            GenerateSetByDefault = generateSetByDefault;
            GeneratePfxSetByDefault = generatePfxSetByDefault;
        }

        /// <summary>The CKA value.</summary>
        public ulong Type { get; }

        /// <summary>The CKA name, e.g. "CKA_LABEL".</summary>
        public string Name { get; }

        /// <summary>Default value: bool, ulong, string or byte[].</summary>
        public object DefaultValue { get; }

        /// <summary>Sent when the object is created with C_CreateObject.</summary>
        public bool CreateSetByDefault { get; }

        /// <summary>Sent when a key pair is generated on the token.</summary>
        public bool GenerateSetByDefault { get; }

        /// <summary>Sent when a key from a PFX file is created on the token.</summary>
        public bool GeneratePfxSetByDefault { get; }
    }
}
