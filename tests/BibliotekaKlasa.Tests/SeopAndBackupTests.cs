/*
 * Covers two helpers. The first decides from a status string whether an action may run. The second
 * snapshots a grid's data source and puts it back. The status checks return a bool and pass the
 * refusal text through an out parameter, which is left null on success. EpH_Backup must run for a
 * grid before EpH_Restore, and later edits to the live table do not reach the restored data. A
 * final class checks the static objects that EpAplUtilities provides without any setup in the
 * test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using Xunit;

namespace BibliotekaKlasa.Tests
{
    public class SeopActionTests
    {
        [Fact]
        public void StatusOutsideAllowedListIsRefusedWithActionAndStatusInMessage()
        {
            string poruka;
            var dozvoljeni = new List<EpH_SeopStatus> { EpH_SeopStatus.Draft, EpH_SeopStatus.Sent };
            // The status text matches enum names case-insensitively, so "sent" passes as Sent.
            Assert.True(EpH_SeopActionHelper.EpH_ProveriDozvoljeneStatuse("Slanje", "sent", dozvoljeni, out poruka));
            Assert.Null(poruka);

            // The refusal message names the action and the status's description text, not the raw
            // string.
            Assert.False(EpH_SeopActionHelper.EpH_ProveriDozvoljeneStatuse("Slanje", "Rejected", dozvoljeni, out poruka));
            Assert.Contains("Slanje", poruka);
            Assert.Contains(EpH_SeopActionHelper.GetDescription(EpH_SeopStatus.Rejected), poruka);
        }

        [Fact]
        public void ForbiddenStatusIsRefusedAndMissingOrUnknownStatusFollowTheRules()
        {
            string poruka;
            var zabranjeni = new List<EpH_SeopStatus> { EpH_SeopStatus.Cancelled };
            Assert.False(EpH_SeopActionHelper.EpH_ProveriNedozvoljeneStatuse("Storno", "Cancelled", zabranjeni, out poruka));
            Assert.Contains("Storno", poruka);
            Assert.True(EpH_SeopActionHelper.EpH_ProveriNedozvoljeneStatuse("Storno", "Accepted", zabranjeni, out poruka));

            // An empty status is refused with message 8576.
            Assert.False(EpH_SeopActionHelper.EpH_ProveriDozvoljeneStatuse("Storno", "", zabranjeni, out poruka));
            Assert.Equal(Class1.EpH_GetTekstPoruke(8576), poruka);
            // An empty allowed list refuses a known status with message 8573.
            Assert.False(EpH_SeopActionHelper.EpH_ProveriDozvoljeneStatuse("Storno", "Sent", new List<EpH_SeopStatus>(), out poruka));
            Assert.Equal(Class1.EpH_GetTekstPoruke(8573), poruka);
            // A status the enum does not know is not blocked.
            Assert.True(EpH_SeopActionHelper.EpH_ProveriDozvoljeneStatuse("Storno", "NepoznatStatus", zabranjeni, out poruka));
        }
    }

    public class DataSourceBackupTests
    {
        [Fact]
        public void RestoreBringsBackTheDataAsItWasAtBackup()
        {
            var dt = new DataTable();
            dt.Columns.Add("Naziv", typeof(string));
            dt.Rows.Add("prvi");
            using (var f = new Form())
            {
                var grid = new DataGridView();
                f.Controls.Add(grid);
                grid.DataSource = new BindingSource { DataSource = dt };

                // The backup is taken before the edits. The live table then gets one changed row
                // and one new row.
                EpH_DataSourceBackupManager.EpH_Backup(grid);
                dt.Rows[0]["Naziv"] = "izmenjen";
                dt.Rows.Add("drugi");
                // The deep copy shows the current two rows, but it is a different DataTable
                // object.
                var kopija = (DataTable)((BindingSource)EpH_DataSourceBackupManager.EpH_GetDeepCopyOfDataSource(grid)).DataSource;
                Assert.Equal(2, kopija.Rows.Count);
                Assert.NotSame(dt, kopija);

                // Restore replaces the grid's data source, so the grid shows the single row with
                // its value from backup time.
                EpH_DataSourceBackupManager.EpH_Restore(grid);
                var vraceno = (DataTable)((BindingSource)grid.DataSource).DataSource;
                Assert.Single(vraceno.Rows);
                Assert.Equal("prvi", vraceno.Rows[0]["Naziv"]);

                // A filtered and sorted view comes back with its filter and sort.
                grid.DataSource = new DataView(dt, "Naziv <> 'izmenjen'", "Naziv DESC", DataViewRowState.CurrentRows);
                EpH_DataSourceBackupManager.EpH_Backup(grid);
                EpH_DataSourceBackupManager.EpH_Restore(grid);
                // The view keeps rows other than "izmenjen" in descending order. After the round
                // trip, only "drugi" remains and Sort is unchanged.
                var pogled = (DataView)grid.DataSource;
                Assert.Equal(new[] { "drugi" }, pogled.Cast<DataRowView>().Select(r => (string)r["Naziv"]));
                Assert.Equal("Naziv DESC", pogled.Sort);
            }
        }
    }
}

namespace BibliotekaKlasa.Tests
{
    public class ApplicationStartTests
    {
        [Fact]
        public void LibraryStartObjectsAreCreatedFromTheHostSettings()
        {
            // The culture object follows the current thread's culture, and the system-events
            // helper is left null.
            Assert.NotNull(EpAplUtilities.ASP_COLORTABLE);
            Assert.Equal(System.Threading.Thread.CurrentThread.CurrentCulture.LCID, EpAplUtilities.CULTURE.AspCurrentCulture.LCID);
            Assert.NotNull(EpAplUtilities.ACTIVEFORM_DATA);
            Assert.Null(EpAplUtilities.SYS_EVENTS_HELPER);
        }
    }
}
