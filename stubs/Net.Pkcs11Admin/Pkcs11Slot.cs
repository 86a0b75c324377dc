// Stand-in for the Net.Pkcs11Admin library (outside code, not on any registry): only the members
// IxbeVik calls, doing the real PKCS#11 work through Pkcs11Interop.

using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;

namespace Net.Pkcs11Admin
{
    /// <summary>One slot of the loaded driver, with a single session kept open for its token.</summary>
    public partial class Pkcs11Slot
    {
        private readonly ISlot _slot;
        private readonly bool _readOnly;
        private ISession _session;

        internal Pkcs11Slot(ISlot slot, bool readOnly)
        {
            _slot = slot;
            _readOnly = readOnly;
            Keys = new List<Pkcs11KeyInfo>();
            Certificates = new List<Pkcs11CertificateInfo>();
        }

        /// <summary>Why the last Reload could not read the slot info, or null.</summary>
        public Exception SlotInfoException { get; private set; }

        /// <summary>Why the last Reload could not read the token info, or null.</summary>
        public Exception TokenInfoException { get; private set; }

        /// <summary>Why the last Reload had no usable session, or null.</summary>
        public Exception SessionInfoException { get; private set; }

        /// <summary>Token info read by the last Reload.</summary>
        public ITokenInfo TokenInfo { get; private set; }

        /// <summary>Private and public keys visible in the session at the last Reload.</summary>
        public List<Pkcs11KeyInfo> Keys { get; private set; }

        /// <summary>Certificates on the token at the last Reload.</summary>
        public List<Pkcs11CertificateInfo> Certificates { get; private set; }

        /// <summary>
        /// Re-reads slot, token and session info (failures go to the *InfoException properties)
        /// and the key and certificate lists. The session, and so the login, is kept while it is
        /// valid. Errors while reading the objects propagate.
        /// </summary>
        public void Reload()
        {
            SlotInfoException = null;
            TokenInfoException = null;
            SessionInfoException = null;

            try
            {
                ISlotInfo slotInfo = _slot.GetSlotInfo();
                if (!slotInfo.SlotFlags.TokenPresent)
                {
                    throw new InvalidOperationException("No token present in slot " + _slot.SlotId + ".");
                }
            }
            catch (Exception ex)
            {
                SlotInfoException = ex;
            }

            try
            {
                TokenInfo = _slot.GetTokenInfo();
            }
            catch (Exception ex)
            {
                TokenInfo = null;
                TokenInfoException = ex;
            }

            try
            {
                CheckSession();
            }
            catch (Exception ex)
            {
                SessionInfoException = ex;
            }

            if (SessionInfoException != null)
            {
                Keys = new List<Pkcs11KeyInfo>();
                Certificates = new List<Pkcs11CertificateInfo>();
                return;
            }

            Keys = ReadKeys();
            Certificates = ReadCertificates();
        }

        /// <summary>Logs the user type in with the PIN; a wrong PIN throws Pkcs11Exception.</summary>
        public void Login(CKU userType, byte[] pin)
        {
            Session.Login(userType, pin);
        }

        /// <summary>Logs out of the token.</summary>
        public void Logout()
        {
            Session.Logout();
        }

        /// <summary>
        /// Creates an object on the token from the attributes. A key that comes with an empty
        /// CKA_ID gets the SHA-1 of its modulus, as token drivers assign it, so the private and
        /// public key of one pair share it.
        /// </summary>
        public void CreateObject(List<IObjectAttribute> attributes)
        {
            int id = attributes.FindIndex(a => a.Type == (ulong)CKA.CKA_ID);
            IObjectAttribute modulus = attributes.Find(a => a.Type == (ulong)CKA.CKA_MODULUS);
            if (id >= 0 && modulus != null && (attributes[id].GetValueAsByteArray() ?? new byte[0]).Length == 0)
            {
                using (var sha1 = System.Security.Cryptography.SHA1.Create())
                    attributes[id] = Pkcs11Admin.Instance.Factories.ObjectAttributeFactory.Create(CKA.CKA_ID, sha1.ComputeHash(modulus.GetValueAsByteArray()));
            }
            Session.CreateObject(attributes);
        }

        /// <summary>Generates an RSA key pair on the token (CKM_RSA_PKCS_KEY_PAIR_GEN).</summary>
        public void GenerateKeyPair(List<IObjectAttribute> publicKeyAttributes, List<IObjectAttribute> privateKeyAttributes)
        {
            IMechanism mechanism = Pkcs11Admin.Instance.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN);
            Session.GenerateKeyPair(mechanism, publicKeyAttributes, privateKeyAttributes, out _, out _);
        }

        /// <summary>
        /// Drops the session without C_CloseSession (the session wrapper's finalizer does not
        /// close it either); used when the driver is finalized or the handle is stale.
        /// </summary>
        internal void ForgetSession()
        {
            _session = null;
        }

        /// <summary>The open session, opened on first use.</summary>
        private ISession Session
        {
            get
            {
                if (_session == null)
                {
                    _session = _slot.OpenSession(_readOnly ? SessionType.ReadOnly : SessionType.ReadWrite);
                }
                return _session;
            }
        }

        /// <summary>Reads the session info; a session the token no longer knows is replaced by a new one.</summary>
        private void CheckSession()
        {
            if (_session != null)
            {
                try
                {
                    _session.GetSessionInfo();
                    return;
                }
                catch (Pkcs11Exception ex) when (ex.RV == CKR.CKR_SESSION_HANDLE_INVALID || ex.RV == CKR.CKR_SESSION_CLOSED)
                {
                    ForgetSession();
                }
            }
            Session.GetSessionInfo();
        }

        private List<Pkcs11KeyInfo> ReadKeys()
        {
            var keys = new List<Pkcs11KeyInfo>();
            var wanted = new List<CKA> { CKA.CKA_CLASS, CKA.CKA_ID, CKA.CKA_LABEL };
            foreach (CKO objectClass in new[] { CKO.CKO_PRIVATE_KEY, CKO.CKO_PUBLIC_KEY })
            {
                foreach (IObjectHandle handle in FindObjects(objectClass, null))
                {
                    List<IObjectAttribute> values = Session.GetAttributeValue(handle, wanted);
                    keys.Add(new Pkcs11KeyInfo(values[0].GetValueAsUlong(), BytesOf(values[1]), TextOf(values[2])));
                }
            }
            return keys;
        }

        private List<Pkcs11CertificateInfo> ReadCertificates()
        {
            var certificates = new List<Pkcs11CertificateInfo>();
            var wanted = new List<CKA> { CKA.CKA_LABEL, CKA.CKA_ID, CKA.CKA_VALUE };
            foreach (IObjectHandle handle in FindObjects(CKO.CKO_CERTIFICATE, null))
            {
                List<IObjectAttribute> values = Session.GetAttributeValue(handle, wanted);
                byte[] value = BytesOf(values[2]);
                certificates.Add(new Pkcs11CertificateInfo(TextOf(values[0]), BytesOf(values[1]), value, SubjectOf(value)));
            }
            return certificates;
        }

        /// <summary>Finds the objects of a class, limited to one CKA_ID when ckaId is not null.</summary>
        private List<IObjectHandle> FindObjects(CKO objectClass, byte[] ckaId)
        {
            var factory = Pkcs11Admin.Instance.Factories.ObjectAttributeFactory;
            var template = new List<IObjectAttribute> { factory.Create(CKA.CKA_CLASS, objectClass) };
            if (ckaId != null)
            {
                template.Add(factory.Create(CKA.CKA_ID, ckaId));
            }
            return Session.FindAllObjects(template);
        }

        private static byte[] BytesOf(IObjectAttribute attribute)
        {
            byte[] value = attribute.CannotBeRead ? null : attribute.GetValueAsByteArray();
            return value ?? new byte[0];
        }

        private static string TextOf(IObjectAttribute attribute)
        {
            string value = attribute.CannotBeRead ? null : attribute.GetValueAsString();
            return value ?? string.Empty;
        }

        /// <summary>The X.500 subject of a DER certificate, or null when the value is not a certificate.</summary>
        private static string SubjectOf(byte[] der)
        {
            try
            {
                X509Certificate certificate = new X509CertificateParser().ReadCertificate(der);
                return certificate?.SubjectDN.ToString();
            }
            catch (CertificateException)
            {
                return null;
            }
        }
    }
}
