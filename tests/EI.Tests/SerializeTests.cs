/*
 * Checks EIInfo.Serialize and Deserialize as a byte round trip. The first test uses one block with
 * one column of each of seventeen types, holding a full row, a row of nulls, a deleted row and a
 * primary key. Further cases cover decimals at edge values and two kinds of broken input: one with
 * an altered count and one that ends early.
 */
using System;
using System.Data;
using EI;
using Xunit;

namespace EI.Tests
{
    public class SerializeTests
    {
        /// <summary>
        /// ColumnTypes and Values pair up by index: column Cn has type ColumnTypes[n] and holds
        /// Values[n] in row 0.
        /// </summary>
        private static readonly Type[] ColumnTypes =
        {
            typeof(char), typeof(sbyte), typeof(short), typeof(int), typeof(long), typeof(byte), typeof(ushort),
            typeof(uint), typeof(ulong), typeof(float), typeof(double), typeof(string), typeof(decimal),
            typeof(DateTime), typeof(TimeSpan), typeof(byte[]), typeof(bool)
        };

        /// <summary>
        /// Several values sit past a smaller type's range: 4000000000 is beyond int and the ulong
        /// is beyond long. The decimal is negative with scale 2, and the string is non-ASCII.
        /// </summary>
        private static readonly object[] Values =
        {
            'x', (sbyte)-5, (short)-300, -70000, -5000000000L, (byte)200, (ushort)60000,
            4000000000u, 10000000000000000000ul, 1.5f, -2.25, "值", -1.50m,
            new DateTime(2021, 3, 4, 5, 6, 7), TimeSpan.FromMinutes(90), new byte[] { 1, 2, 3 }, true
        };

        private static EIInfo Message()
        {
            var info = new EIInfo();
            info.sys_info.msg = "hello";
            // Tables[0] is the block a new EIInfo already holds; it is renamed ALL.
            var block = info.Tables[0];
            block.TableName = "ALL";
            for (int c = 0; c < ColumnTypes.Length; c++)
                block.Columns.Add("C" + c, ColumnTypes[c]);
            block.Rows.Add(Values);
            // Row 1 is all null apart from C3, which is set to 1 below.
            block.Rows.Add(new object[ColumnTypes.Length]);
            block.PrimaryKey = new[] { block.Columns["C3"] };
            block.Rows[1]["C3"] = 1;
            return info;
        }

        [Fact]
        public void RoundTripKeepsEveryTypeNullsAndPrimaryKey()
        {
            EIInfo sent = Message();
            var deletedValues = new object[ColumnTypes.Length];
            deletedValues[3] = 2;
            // A third row with C3 = 2 is accepted and then deleted, so its state is Deleted when
            // serialized.
            DataRow deleted = sent.Tables[0].Rows.Add(deletedValues);
            deleted.AcceptChanges();
            deleted.Delete();
            EIInfo back = EIInfo.Deserialize(sent.Serialize());

            Assert.Equal("hello", back.sys_info.msg);
            DataTable block = back.Tables["ALL"];
            for (int c = 0; c < ColumnTypes.Length; c++)
            {
                Assert.Equal(ColumnTypes[c], block.Columns[c].DataType);
                Assert.Equal(Values[c], block.Rows[0][c]);
                // C3 of row 1 holds 1, so it is checked separately.
                if (c != 3) Assert.Equal(DBNull.Value, block.Rows[1][c]);
            }
            Assert.Equal(1, block.Rows[1]["C3"]);
            // The deleted row does not arrive: there are two rows, not three.
            Assert.Equal(2, block.Rows.Count);
            Assert.Equal(new[] { "C3" }, Array.ConvertAll(block.PrimaryKey, col => col.ColumnName));
        }

        [Fact]
        public void DecimalKeepsSignAndScale()
        {
            var info = new EIInfo();
            info.Tables[0].Columns.Add("D", typeof(decimal));
            // Edge cases: three decimal places, trailing zeros, zero, and decimal.MinValue.
            foreach (decimal value in new[] { -0.001m, 123456789012.3400m, 0m, -79228162514264337593543950335m })
                info.Tables[0].Rows.Add(value);
            DataTable back = EIInfo.Deserialize(info.Serialize()).Tables[0];
            Assert.Equal("-0.001", back.Rows[0][0].ToString());
            // ToString shows that the scale survives, since the trailing zeros stay.
            Assert.Equal("123456789012.3400", back.Rows[1][0].ToString());
            Assert.Equal(0m, back.Rows[2][0]);
            Assert.Equal(-79228162514264337593543950335m, back.Rows[3][0]);
        }

        [Fact]
        public void CorruptStreamFailsWithTheResourceMessage()
        {
            var info = new EIInfo();
            info.Tables[0].Columns.Add("N", typeof(int));
            info.Tables[0].Rows.Add(7);
            byte[] data = info.Serialize();
            // The column body repeats the row count (1) after caption, max length, precision and decimals.
            byte[] marker = { 1, 0, 0, 0, 7, 0, 0, 0 };
            // IndexOf returns the last match, the one nearest the row data.
            int at = IndexOf(data, marker);
            // Changing that count to 2 makes it disagree with the rows read, and Deserialize
            // reports this with a message containing 行数.
            data[at] = 2;
            var error = Assert.Throws<ApplicationException>(() => EIInfo.Deserialize(data));
            Assert.Contains("行数", error.Message);

            // A stream that ends before its data is complete surfaces as EndOfStreamException, not
            // ApplicationException.
            Assert.Throws<System.IO.EndOfStreamException>(() => EIInfo.Deserialize(new byte[] { 1, 0, 1, 32, 0, 255, 255, 255, 255 }));
        }

        /// <summary>
        /// Scans from the last possible start back to 0 and returns the first full match it meets,
        /// which is the last occurrence. It returns -1 if there is none, including when part is
        /// longer than data.
        /// </summary>
        private static int IndexOf(byte[] data, byte[] part)
        {
            for (int i = data.Length - part.Length; i >= 0; i--)
            {
                int j = 0;
                while (j < part.Length && data[i + j] == part[j]) j++;
                if (j == part.Length) return i;
            }
            return -1;
        }
    }
}
