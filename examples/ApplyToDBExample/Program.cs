using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using iPlat4C.EnvDTE.MetaData.ManagerForm;
using iPlat4C.EnvDTE.MetaData.Util;

namespace ApplyToDBExample
{
    /// <summary>
    /// Opens FormApplyToDBProgress for three tables of project DEMO, catalog CAT1, on the database
    /// that App.config names: T_ORDER (new), T_CUSTOMER (one column added, one widened), and
    /// T_NOTDESIGNED (not in the metadata).
    /// </summary>
    class Program
    {
        [STAThread]
        static void Main()
        {
            var env = new Env();
            Seed(env);

            var table = new DataTable();
            foreach (string column in new[] { "TABLE_ENAME", "TABLE_CNAME", "PROJECT_ENAME", "TTA_CATALOG", "SUB_SYSTEM_ENAME" })
                table.Columns.Add(column);
            var tree = new TreeList();
            var nodes = new List<TreeListNode>();
            foreach (string[] row in new[] { new[] { "T_ORDER", "订单" }, new[] { "T_CUSTOMER", "客户" }, new[] { "T_NOTDESIGNED", "未设计" } })
                nodes.Add(tree.AppendNode(table.Rows.Add(row[0], row[1], "DEMO", "CAT1", "SALES"), null));

            Application.EnableVisualStyles();
            Application.Run(new FormApplyToDBProgress { Env = env, Layer = LayerType.PRODUCTION, DataBaseType = DatabaseKind.ORACLE, TNodes = nodes });
        }

        /// <summary>
        /// The designed columns, and T_CUSTOMER as the database holds it before the change.
        /// </summary>
        static void Seed(Env env)
        {
            object[][] columns =
            {
                new object[] { "T_ORDER", "ORDER_NO", "订单号", "VARCHAR2", 20, 0, "N", 1 },
                new object[] { "T_ORDER", "AMOUNT", "金额", "NUMBER", 12, 2, "Y", 2 },
                new object[] { "T_ORDER", "ORDERED_AT", "下单时间", "DATE", 0, 0, "Y", 3 },
                new object[] { "T_CUSTOMER", "ID", "编号", "NUMBER", 10, 0, "N", 1 },
                new object[] { "T_CUSTOMER", "NAME", "名称", "VARCHAR2", 60, 0, "Y", 2 },
                new object[] { "T_CUSTOMER", "PHONE", "电话", "VARCHAR2", 20, 0, "Y", 3 },
            };
            env.Command("DELETE FROM TTA_META_COLUMN WHERE PROJECT_ENAME = @p0", "DEMO").ExecuteNonQuery();
            foreach (object[] c in columns)
                env.Command("INSERT INTO TTA_META_COLUMN (PROJECT_ENAME, TTA_CATALOG, TABLE_ENAME, COLUMN_ENAME, COLUMN_CNAME, DATA_TYPE, DATA_LENGTH, DATA_SCALE, NULLABLE, COLUMN_ORDER) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                    "DEMO", "CAT1", c[0], c[1], c[2], c[3], c[4], c[5], c[6], c[7]).ExecuteNonQuery();
            env.Command("DROP TABLE IF EXISTS T_ORDER").ExecuteNonQuery();
            env.Command("DROP TABLE IF EXISTS T_CUSTOMER").ExecuteNonQuery();
            env.Command("CREATE TABLE T_CUSTOMER (ID NUMBER(10) NOT NULL, NAME VARCHAR2(20))").ExecuteNonQuery();
        }
    }
}
