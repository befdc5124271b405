using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace FoxProHelper.DbfExporter.Dbf.Writers
{
    /// <summary>
    /// A run of arrayLength columns of the element writer, the naming variable counting from
    /// firstIndex; element i of the member's array or list goes to column i, missing elements are
    /// written as null.
    /// </summary>
    public class ArrayWriter : IWriter
    {
        private readonly string _variableName;
        private readonly int _firstIndex;
        private readonly int _arrayLength;
        private readonly IWriter _elementWriter;

        public ArrayWriter(string variableName, int firstIndex, int arrayLength, IWriter elementWriter)
        {
            _variableName = variableName;
            _firstIndex = firstIndex;
            _arrayLength = arrayLength;
            _elementWriter = elementWriter;
        }

        public IEnumerable<FieldDescriptor> GetFields(IDictionary<string, int> naming)
        {
            List<FieldDescriptor> fields = new List<FieldDescriptor>();
            for (int i = 0; i < _arrayLength; i++)
            {
                Dictionary<string, int> elementNaming = new Dictionary<string, int>(naming);
                elementNaming[_variableName] = _firstIndex + i;
                fields.AddRange(_elementWriter.GetFields(elementNaming));
            }
            return fields;
        }

        public void Write(object value, Stream record)
        {
            IList values = value as IList;
            for (int i = 0; i < _arrayLength; i++)
                _elementWriter.Write(values != null && i < values.Count ? values[i] : null, record);
        }
    }
}
