/*
 * Serves as the base for the typed tables built in code. It makes the table create rows of type
 * TRow and gives indexed access already cast to TRow. It also has helpers that add
 * attribute-mapped string columns and hidden int link columns, and that return a row's children
 * through a named relation.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace TALSADEX
{
    /// <summary>
    /// 类型化数据表的公共部分：行类型、按序号取行、建列。
    /// </summary>
    public class TypedTable<TRow> : DataTable where TRow : DataRow
    {
        protected TypedTable(string name)
            : base(name)
        {
        }

        public TRow this[int index]
        {
            // Casts the row at the index; an index out of range throws.
            get { return (TRow)Rows[index]; }
        }

        protected override Type GetRowType()
        {
            return typeof(TRow);
        }

        protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
        {
            // The row constructors are internal, so Activator is given NonPublic; TRow must have a
            // constructor that takes a DataRowBuilder.
            return (TRow)Activator.CreateInstance(typeof(TRow), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { builder }, null);
        }

        /// <summary>
        /// 读写XML时作为属性的列。
        /// </summary>
        protected void Attributes(params string[] names)
        {
            foreach (string name in names)
                Columns.Add(name, typeof(string)).ColumnMapping = MappingType.Attribute;
        }

        /// <summary>
        /// 嵌套元素之间的隐藏关联列。
        /// </summary>
        protected DataColumn Hidden(string name, bool autoIncrement)
        {
            // An int column mapped as Hidden links nested elements without appearing in the XML.
            DataColumn column = Columns.Add(name, typeof(int));
            column.ColumnMapping = MappingType.Hidden;
            column.AutoIncrement = autoIncrement;
            return column;
        }

        internal static T[] Children<T>(DataRow row, string relation) where T : DataRow
        {
            // Cast throws if any child row is not of type T.
            return row.GetChildRows(relation).Cast<T>().ToArray();
        }
    }
}
