/*
 * Defines in code the schema that ReadXml fills from IPLAT4C.xml. Six tables are chained by nested
 * relations, and each child table holds a hidden int column that points at the auto-incremented id
 * of its parent row, which turns nested elements into parent and child rows. Attribute values are
 * string columns, except Server's Port, which is a ushort. Row classes give typed getters and
 * child lookups through the relation names that Nest builds.
 */
using System;
using System.Data;

namespace TALSADEX
{
    /// <summary>
    /// IPLAT4C.xml的类型化数据集：Configurations → Configuration → Project、Partitions → Partition → Server。
    /// </summary>
    public class ProjectConfigFile : DataSet
    {
        public ProjectConfigFile()
        {
            DataSetName = "ProjectConfigFile";
            Tables.Add(Configurations = new ConfigurationsDataTable());
            Tables.Add(Configuration = new ConfigurationDataTable());
            Tables.Add(Project = new ProjectDataTable());
            Tables.Add(Partitions = new PartitionsDataTable());
            Tables.Add(Partition = new PartitionDataTable());
            Tables.Add(Server = new ServerDataTable());
            // Nest names each relation parent_child; for example, Configuration and Project give
            // "Configuration_Project", the name GetProjectRows looks up.
            Nest(Configurations, Configuration, "Configurations_Id");
            Nest(Configuration, Project, "Configuration_Id");
            Nest(Configuration, Partitions, "Configuration_Id");
            Nest(Partitions, Partition, "Partitions_Id");
            Nest(Partition, Server, "Partition_Id");
        }

        private void Nest(DataTable parent, DataTable child, string key)
        {
            // Nested makes child rows read and write as elements inside their parent element.
            // Adding the relation also adds constraints, so the parent id column must stay unique,
            // which the auto-increment ids ensure.
            Relations.Add(parent.TableName + "_" + child.TableName, parent.Columns[key], child.Columns[key]).Nested = true;
        }

        public ConfigurationsDataTable Configurations { get; private set; }
        public ConfigurationDataTable Configuration { get; private set; }
        public ProjectDataTable Project { get; private set; }
        public PartitionsDataTable Partitions { get; private set; }
        public PartitionDataTable Partition { get; private set; }
        public ServerDataTable Server { get; private set; }

        public class ConfigurationsDataTable : TypedTable<ConfigurationsRow>
        {
            public ConfigurationsDataTable() : base("Configurations")
            {
                // The auto-incremented id that child rows point back to.
                Hidden("Configurations_Id", true);
                Attributes("Default");
            }
        }

        public class ConfigurationDataTable : TypedTable<ConfigurationRow>
        {
            public ConfigurationDataTable() : base("Configuration")
            {
                Hidden("Configuration_Id", true);
                Attributes("Name");
                // Not auto-incremented, because it holds the id of the enclosing Configurations
                // row.
                Hidden("Configurations_Id", false);
            }
        }

        public class ProjectDataTable : TypedTable<ProjectRow>
        {
            public ProjectDataTable() : base("Project")
            {
                Attributes("UPDATEURL", "HELPURL", "DESKTOPLINKNAME", "LAYER");
                Hidden("Configuration_Id", false);
            }
        }

        public class PartitionsDataTable : TypedTable<PartitionsRow>
        {
            public PartitionsDataTable() : base("Partitions")
            {
                Hidden("Partitions_Id", true);
                Attributes("Default");
                Hidden("Configuration_Id", false);
            }
        }

        public class PartitionDataTable : TypedTable<PartitionRow>
        {
            public PartitionDataTable() : base("Partition")
            {
                Hidden("Partition_Id", true);
                Attributes("PartName", "Middleware", "WebProxy");
                Hidden("Partitions_Id", false);
            }
        }

        public class ServerDataTable : TypedTable<ServerRow>
        {
            public ServerDataTable() : base("Server")
            {
                Attributes("Address");
                // Port is typed as ushort, so its values must fall in 0 to 65535.
                Columns.Add("Port", typeof(ushort)).ColumnMapping = MappingType.Attribute;
                Hidden("Partition_Id", false);
            }
        }

        public class ConfigurationsRow : DataRow
        {
            internal ConfigurationsRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Throws InvalidCastException when the Default attribute is missing.
            /// </summary>
            public string Default { get { return (string)this["Default"]; } }
        }

        public class ConfigurationRow : DataRow
        {
            internal ConfigurationRow(DataRowBuilder builder) : base(builder) { }
            public string Name { get { return (string)this["Name"]; } }
            public ProjectRow[] GetProjectRows() { return ProjectDataTable.Children<ProjectRow>(this, "Configuration_Project"); }
            public PartitionsRow[] GetPartitionsRows() { return PartitionsDataTable.Children<PartitionsRow>(this, "Configuration_Partitions"); }
        }

        public class ProjectRow : DataRow
        {
            internal ProjectRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Unlike the other getters, this returns null when the LAYER attribute is missing
            /// instead of throwing.
            /// </summary>
            public string LAYER { get { return IsNull("LAYER") ? null : (string)this["LAYER"]; } }
        }

        public class PartitionsRow : DataRow
        {
            internal PartitionsRow(DataRowBuilder builder) : base(builder) { }
            public string Default { get { return (string)this["Default"]; } }
            /// <summary>
            /// Call this before Default, which throws when the attribute is missing.
            /// </summary>
            public bool IsDefaultNull() { return IsNull("Default"); }
            public PartitionRow[] GetPartitionRows() { return PartitionDataTable.Children<PartitionRow>(this, "Partitions_Partition"); }
        }

        public class PartitionRow : DataRow
        {
            internal PartitionRow(DataRowBuilder builder) : base(builder) { }
            public string PartName { get { return (string)this["PartName"]; } }
            public string Middleware { get { return (string)this["Middleware"]; } }
            public ServerRow[] GetServerRows() { return ServerDataTable.Children<ServerRow>(this, "Partition_Server"); }
        }

        public class ServerRow : DataRow
        {
            internal ServerRow(DataRowBuilder builder) : base(builder) { }
            public string Address { get { return (string)this["Address"]; } }
            /// <summary>
            /// Unboxes directly, so a missing Port throws.
            /// </summary>
            public ushort Port { get { return (ushort)this["Port"]; } }
        }
    }
}
