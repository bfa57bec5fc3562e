/*
 * Runs SQL statements in list order, one disposed DbCommand each, on the given Env or else
 * Env.Current. Executed is raised only after a statement returns, so on the first failure it tells
 * how many ran before it; those earlier statements stay applied.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using iPlat4C.EnvDTE.MetaData.Util;

namespace iPlat4C.EnvDTE.MetaData.Manager
{
    public static class ExecuteScript
    {
        /// <summary>
        /// 执行情况：已执行的语句数。
        /// </summary>
        public class ExecuteInfo
        {
            public int Executed;
        }

        /// <summary>
        /// 依次执行脚本；env为空时在IDK已打开的连接（Env.Current）上执行。出错时停止，错误写入message。
        /// </summary>
        public static bool ApplyToDB(List<string> sqlList, Env env, ExecuteInfo info, ref string message)
        {
            env = env ?? Env.Current;
            foreach (string sql in sqlList)
            {
                try
                {
                    using (DbCommand command = env.Command(sql))
                        command.ExecuteNonQuery();
                    info.Executed++;
                }
                catch (Exception ex)
                {
                    message = ex.Message;
                    return false;
                }
            }
            // Executed is never reset here, so the count adds up across calls that share one
            // ExecuteInfo. For example, an info already at 2 plus three more statements gives
            // "（5条语句）".
            message = string.Format("（{0}条语句）", info.Executed);
            return true;
        }
    }
}
