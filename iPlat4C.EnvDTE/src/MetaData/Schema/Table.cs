/*
 * Holds a table's names and its columns in order. Column carries the Oracle type facts that
 * GenerateDiff compares and the DiffMark it sets. Definition renders a column as the DDL text that
 * GenerateScript puts into CREATE and ALTER statements.
 */
using System.Collections.Generic;

namespace iPlat4C.EnvDTE.MetaData.Schema
{
    public enum DiffMark
    {
        Unchanged,
        New,
        Changed
    }

    /// <summary>
    /// 表：英文名、中文名和列。
    /// </summary>
    public class Table
    {
        public Table(string name, string cName)
        {
            Name = name;
            CName = cName;
            Columns = new List<Column>();
        }

        public string Name { get; private set; }
        public string CName { get; private set; }
        public List<Column> Columns { get; private set; }

        public Column Find(string columnName)
        {
            // Matching ignores case and returns the first matching column, or null when none
            // matches.
            return Columns.Find(column => string.Equals(column.Name, columnName, System.StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// 列：Oracle类型（VARCHAR2、NUMBER、DATE等），长度（NUMBER为精度），小数位，可否为空。
    /// </summary>
    public class Column
    {
        public string Name { get; set; }
        public string CName { get; set; }
        public string DataType { get; set; }
        public int Length { get; set; }
        public int Scale { get; set; }
        public bool Nullable { get; set; }
        /// <summary>
        /// Defaults to Unchanged, the enum's zero value, until GenerateTableDiff sets it.
        /// </summary>
        public DiffMark Mark { get; set; }

        /// <summary>
        /// Oracle的列定义，如 NAME VARCHAR2(20) NOT NULL。
        /// </summary>
        public string Definition()
        {
            string type = DataType;
            // Sizes are written only when Length is above 0. NUMBER 10/2 gives NUMBER(10,2),
            // NUMBER 10/0 gives NUMBER(10) and NUMBER 0 gives NUMBER. VARCHAR2 and CHAR take only
            // Length, and any other type, such as DATE, gets no size.
            if (DataType == "NUMBER" && Length > 0)
                type += Scale > 0 ? string.Format("({0},{1})", Length, Scale) : string.Format("({0})", Length);
            else if ((DataType == "VARCHAR2" || DataType == "CHAR") && Length > 0)
                type += string.Format("({0})", Length);
            return Name + " " + type + (Nullable ? "" : " NOT NULL");
        }
    }
}
