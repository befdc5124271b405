using System.Collections.Generic;
using System.Windows.Forms;
using BibliotekaKlasa;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class EnumComboTests
    {
        [Fact]
        public void FillsComboWithLexemeTexts()
        {
            using (var f = new Form())
            {
                var cmb = new ComboBox();
                f.Controls.Add(cmb);
                EpH_EnumComboHelper.EpH_FillComboFromEnum<EpH_ImportFajlIzvor>(cmb);
                Assert.Equal(3, cmb.Items.Count);
            }
        }
    }
}
