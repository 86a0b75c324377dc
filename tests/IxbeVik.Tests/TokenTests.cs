/*
 * Tests of Mainfrm's token operations and of the token choice window, each on a token recreated by
 * Stage.FreshToken and driven on Ui's thread. Most tests go through OnToken, which recreates the
 * token, loads the driver and logs in through Mainfrm's own methods before running the body. The
 * tests then reload the first slot and check the certificates and keys there by CKA_ID. PFX
 * imports use a file fetched from the service by ServicePfx. The CSR test checks the issued
 * certificate's subject order and compares its modulus with the token's public key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using IxbeVik;
using IxbeVik.Models;
using Net.Pkcs11Admin;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.X509;
using Xunit;

namespace IxbeVik.Tests
{
    [Collection("stage")]
    public class TokenTests
    {
        /// <summary>
        /// This is the driver path that OnToken loads; the choice test deletes the file under the
        /// token folder to make the driver missing.
        /// </summary>
        private const string Driver = @"C:\Windows\SysWOW64\eps2003csp11v2.dll";

        [Fact]
        public void TokenChoice_EpassByDefaultGemaltoOrSafeNet_LoadsTheDriver_OrSaysItIsMissing()
        {
            Stage.FreshToken();
            // Starting from an empty short code shows that the window itself sets it.
            Program.CertType = "Signature";
            Program.TokenShortCode = "";
            try
            {
                Ui.Run(ui =>
                {
                    ui.On<frmChkToken>(f => Priv.Click(f, "BtnSubmit"));
                    frmChkToken choice = new frmChkToken();
                    // The first radio button is checked when the window opens, so submitting it
                    // unchanged gives short code E.
                    Assert.True(Priv.Get<RadioButton>(choice, "rdoePass").Checked);
                    choice.ShowDialog();
                    Assert.True(choice.TokenValid);
                    Assert.Equal("E", Program.TokenShortCode);
                    Assert.Empty(ui.Messages);

                    // Both other choices must load the driver without a message; only the short
                    // code of the last one, I, is checked afterwards.
                    foreach (string token in new[] { "rdoGemalto", "rdoSafeNet" })
                    {
                        choice = new frmChkToken();
                        Priv.Get<RadioButton>(choice, "rdoePass").Checked = false;
                        Priv.Get<RadioButton>(choice, token).Checked = true;
                        choice.ShowDialog();
                        Assert.True(choice.TokenValid, token);
                    }
                    Assert.Equal("I", Program.TokenShortCode);
                    Assert.Empty(ui.Messages);

                    // With the driver file gone, the same submission must fail and show the
                    // not-found message.
                    File.Delete(Path.Combine(Stage.Work, "token", "lib", Driver));
                    choice = new frmChkToken();
                    choice.ShowDialog();
                    Assert.False(choice.TokenValid);
                    Assert.Contains(ui.Messages, t => t.Contains("Token driver not found."));
                });
            }
            finally
            {
                // The token is recreated in finally whether or not the body passed, so later tests
                // start from a fresh one.
                Stage.FreshToken();
            }
        }

        [Fact]
        public void PinPrompt_ReturnsTheTypedPin_OrNullWhenClosed()
        {
            Ui.Run(ui =>
            {
                Mainfrm m = new Mainfrm();
                // The first handler types a PIN and presses OK, so GetTokenPin returns exactly
                // that text.
                ui.On<TokenLog>(f => { Priv.Type(f, "textBoxPin", "24682468"); Priv.Click(f, "BtnOk"); });
                Assert.Equal("24682468", Priv.Call(m, "GetTokenPin"));
                // Registering a second TokenLog handler replaces the first; the next prompt is
                // closed without OK, and GetTokenPin returns null.
                ui.On<TokenLog>(f => f.Close());
                Assert.Null(Priv.Call(m, "GetTokenPin"));
            });
        }

        [Fact]
        public void PfxImport_PutsPrivateKeyPublicKeyAndCertificateUnderOneId()
        {
            // The PFX is fetched from the service on the test thread before OnToken runs.
            byte[] pfx = ServicePfx();
            Mainfrm m = OnToken(m0 =>
            {
                Priv.Set(m0, "UserName", "Vikram Shah");
                Priv.Set(m0, "PfxCertFileName", "x.pfx");
                Assert.True((bool)Priv.Call(m0, "ImportPfxCertificate", "Pfx@1234", pfx));
            });
            Pkcs11Slot slot = Pkcs11Admin.Instance.Library.Slots.First();
            slot.Reload();
            // Single asserts that the import wrote exactly one certificate, and its id must be
            // non-empty.
            byte[] id = slot.Certificates.Single().CkaId;
            Assert.NotEmpty(id);
            // In PKCS#11, object classes 2 and 3 are public and private keys, so exactly one of
            // each must share the certificate's id.
            Assert.Equal(new ulong[] { 2, 3 }, slot.Keys.Where(k => k.CkaId.SequenceEqual(id)).Select(k => k.CkaClass).OrderBy(c => c));
        }

        [Fact]
        public void PfxImport_FromTheWorkFolderOrForSafeNet_GivesEachImportItsOwnId()
        {
            byte[] pfx = ServicePfx();
            OnToken(m =>
            {
                Priv.Set(m, "UserName", "Vikram Shah");
                Priv.Set(m, "PfxCertFileName", "x.pfx");
                // The one-argument overload reads the file from DevicePath plus PfxCertFileName,
                // so the bytes are written there first; the job log serves as the failure message.
                File.WriteAllBytes(Priv.Get<string>(m, "DevicePath") + "x.pfx", pfx);
                Assert.True((bool)Priv.Call(m, "ImportPfxCertificate", "Pfx@1234"), Priv.Get<string>(m, "outputstring"));
                // Importing the same PFX twice through ImportPfxCertificateSafeNet must still give
                // each import a new id.
                Assert.True((bool)Priv.Call(m, "ImportPfxCertificateSafeNet", "Pfx@1234", pfx));
                Assert.True((bool)Priv.Call(m, "ImportPfxCertificateSafeNet", "Pfx@1234", pfx));
            });
            Pkcs11Slot slot = Pkcs11Admin.Instance.Library.Slots.First();
            slot.Reload();
            // Ids are compared as Base64 strings because byte arrays compare by reference; three
            // imports must give three distinct ids.
            Assert.Equal(3, slot.Certificates.Select(c => Convert.ToBase64String(c.CkaId)).Distinct().Count());
            // Each certificate must have its own two key objects.
            Assert.All(slot.Certificates, c => Assert.Equal(2, slot.Keys.Count(k => k.CkaId.SequenceEqual(c.CkaId))));
        }

        [Fact]
        public void Csr_FromTheTokenKey_IsIssuedWithTheSubjectInOrderAndTheTokensKey()
        {
            Mainfrm m = OnToken(m0 =>
            {
                Priv.Set(m0, "UserName", "Asha Rao");
                Priv.Call(m0, "Readexistingkeys");
                // ServerParams supplies the subject values the CSR takes; fields left unset stay
                // null.
                Priv.Set(m0, "ServerParams", new ParamResponse
                {
                    success = "true",
                    message = new ParamMessage
                    {
                        commonName = "Asha Rao", title = "Engineer", serialNumber = "SN2001", countryName = "IN",
                        stateOrProvinceName = "Karnataka", organizationName = "Rao Labs", emailAddress = "asha.rao@example.in", application_id = "2001",
                    },
                });
                Priv.Get<TextBox>(m0, "txtAppNo").Text = "2001";
                // Without a new key pair there is no CSR to send.
                Assert.False((bool)Priv.Call(m0, "CreateCSRFromKeyNew"));
                Assert.DoesNotContain("CSR Generate successfully", Priv.Get<string>(m0, "outputstring"));
                // After a key pair is generated, the CSR is sent and the issued certificate's
                // bytes end up in UserCERcontent.
                Assert.True((bool)Priv.Call(m0, "GenerateKeyPair"));
                Assert.True((bool)Priv.Call(m0, "CreateCSRFromKeyNew"));
            });
            X509Certificate cert = new X509CertificateParser().ReadCertificate(Priv.Get<byte[]>(m, "UserCERcontent"));
            // By the X.500 OIDs, the subject must hold commonName, title, serialNumber,
            // countryName, stateOrProvinceName, organizationName and pseudonym, in that order.
            Assert.Equal(new[] { "2.5.4.3", "2.5.4.12", "2.5.4.5", "2.5.4.6", "2.5.4.8", "2.5.4.10", "2.5.4.65" }, cert.SubjectDN.GetOidList().Cast<object>().Select(o => o.ToString()));
            // The pseudonym is present but empty, matching the empty string
            // AddServerParamToTokenParam gives for that name.
            Assert.Equal(new[] { "Asha Rao", "Engineer", "SN2001", "IN", "Karnataka", "Rao Labs", "" }, cert.SubjectDN.GetValueList().Cast<string>());

            // The slot's private Session is used to search the token for the public key with the
            // id Mainfrm kept in Ckaid.
            ISession session = Priv.Get<ISession>(Pkcs11Admin.Instance.Library.Slots.First(), "Session");
            var a = Pkcs11Admin.Instance.Factories.ObjectAttributeFactory;
            IObjectHandle key = session.FindAllObjects(new List<IObjectAttribute> { a.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY), a.Create(CKA.CKA_ID, Priv.Get<byte[]>(m, "Ckaid")) }).Single();
            byte[] modulus = session.GetAttributeValue(key, new List<CKA> { CKA.CKA_MODULUS })[0].GetValueAsByteArray();
            // BigInteger(1, bytes) reads the modulus as unsigned, so equal moduli show the
            // certificate was issued for the token's own key.
            Assert.Equal(new BigInteger(1, modulus), ((RsaKeyParameters)cert.GetPublicKey()).Modulus);
        }

        // A Mainfrm on a fresh token, the driver loaded and the user logged in by its own calls.
        private static Mainfrm OnToken(Action<Mainfrm> body)
        {
            Stage.FreshToken();
            Pkcs11Admin.Instance.LoadLibrary(Driver, null, null, false, false);
            Mainfrm m = null;
            Ui.Run(ui =>
            {
                m = new Mainfrm();
                // LoadLibraryForToken is expected to return 0 here, and the login uses the default
                // PIN that FreshToken sets.
                Assert.Equal(0, Priv.Call(m, "LoadLibraryForToken"));
                Assert.True((bool)Priv.Call(m, "TokenLogin", "12345678"));
                body(m);
            });
            // The form is returned after the UI thread ends so callers can read its private fields
            // from the test thread.
            return m;
        }

        // The encryption PFX the service issues for 2002, protected by "Pfx@1234".
        private static byte[] ServicePfx()
        {
            // The first call sets the PFX password for applicant 2002, and its reply is ignored.
            // The second returns JSON whose Certfile value is the URL the file is downloaded from;
            // single quotes are swapped for double to form valid JSON.
            frmDocPfx.POST(Stage.RestURL + "/Dscutility/setp12password", "{'application_id':'2002','challenge_code':'ENC2002','certpass':'Pfx@1234','realeseyear':'2'}".Replace('\'', '"'));
            string reply = frmDocPfx.POST(Stage.RestURL + "/Dscutility/getcertificate", "{'Application_id':'2002','Challenge_Code':'ENC2002'}".Replace('\'', '"'));
            using (WebClient client = new WebClient())
                return client.DownloadData(new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(reply)["Certfile"].ToString());
        }
    }
}
