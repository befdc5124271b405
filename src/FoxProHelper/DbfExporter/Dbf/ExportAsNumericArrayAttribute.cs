/*
 * Attribute that marks a member for DBF export as a run of numeric columns.
 */
using FoxProHelper.DbfExporter.Dbf.Writers;

namespace FoxProHelper.DbfExporter.Dbf
{
    public class ExportAsNumericArrayAttribute : ExportToDBFAttributeBase
    {
        private string _columnNameFormat;
        private string _namingVariableName;
        private byte _fieldSize;
        private byte _decimalPlaces;
        private byte _arrayLength;

        public ExportAsNumericArrayAttribute(string columnNameFormat, string variableName, byte arrayLength, byte fieldSize, byte decimalPlaces)
        {
            _columnNameFormat = columnNameFormat;
            _arrayLength = arrayLength;
            _fieldSize = fieldSize;
            _decimalPlaces = decimalPlaces;
            _namingVariableName = variableName;
        }

        public override IWriter GetWriter()
        {
            // Builds a new writer from the stored settings on each call, passing 1 and the array
            // length to ArrayWriter and the column name format to its inner numeric writer.
            return new ArrayWriter(_namingVariableName, 1, _arrayLength, new NumericFieldWriter(_columnNameFormat, _fieldSize, _decimalPlaces));
        }
    }
}
