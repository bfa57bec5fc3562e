/*
 * Reads one table's columns either from Oracle's USER_TAB_COLUMNS dictionary or from the metadata
 * store, lists a project's designed tables, and turns a metadata/database pair into DDL. The store
 * is TTA_META_COLUMN, or its release-temp twin when isReleDTemp is set. GenerateScript acts on
 * each column's Mark, so GenerateDiff.GenerateTableDiff must already have run on the same metadata
 * Table. A database table with no columns is read as one that does not exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using iPlat4C.EnvDTE.MetaData.Schema;
using iPlat4C.EnvDTE.MetaData.Util;

namespace iPlat4C.EnvDTE.MetaData.Manager
{
    public static class MetaDataTable
    {
        /// <summary>
        /// 从数据库字典（USER_TAB_COLUMNS）读取表；数据库中没有该表时列为空。
        /// </summary>
        public static Table LoadTableFromDBDic(Env env, DatabaseKind kind, string tableName, string project, bool withComments)
        {
            Table table = new Table(tableName, null);
            // The name is upper-cased so it matches the dictionary's stored form of unquoted
            // identifiers. A table not in the database returns no rows and so an empty column
            // list.
            using (DbCommand command = env.Command("SELECT COLUMN_NAME, DATA_TYPE, DATA_LENGTH, DATA_PRECISION, DATA_SCALE, NULLABLE FROM USER_TAB_COLUMNS WHERE TABLE_NAME = @p0 ORDER BY COLUMN_ID", tableName.ToUpper()))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Length depends on the type. NUMBER takes DATA_PRECISION, so NUMBER(10,2)
                    // gives Length 10 and Scale 2, while a NUMBER with no precision reads null and
                    // becomes 0. DATE is forced to 0. Any other type takes DATA_LENGTH, so
                    // VARCHAR2(20) gives 20. NULLABLE holds Y or N.
                    string type = reader.GetString(1);
                    table.Columns.Add(new Column
                    {
                        Name = reader.GetString(0),
                        DataType = type,
                        Length = type == "NUMBER" ? ToInt(reader[3]) : type == "DATE" ? 0 : ToInt(reader[2]),
                        Scale = ToInt(reader[4]),
                        Nullable = reader.GetString(5) == "Y"
                    });
                }
            }
            return table;
        }

        /// <summary>
        /// 从元数据读取工程、分类下设计的表；发布临时层读其孪生表。元数据中没有该表时出错。
        /// </summary>
        public static Table LoadTableFromMetadata(Env env, DatabaseKind kind, string tableName, string tableCName, string project, bool isReleDTemp, string catalog)
        {
            Table table = new Table(tableName, tableCName);
            // Only the store name is joined into the SQL text. Project, catalog and table name are
            // bound, in that order, as p0, p1 and p2 by Env.Command.
            using (DbCommand command = env.Command("SELECT COLUMN_ENAME, COLUMN_CNAME, DATA_TYPE, DATA_LENGTH, DATA_SCALE, NULLABLE FROM " + Store(isReleDTemp)
                + " WHERE PROJECT_ENAME = @p0 AND TTA_CATALOG = @p1 AND TABLE_ENAME = @p2 ORDER BY COLUMN_ORDER", project, catalog, tableName))
            using (DbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    table.Columns.Add(new Column
                    {
                        Name = reader.GetString(0),
                        CName = reader.IsDBNull(1) ? null : reader.GetString(1),
                        DataType = reader.GetString(2),
                        Length = ToInt(reader[3]),
                        Scale = ToInt(reader[4]),
                        Nullable = reader.GetString(5) == "Y"
                    });
                }
            }
            // Here an empty result is an error, unlike LoadTableFromDBDic, where it means the
            // table is absent.
            if (table.Columns.Count == 0)
                throw new Exception(string.Format("元数据中不存在表{0}", tableName));
            return table;
        }

        /// <summary>
        /// 元数据中工程、分类下设计的表，每表一行：TABLE_ENAME, TABLE_CNAME, PROJECT_ENAME, TTA_CATALOG, SUB_SYSTEM_ENAME。
        /// 元数据不存放表的中文名与子系统，这两列为空。发布临时层读其孪生表。
        /// </summary>
        public static DataTable LoadTableList(Env env, string project, bool isReleDTemp, string catalog)
        {
            DataTable tables = new DataTable();
            using (DbCommand command = env.Command("SELECT DISTINCT TABLE_ENAME, PROJECT_ENAME, TTA_CATALOG FROM " + Store(isReleDTemp)
                + " WHERE PROJECT_ENAME = @p0 AND TTA_CATALOG = @p1 ORDER BY TABLE_ENAME", project, catalog))
            using (DbDataReader reader = command.ExecuteReader())
                tables.Load(reader);
            // The loaded columns are TABLE_ENAME, PROJECT_ENAME and TTA_CATALOG. Inserting at
            // ordinal 1 and then appending gives the documented five-column order, with both added
            // columns null in every row.
            tables.Columns.Add("TABLE_CNAME").SetOrdinal(1);
            tables.Columns.Add("SUB_SYSTEM_ENAME");
            return tables;
        }

        private static string Store(bool isReleDTemp)
        {
            return isReleDTemp ? "TTA_META_COLUMN_RELED_TEMP" : "TTA_META_COLUMN";
        }

        /// <summary>
        /// 生成把数据库中的表变成元数据所定义的脚本：数据库没有该表时CREATE TABLE，否则ALTER TABLE
        /// 增加新列、修改变化的列。数据库多出的列保留（keepDbColumns）。
        /// </summary>
        public static List<string> GenerateScript(DatabaseKind kind, Table metadata, Table database, bool keepDbColumns)
        {
            List<string> script = new List<string>();
            // With no database columns the whole table is created from every metadata column,
            // ignoring Marks. For example, this gives CREATE TABLE T (A VARCHAR2(20) NOT NULL, B
            // NUMBER(10,2)).
            if (database.Columns.Count == 0)
            {
                script.Add(string.Format("CREATE TABLE {0} ({1})", metadata.Name, string.Join(", ", metadata.Columns.ConvertAll(column => column.Definition()))));
                return script;
            }
            // Unchanged columns produce no statement. MODIFY repeats the column's full definition,
            // including NOT NULL when it is set.
            foreach (Column column in metadata.Columns)
            {
                if (column.Mark == DiffMark.New)
                    script.Add(string.Format("ALTER TABLE {0} ADD {1}", metadata.Name, column.Definition()));
                else if (column.Mark == DiffMark.Changed)
                    script.Add(string.Format("ALTER TABLE {0} MODIFY {1}", metadata.Name, column.Definition()));
            }
            return script;
        }

        private static int ToInt(object value)
        {
            // Null and DBNull become 0, so nullable dictionary fields such as DATA_PRECISION or
            // DATA_SCALE read as "no size".
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }
    }
}
