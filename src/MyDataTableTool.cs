/*
 * Extension method that adds a column to a DataColumnCollection; the enum's only member,
 * TypeDecimal, leads to a decimal column.
 */
using System.Data;

namespace MyDataTableTool
{
    /// <summary>
    /// 資料欄工具
    /// </summary>
    public static class DataColumnTool
    {
        public enum DataColumnDataType
        {
            TypeDecimal
        }

        /// <summary>加入指定型別的資料欄</summary>
        public static DataColumn Add(this DataColumnCollection Columns, string ColumnName, DataColumnDataType DataType)
        {
            return Columns.Add(ColumnName, typeof(decimal));
        }
    }
}
