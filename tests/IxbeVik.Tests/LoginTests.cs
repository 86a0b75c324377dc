using System;
using System.Linq;
using System.Windows.Forms;
using IxbeVik;
using Xunit;

namespace IxbeVik.Tests
{
    [Collection("stage")]
    public class LoginTests
    {
        [Fact]
        public void Start_ShowsTheConfiguredVersionInTheFooter()
        {
            Ui.Run(ui =>
            {
                frmLog login = new frmLog();
                login.Show();
                Label footer = Priv.Get<Label>(login, "labelComp");
                ui.Until(() => footer.Text.EndsWith("| V 1.0.0"));
                Assert.Empty(ui.Messages);
            });
        }
    }
}
