using System.Collections.Generic;
using System.IO;

namespace FoxProHelper.DbfExporter.Dbf.Writers
{
    /// <summary>
    /// Gives a DBF file the columns of one member and writes the member's value into a record.
    /// </summary>
    public interface IWriter
    {
        /// <summary>
        /// Columns in record order. naming holds the values of the naming variables (e.g. an array
        /// index) that column name formats refer to as {name}.
        /// </summary>
        IEnumerable<FieldDescriptor> GetFields(IDictionary<string, int> naming);

        /// <summary>
        /// Writes the value as the bytes of its columns at the record's current position.
        /// </summary>
        void Write(object value, Stream record);
    }

    /// <summary>
    /// One DBF column: name, type ('N' numeric), size in bytes and decimal count.
    /// </summary>
    public class FieldDescriptor
    {
        public FieldDescriptor(string name, char type, byte size, byte decimalCount)
        {
            Name = name;
            Type = type;
            Size = size;
            DecimalCount = decimalCount;
        }

        public string Name { get; private set; }
        public char Type { get; private set; }
        public byte Size { get; private set; }
        public byte DecimalCount { get; private set; }
    }
}
