using System;
using FoxProHelper.DbfExporter.Dbf.Writers;

namespace FoxProHelper.DbfExporter.Dbf
{
    /// <summary>
    /// Base of the attributes that mark a member for DBF export; the writer gives the member's columns
    /// and writes its value into a record.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public abstract class ExportToDBFAttributeBase : Attribute
    {
        public abstract IWriter GetWriter();
    }
}
