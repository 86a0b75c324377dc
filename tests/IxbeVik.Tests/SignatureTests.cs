using System;
using System.Linq;
using System.Windows.Forms;
using IxbeVik;
using Net.Pkcs11Admin;
using Org.BouncyCastle.X509;
using Xunit;

namespace IxbeVik.Tests
{
    [Collection("stage")]
    public class SignatureTests
    {
        [Fact]
        public void SignatureRow_FromTheList_PutsKeyPairChainAndCertificateOnTheToken()
        {
            Stage.StartService();
            Stage.FreshToken();
            Program.UserType = "S";
            Program.dtoDSCRow = Stage.Login("2001", "SIG2001");
            Ui.Run(ui =>
            {
                ui.On<frmCertType>(f => f.Close());
                ui.On<frmChkToken>(f => Priv.Click(f, "BtnSubmit"));
                frmDSCList list = new frmDSCList();
                list.Show();
                Priv.Call(list, "dataGridDSCList_CellClick", list, new DataGridViewCellEventArgs(0, 0));
                DataGridView grid = Priv.Get<DataGridView>(list, "dataGridDSCList");
                Assert.Null(grid.DataSource);
            });
            Assert.Equal("1", Stage.Row("2001", "SIG2001").dsc_download_status);
            Pkcs11Slot slot = Pkcs11Admin.Instance.Library.Slots.First();
            slot.Reload();
            Assert.Equal(new[] { "ca.cer", "root.cer", "subca.cer" }, slot.Certificates.Where(c => c.CkaId.Length == 0).Select(c => c.CkaLabel).OrderBy(l => l));
            Pkcs11CertificateInfo issued = slot.Certificates.Single(c => c.CkaId.Length > 0);
            Assert.StartsWith("CN=Asha Rao", new X509CertificateParser().ReadCertificate(issued.CkaValue).SubjectDN.ToString());
            Assert.Equal(2, slot.Keys.Count(k => k.CkaId.SequenceEqual(issued.CkaId)));
        }
    }
}
