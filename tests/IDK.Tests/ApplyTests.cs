/*
 * Tests the IDK metadata tools against a database reached through Env. Design writes column rows
 * into a metadata store for project TEST and catalog C1. The shell test lists those tables in
 * FormShell, checks all but one and clicks apply, reads the progress dialog's log, then checks the
 * real columns through DbColumns. The diff test uses in-memory Table objects only, and the last
 * test reads a table from the released-temp store.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using iPlat4C.EnvDTE.MetaData.DBComparator;
using iPlat4C.EnvDTE.MetaData.Manager;
using iPlat4C.EnvDTE.MetaData.ManagerForm;
using iPlat4C.EnvDTE.MetaData.Schema;
using iPlat4C.EnvDTE.MetaData.Util;
using Xunit;

namespace IDK.Tests
{
    /// <summary>
    /// Applies metadata to the stand-in database that stubs/mariadb/start.sh starts.
    /// </summary>
    public class ApplyTests
    {
        /// <summary>
        /// xUnit makes a new instance, and so a new Env, for every test.
        /// </summary>
        private readonly Env env = new Env();

        /// <summary>
        /// Replaces a table's design. Its old rows for project TEST are deleted first; then each
        /// group of five values (name, type, length, scale, nullable Y/N) becomes one column row.
        /// The group's offset (0, 5, 10 and so on) is stored as COLUMN_ORDER, so the order follows
        /// the arguments. With no columns, the call only clears the table.
        /// </summary>
        private void Design(string store, string table, params object[] columns)
        {
            env.Command("DELETE FROM " + store + " WHERE PROJECT_ENAME = @p0 AND TABLE_ENAME = @p1", "TEST", table).ExecuteNonQuery();
            for (int i = 0; i < columns.Length; i += 5)
                env.Command("INSERT INTO " + store + " (PROJECT_ENAME, TTA_CATALOG, TABLE_ENAME, COLUMN_ENAME, DATA_TYPE, DATA_LENGTH, DATA_SCALE, NULLABLE, COLUMN_ORDER) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    "TEST", "C1", table, columns[i], columns[i + 1], columns[i + 2], columns[i + 3], columns[i + 4], i).ExecuteNonQuery();
        }

        /// <summary>
        /// Reads a table's columns from the database dictionary as definition strings; a table that
        /// does not exist gives an empty array.
        /// </summary>
        private string[] DbColumns(string table)
        {
            var names = new List<string>();
            foreach (Column column in MetaDataTable.LoadTableFromDBDic(env, DatabaseKind.ORACLE, table, "TEST", false).Columns)
                names.Add(column.Definition());
            return names.ToArray();
        }

        [Fact]
        public void ShellAppliesTheCheckedTables()
        {
            Design("TTA_META_COLUMN", "T_TEST_NEW", "ID", "NUMBER", 10, 0, "N", "NAME", "VARCHAR2", 30, 0, "Y");
            // An unknown data type, so creating this table is expected to fail.
            Design("TTA_META_COLUMN", "T_TEST_BAD", "ID", "NOSUCHTYPE", 0, 0, "N");
            Design("TTA_META_COLUMN", "T_TEST_OLD", "ID", "NUMBER", 10, 0, "N", "NOTE", "VARCHAR2", 40, 0, "Y", "AT", "DATE", 0, 0, "Y");
            Design("TTA_META_COLUMN", "T_TEST_UNCHECKED", "ID", "NUMBER", 10, 0, "N");
            // The tables are dropped so each run starts alike. T_TEST_OLD is then recreated with
            // NOTE at length 10 and no AT column, so applying must widen NOTE to 40 and add AT.
            foreach (string table in new[] { "T_TEST_NEW", "T_TEST_OLD", "T_TEST_UNCHECKED" })
                env.Command("DROP TABLE IF EXISTS " + table).ExecuteNonQuery();
            env.Command("CREATE TABLE T_TEST_OLD (ID NUMBER(10) NOT NULL, NOTE VARCHAR2(10))").ExecuteNonQuery();
            // These static settings match the rows Design wrote and are set before the shell is
            // built.
            Constants.ProjectEname = "TEST";
            Constants.TTACatalog = "C1";
            Constants.LayerType = LayerType.PRODUCTION;

            var shell = new FormShell();
            shell.Show();
            // LoginTests.Field returns the control held in the shell's field treeTables.
            var list = LoginTests.Field<ListView>(shell, "treeTables");
            var listed = new List<string>();
            foreach (ListViewItem item in list.Items)
            {
                listed.Add(item.Text);
                item.Checked = item.Text != "T_TEST_UNCHECKED";
            }
            // The list holds all four designed tables, in this order.
            Assert.Equal(new[] { "T_TEST_BAD", "T_TEST_NEW", "T_TEST_OLD", "T_TEST_UNCHECKED" }, listed);

            // The button opens the dialog modally; this timer reads its log once it is done and closes it.
            string log = null;
            // A Windows Forms timer ticks on the UI thread, which keeps pumping messages while the
            // modal dialog is open, so it can watch the dialog while PerformClick is still
            // running.
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                    if (open is FormApplyToDBProgress && !LoginTests.Field<Control>(open, "btnCancel").Enabled)
                    {
                        timer.Stop();
                        log = LoginTests.Field<Control>(open, "textBox").Text;
                        // Closing the dialog ends its modal loop, so PerformClick returns; the
                        // return leaves the loop over OpenForms, which the close changes.
                        open.Close();
                        return;
                    }
            };
            timer.Start();
            LoginTests.Field<Button>(shell, "btnApplyToDB").PerformClick();
            shell.Close();

            Assert.Contains("表[T_TEST_BAD]创建失败！", log);
            Assert.Contains("表[T_TEST_NEW]创建成功！", log);
            // T_TEST_OLD already existed, yet the log reports it like the new tables.
            Assert.Contains("表[T_TEST_OLD]创建成功！", log);
            Assert.DoesNotContain("T_TEST_UNCHECKED", log);
            Assert.EndsWith("完成!", log);
            Assert.Equal(new[] { "ID NUMBER(10) NOT NULL", "NAME VARCHAR2(30)" }, DbColumns("T_TEST_NEW"));
            // NOTE is widened to 40 and AT is added to the existing table.
            Assert.Equal(new[] { "ID NUMBER(10) NOT NULL", "NOTE VARCHAR2(40)", "AT DATE" }, DbColumns("T_TEST_OLD"));
            Assert.Empty(DbColumns("T_TEST_UNCHECKED"));
        }

        [Fact]
        public void DiffMarksAndScripts()
        {
            var metadata = new Table("T", "表");
            metadata.Columns.Add(new Column { Name = "ID", DataType = "NUMBER", Length = 10 });
            metadata.Columns.Add(new Column { Name = "AMOUNT", DataType = "NUMBER", Length = 12, Scale = 2, Nullable = true });
            metadata.Columns.Add(new Column { Name = "NAME", DataType = "VARCHAR2", Length = 20, Nullable = true });
            var database = new Table("T", null);
            // An empty database table makes the whole table one CREATE statement: scale 0 is left
            // out, and columns not marked nullable get NOT NULL.
            Assert.Equal(new[] { "CREATE TABLE T (ID NUMBER(10) NOT NULL, AMOUNT NUMBER(12,2), NAME VARCHAR2(20))" },
                MetaDataTable.GenerateScript(DatabaseKind.ORACLE, metadata, database, true));

            // id matches ID despite its case, AMOUNT differs only in nullability, and EXTRA exists
            // only in the database.
            database.Columns.Add(new Column { Name = "id", DataType = "NUMBER", Length = 10 });
            database.Columns.Add(new Column { Name = "AMOUNT", DataType = "NUMBER", Length = 12, Scale = 2, Nullable = false });
            database.Columns.Add(new Column { Name = "EXTRA", DataType = "DATE", Nullable = true });
            GenerateDiff.GenerateTableDiff(metadata, database);
            // The marks land on the metadata columns: ID unchanged, AMOUNT changed, NAME new.
            Assert.Equal(new[] { DiffMark.Unchanged, DiffMark.Changed, DiffMark.New }, metadata.Columns.ConvertAll(column => column.Mark).ToArray());
            // Only changed and new columns are scripted, as MODIFY and ADD; EXTRA gets no DROP.
            Assert.Equal(new[] { "ALTER TABLE T MODIFY AMOUNT NUMBER(12,2)", "ALTER TABLE T ADD NAME VARCHAR2(20)" },
                MetaDataTable.GenerateScript(DatabaseKind.ORACLE, metadata, database, true));
        }

        [Fact]
        public void ReleasedTempLayerReadsTheTwinStore()
        {
            // Called without columns, Design only clears this table's rows in the ordinary store.
            Design("TTA_META_COLUMN", "T_TEST_TWIN");
            Design("TTA_META_COLUMN_RELED_TEMP", "T_TEST_TWIN", "CODE", "VARCHAR2", 8, 0, "N");
            // With true, the columns come from TTA_META_COLUMN_RELED_TEMP, where Design put CODE.
            Table twin = MetaDataTable.LoadTableFromMetadata(env, DatabaseKind.ORACLE, "T_TEST_TWIN", "孪生", "TEST", true, "C1");
            Assert.Equal("CODE VARCHAR2(8) NOT NULL", twin.Columns[0].Definition());
            Assert.Equal("T_TEST_TWIN", MetaDataTable.LoadTableList(env, "TEST", true, "C1").Rows[0]["TABLE_ENAME"]);
            // With false, the ordinary store is read; it has no columns for this table, so loading
            // throws.
            Assert.Throws<Exception>(() => MetaDataTable.LoadTableFromMetadata(env, DatabaseKind.ORACLE, "T_TEST_TWIN", "孪生", "TEST", false, "C1"));
        }
    }
}
