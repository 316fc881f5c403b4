/*
 * Packs a flat array into grid rows of eight values each, numbering the rows from zero, for
 * display in an eight-column data grid.
 */
using System.Collections.Generic;

namespace OSACommunicationAssistant.Models
{
    public class DataMatrixLineModel<T>
    {
        public int RowIndex { get; set; }
        public T Data1 { get; set; }
        public T Data2 { get; set; }
        public T Data3 { get; set; }
        public T Data4 { get; set; }
        public T Data5 { get; set; }
        public T Data6 { get; set; }
        public T Data7 { get; set; }
        public T Data8 { get; set; }

        /// <summary>
        /// Null or empty input gives an empty list. Cells past the end of the array get default(T).
        /// For example, 10 bytes give two rows, the second holding two values and six zeros; 10
        /// strings would pad with null.
        /// </summary>
        public static List<DataMatrixLineModel<T>> CreateFrom(T[] source)
        {
            if (source == null || source.Length == 0)
            {
                return new List<DataMatrixLineModel<T>>();
            }
            var result = new List<DataMatrixLineModel<T>>();
            //每行显示8个数据
            const int LIMIT = 8;
            // i steps by eight, so rowIndex always equals i / 8.
            for (int i = 0,length = source.Length, rowIndex = 0; i < length; i += LIMIT)
            {
                DataMatrixLineModel<T> line = new DataMatrixLineModel<T>
                {
                    RowIndex = rowIndex++,
                    Data1 = source[i],
                    Data2 = i + 1 < length ? source[i + 1] : default,
                    Data3 = i + 2 < length ? source[i + 2] : default,
                    Data4 = i + 3 < length ? source[i + 3] : default,
                    Data5 = i + 4 < length ? source[i + 4] : default,
                    Data6 = i + 5 < length ? source[i + 5] : default,
                    Data7 = i + 6 < length ? source[i + 6] : default,
                    Data8 = i + 7 < length ? source[i + 7] : default,
                };
                result.Add(line);
            }
            return result;
        }
    }
}
