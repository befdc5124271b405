// Stand-in for the ERP database's grid layout procedure: the saved column templates of a form's
// grids for the company and user (read by EpH_LayoutHelper through the host's procedure broker).
using Servers.Tds;

namespace Servers.Procedures;

public static class Raspored
{
    public static void Register()
    {
        // @akcija 0 reads. Rows of the form's templates for the company; a template without a user
        // (kor_id NULL) is shared by every user of the form.
        Procs.Add("sp_PageDataGridColumnsLayout",
            "@sifra_preduzeca int, @jezik_id int, @akcija int, @fk_forma int, @kor_id int",
            c => c.Query(@"SELECT id, DataGridName, DataGridIndex, TemplateName, DaLiDefault, ColumnName FROM DataGridColumnsLayout
                WHERE IFNULL(@akcija, 0) = 0 AND (sifra_preduzeca IS NULL OR sifra_preduzeca = @sifra_preduzeca)
                  AND IFNULL(fk_forma, 0) = IFNULL(@fk_forma, 0) AND (kor_id IS NULL OR kor_id = @kor_id)
                ORDER BY id, rowid",
                "id int, DataGridName nvarchar(128), DataGridIndex int, TemplateName nvarchar(128), DaLiDefault bit, ColumnName nvarchar(128)"));
    }
}
