/*
 * Checks that the enum combo helper fills a ComboBox with a List<EpH_CustomPodatak> as its
 * DataSource, one item per enum value. Each item shows the value's lexeme text, or the member name
 * when the enum has none. The tests then select values and read them back as the enum. Each test
 * builds its own Form so the combo is bound on a created control.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    /// <summary>
    /// Enum without lexemes: its items show member names, and EpH_GetLeksemaId gives 0 for its
    /// values.
    /// </summary>
    public enum TestBezLekseme { Nista = 0, Prvi = 1, Drugi = 2 }

    public class EnumComboTests
    {
        /// <summary>
        /// Adds the combo to the form and creates the control before binding, so DataSource and
        /// selection work on a live control. The caller owns and disposes the form.
        /// </summary>
        private static ComboBox NoviCombo(Form f)
        {
            var cmb = new ComboBox();
            f.Controls.Add(cmb);
            f.CreateControl();
            return cmb;
        }

        [Fact]
        public void FillsComboWithLexemeTextsAndReadsSelectedValueBack()
        {
            using (var f = new Form())
            {
                var cmb = NoviCombo(f);
                EpH_EnumComboHelper.EpH_FillComboFromEnum<EpH_EventVrstaZadatka>(cmb);

                var items = (List<EpH_CustomPodatak>)cmb.DataSource;
                // None comes through as the item with ID 0 and an empty name, followed by the
                // other values' IDs.
                Assert.Equal(new[] { 0, 1, 101, 102 }, items.ConvertAll(i => i.ID));
                Assert.Equal("", items[0].Naziv);
                string tekst = Class1.EpH_GetTekstLekseme(EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom.EpH_GetLeksemaId());
                // The lexeme text must be non-empty, otherwise comparing it to the item name would
                // prove nothing.
                Assert.False(string.IsNullOrEmpty(tekst));
                Assert.Equal(tekst, items[1].Naziv);

                EpH_EnumComboHelper.EpH_SetEnumValueFast(cmb, EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom_Varhouse);
                Assert.Equal(EpH_EventVrstaZadatka.EksternoTrebovanjePredlogom_Varhouse, EpH_EnumComboHelper.EpH_GetEnumValue<EpH_EventVrstaZadatka>(cmb));

                EpH_EnumComboHelper.EpH_SelectNoneOrEmpty(cmb);
                // Selecting none on this enum reads back as None.
                Assert.Equal(EpH_EventVrstaZadatka.None, EpH_EnumComboHelper.EpH_GetEnumValue<EpH_EventVrstaZadatka>(cmb));
            }
        }

        [Fact]
        public void EnumWithoutLexemeUsesItsNameAndNoneIsKeptWhenAsked()
        {
            using (var f = new Form())
            {
                var cmb = NoviCombo(f);
                // With these arguments the items come sorted by name, and the zero member stays as
                // an ordinary item named "Nista".
                EpH_EnumComboHelper.EpH_FillComboFromEnum<TestBezLekseme>(cmb, true, false, true);
                var items = (List<EpH_CustomPodatak>)cmb.DataSource;
                Assert.Equal(new[] { "Drugi", "Nista", "Prvi" }, items.ConvertAll(i => i.Naziv));
                Assert.Equal(0, TestBezLekseme.Prvi.EpH_GetLeksemaId());
                Assert.Equal("", TestBezLekseme.Prvi.EpH_GetTextLekseme());

                EpH_EnumComboHelper.EpH_SelectNoneOrEmpty(cmb);
                // When the zero member has a visible item, selecting none picks that item.
                Assert.Equal("Nista", ((EpH_CustomPodatak)cmb.SelectedItem).Naziv);
            }
        }

        [Fact]
        public void FilteredFillKeepsOnlyAllowedValues()
        {
            using (var f = new Form())
            {
                var cmb = NoviCombo(f);
                // Only value 2 is allowed, yet the result is {0, 2}: with these arguments the zero
                // item is kept alongside the allowed values.
                EpH_EnumComboHelper.EpH_FillComboFromEnumFiltered<TestBezLekseme>(cmb, new List<int> { 2 }, true);
                var items = (List<EpH_CustomPodatak>)cmb.DataSource;
                Assert.Equal(new[] { 0, 2 }, items.ConvertAll(i => i.ID));
            }
        }
    }
}
