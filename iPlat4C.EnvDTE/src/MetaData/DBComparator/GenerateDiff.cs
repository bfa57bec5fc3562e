/*
 * Sets each metadata column's Mark by looking up a column of the same name in the database table,
 * using Table.Find, which ignores case. The Mark is New when none is found, Changed when type,
 * length, scale or nullability differ, and otherwise Unchanged. Columns that exist only in the
 * database get no mark at all.
 */
using iPlat4C.EnvDTE.MetaData.Schema;

namespace iPlat4C.EnvDTE.MetaData.DBComparator
{
    public static class GenerateDiff
    {
        /// <summary>
        /// 对照数据库中的表，标记元数据表的每一列为新增、修改或未变。
        /// </summary>
        public static void GenerateTableDiff(Table metadata, Table database)
        {
            foreach (Column column in metadata.Columns)
            {
                Column current = database.Find(column.Name);
                if (current == null)
                    column.Mark = DiffMark.New;
                else if (current.DataType != column.DataType || current.Length != column.Length
                    || current.Scale != column.Scale || current.Nullable != column.Nullable)
                    column.Mark = DiffMark.Changed;
                else
                    column.Mark = DiffMark.Unchanged;
            }
        }
    }
}
