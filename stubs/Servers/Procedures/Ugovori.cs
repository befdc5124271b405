// Stand-in for the ERP database's contract procedures: a contract's Word template and the values
// of the template's custom properties for that contract.
using Servers.Tds;

namespace Servers.Procedures;

public static class Ugovori
{
    public static void Register()
    {
        // One result set (PropertyName, PropertyValue) of contract @fk_ugovor; @WordTempFile and
        // @FileName are its template's bytes and file name (NULL when the contract has no template).
        Procs.Add("sp_GetUgovorPropertiesAndWordTemp_VFP",
            "@fk_ugovor bigint, @WordTempFile varbinary(max) OUTPUT, @FileName nvarchar(max) OUTPUT", c =>
            {
                c.Query("SELECT PropertyName, PropertyValue FROM UgovorProperty WHERE fk_ugovor = @fk_ugovor ORDER BY id",
                    "PropertyName nvarchar(100), PropertyValue nvarchar(4000)");
                using var rd = c.Cmd("SELECT WordTempFile, FileName FROM UgovorWordTemplate WHERE fk_ugovor = @fk_ugovor").ExecuteReader();
                bool ima = rd.Read();
                c.Out("WordTempFile", ima && !rd.IsDBNull(0) ? rd.GetValue(0) : null);
                c.Out("FileName", ima && !rd.IsDBNull(1) ? rd.GetString(1) : null);
            });
    }
}
