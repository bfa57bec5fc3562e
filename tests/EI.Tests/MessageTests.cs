/*
 * Exercises EIInfo as a set of numbered blocks, each a table addressed by 1-based row and column
 * numbers or by column name. The first test builds and reads blocks, clones them and exports them
 * to a DataSet. The second converts a block into a typed DataSet. The third writes a block as XML
 * and reads back only the rows still marked selected.
 */
using System;
using System.Data;
using System.IO;
using EI;
using Xunit;

namespace EI.Tests
{
    public class MessageTests
    {
        [Fact]
        public void BuildAndReadBlocks()
        {
            var info = new EIInfo();
            // A new EIInfo starts at LayerType.Customization.
            Assert.Equal(LayerType.Customization, info.sys_info.layer);
            info.sys_info.layer = LayerType.User;
            Assert.Equal(LayerType.User, info.sys_info.layer);
            info.AddColName("NAME");
            info.AddColName("BIRTH");
            info.SetColVal(1, "NAME", "Zhang");
            // Column 2 by number is BIRTH; setting row 2 grows the block to two rows, which GetRow
            // reports.
            info.SetColVal(2, 2, "20200131");
            Assert.Equal(2, info.GetRow(1));
            Assert.Equal("20200131", info.GetColVal(2, "BIRTH"));
            // Cells that were never set read as a single space, not as null or empty.
            Assert.Equal(" ", info.GetColVal(1, 2));
            Assert.Equal(" ", info.GetColVal(2, "NAME"));
            // Index 0 lies outside the 1-based range: column 0 reads as null, and a write to row 0
            // returns false.
            Assert.Null(info.GetColVal(1, 0));
            Assert.False(info.SetColVal(0, 1, "x"));

            // AddNewBlock returns the number of the block it adds, 2 here.
            int second = info.AddNewBlock();
            info.SetBlkName(second, "PEOPLE");
            info.AddColName(second, "OK");
            // The int 1 reads back as the string "1", found through the block's name.
            info.SetColVal(second, 1, "OK", 1);
            Assert.Equal("1", info.GetColVal("PEOPLE", 1, "OK"));
            info.sys_info.flag = -1;
            info.sys_info.msg = "failed";
            Assert.Equal(-1, info.GetSys().flag);

            var copy = new EIInfo();
            // BlockClone copies both blocks, but the copy's second block is named TABLE1 rather
            // than PEOPLE.
            info.BlockClone(info, copy);
            Assert.Equal(2, copy.blk_count);
            Assert.Equal("TABLE1", copy.GetBlkName(2));
            Assert.Equal("Zhang", copy.GetColVal(1, 1, "NAME"));

            var values = new DataSet();
            // GetBlockVal adds one table per block: block 1 at index 0, block 2 under its name
            // PEOPLE.
            info.GetBlockVal(values);
            Assert.Equal("Zhang", values.Tables[0].Rows[0]["NAME"]);
            Assert.Equal("1", values.Tables["PEOPLE"].Rows[0]["OK"]);

            // AddNewBlock makes the new block current, so BlockNow moves from 1 to 3.
            info.BlockNow = 1;
            Assert.Equal(3, info.AddNewBlock());
            Assert.Equal(3, info.BlockNow);
        }

        [Fact]
        public void ConvertToStrongTypeParsesDatesByLengthAndOnlyOneIsTrue()
        {
            var info = new EIInfo();
            info.SetBlkName(1, "T");
            info.AddColName("D");
            info.AddColName("B");
            // One date of each shape, each paired with a flag: 8 digits, 14 digits, empty, a
            // dashed date with a time, and text that is not a date.
            string[] dates = { "20200131", "20200131235959", "", "2020-01-31 08:00", "bad" };
            string[] flags = { "1", "true", "Y", "0", "1" };
            for (int r = 0; r < dates.Length; r++)
            {
                info.SetColVal(r + 1, "D", dates[r]);
                info.SetColVal(r + 1, "B", flags[r]);
            }
            // The table name T and the typed columns D and B are the block's name and column
            // names, so ConvertToStrongType fills this table from block T.
            var target = new DataSet();
            var table = target.Tables.Add("T");
            table.Columns.Add("D", typeof(DateTime));
            table.Columns.Add("B", typeof(bool));
            info.ConvertToStrongType(target);

            Assert.Equal(5, table.Rows.Count);
            // 8 digits parse as a date at midnight; 14 digits add hours, minutes and seconds.
            Assert.Equal(new DateTime(2020, 1, 31), table.Rows[0]["D"]);
            Assert.Equal(new DateTime(2020, 1, 31, 23, 59, 59), table.Rows[1]["D"]);
            // Empty and unparseable values both become DBNull rather than failing the conversion.
            Assert.Equal(DBNull.Value, table.Rows[2]["D"]);
            Assert.Equal(new DateTime(2020, 1, 31, 8, 0, 0), table.Rows[3]["D"]);
            Assert.Equal(DBNull.Value, table.Rows[4]["D"]);
            // Only "1" becomes true; "true", "Y" and "0" all become false.
            Assert.Equal(new object[] { true, false, false, false, true }, Array.ConvertAll(table.Select(), row => row["B"]));
        }

        [Fact]
        public void XmlWrittenForABlockReadsBackItsSelectedRows()
        {
            var info = new EIInfo();
            info.AddColName("A");
            info.AddColName("B");
            info.SetColVal(1, "A", "a1");
            info.SetColVal(1, "B", "b1");
            info.SetColVal(2, "A", "a2");
            info.SetColVal(2, "B", "b2");
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            // Writes block 1 to the file with the names DS, ROWS and urn:t; its rows carry
            // <selected>true.
            info.WriteXmlFile("DS", "ROWS", "urn:t", 1, file);

            var read = new EIInfo();
            string xml = File.ReadAllText(file);
            // 14 is the length of "<selected>true", so the splice turns the last row's marker into
            // "<selected>false".
            int second = xml.LastIndexOf("<selected>true");
            read.ReadXmlStr(1, xml.Substring(0, second) + "<selected>false" + xml.Substring(second + 14));
            // Only the row that is still selected is read back.
            Assert.Equal(1, read.GetRow(1));
            // Columns come back under lower-case names, and the XML holds <b> for B.
            Assert.Equal("b1", read.GetColVal(1, 1, "b"));
            Assert.Contains("<b>b2</b>", info.WriteXmlVal("DS", "ROWS", "urn:t", 1));
            // A target folder that does not exist makes WriteXmlFile throw.
            Assert.ThrowsAny<Exception>(() => info.WriteXmlFile("DS", "ROWS", "urn:t", 1, Path.Combine(file, "missing", "x.xml")));

            // 250 rows of three columns: over 500 elements, and exactly 1000 values; read into block 2.
            var big = new EIInfo();
            string[] names = { "A", "B", "C" };
            foreach (string name in names)
                big.AddColName(name);
            for (int r = 1; r <= 250; r++)
                foreach (string name in names)
                    big.SetColVal(r, name, name + r);
            big.WriteXmlFile("DS", "ROWS", "urn:t", 1, file);
            read = new EIInfo();
            // Block 2 must exist before ReadXmlStr fills it.
            read.AddNewBlock();
            read.ReadXmlStr(2, File.ReadAllText(file));
            Assert.Equal(250, read.GetRow(2));
            // The last cell, C250, shows that the whole file was read.
            Assert.Equal("C250", read.GetColVal(2, 250, "c"));
        }
    }
}
