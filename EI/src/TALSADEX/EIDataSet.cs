/*
 * Builds in code a DataSet of partitions (TEPPARTITION, keyed by PART_NAME) and their servers
 * (TEPSERVER), with every column typed as string. The two tables are linked on PART_NAME, so a
 * partition row can list its WSNADDR rows.
 */
using System;
using System.Data;

namespace TALSADEX
{
    /// <summary>
    /// 服务器的分区表（epespartinfo的回复）：TEPPARTITION及其服务器TEPSERVER。
    /// </summary>
    public class EIDataSet : DataSet
    {
        public EIDataSet()
        {
            DataSetName = "EIDataSet";
            Tables.Add(TEPPARTITION = new TEPPARTITIONDataTable());
            Tables.Add(TEPSERVER = new TEPSERVERDataTable());
            // false creates no constraints, so a server row whose PART_NAME matches no partition
            // is accepted but is reached from no partition.
            Relations.Add("TEPPARTITION_TEPSERVER", TEPPARTITION.Columns["PART_NAME"], TEPSERVER.Columns["PART_NAME"], false);
        }

        public TEPPARTITIONDataTable TEPPARTITION { get; private set; }
        public TEPSERVERDataTable TEPSERVER { get; private set; }

        public class TEPPARTITIONDataTable : TypedTable<TEPPARTITIONRow>
        {
            public TEPPARTITIONDataTable() : base("TEPPARTITION")
            {
                foreach (string name in new[] { "PART_NAME", "MIDDLEWARE", "MASTER_PART", "DEFAULT_PART" })
                    Columns.Add(name, typeof(string));
                // The key lets Rows.Find look rows up by PART_NAME and rejects a second row with
                // the same name.
                PrimaryKey = new[] { Columns["PART_NAME"] };
            }

            public TEPPARTITIONRow FindByPART_NAME(string PART_NAME)
            {
                // Returns null when no row has this name.
                return (TEPPARTITIONRow)Rows.Find(PART_NAME);
            }
        }

        public class TEPSERVERDataTable : TypedTable<TEPSERVERRow>
        {
            public TEPSERVERDataTable() : base("TEPSERVER")
            {
                Columns.Add("PART_NAME", typeof(string));
                Columns.Add("WSNADDR", typeof(string));
            }
        }

        public class TEPPARTITIONRow : DataRow
        {
            internal TEPPARTITIONRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// These getters cast directly, so they throw InvalidCastException when the column
            /// holds DBNull.
            /// </summary>
            public string PART_NAME { get { return (string)this["PART_NAME"]; } }
            public string MIDDLEWARE { get { return (string)this["MIDDLEWARE"]; } }
            public string MASTER_PART { get { return (string)this["MASTER_PART"]; } }
            public string DEFAULT_PART { get { return (string)this["DEFAULT_PART"]; } }
            /// <summary>
            /// Uses the relation name that the EIDataSet constructor registers.
            /// </summary>
            public TEPSERVERRow[] GetTEPSERVERRows() { return TEPSERVERDataTable.Children<TEPSERVERRow>(this, "TEPPARTITION_TEPSERVER"); }
        }

        public class TEPSERVERRow : DataRow
        {
            internal TEPSERVERRow(DataRowBuilder builder) : base(builder) { }
            public string WSNADDR { get { return (string)this["WSNADDR"]; } }
        }
    }
}
