/*
 * Each Env opens its own DbConnection at construction. The provider factory and connection string
 * come from the "IDK" entry by default, and the new Env then becomes the static Current, so the
 * latest one wins for ExecuteScript calls made without an Env. Command only builds the command;
 * the caller disposes it.
 */
using System.Configuration;
using System.Data.Common;

namespace iPlat4C.EnvDTE.MetaData.Util
{
    /// <summary>
    /// IDK打开的数据库连接。提供程序与连接字符串来自配置（connectionStrings中的IDK）。
    /// </summary>
    public class Env
    {
        /// <summary>
        /// 最近打开的Env；不带Env的调用在它的连接上执行。
        /// </summary>
        public static Env Current { get; private set; }

        public DbConnection Connection { get; private set; }

        /// <summary>
        /// When the configuration has no "IDK" entry, settings is null and the other constructor
        /// throws NullReferenceException.
        /// </summary>
        public Env()
            : this(ConfigurationManager.ConnectionStrings["IDK"])
        {
        }

        public Env(ConnectionStringSettings settings)
        {
            Connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection();
            Connection.ConnectionString = settings.ConnectionString;
            Connection.Open();
            // Current is set only after Open succeeds, so a failed open leaves the previous
            // Current in place.
            Current = this;
        }

        public DbCommand Command(string sql, params object[] values)
        {
            DbCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                // Values bind by position. For example, ("T1", "X") gives p0 = "T1" and p1 = "X".
                parameter.ParameterName = "p" + i;
                parameter.Value = values[i];
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
