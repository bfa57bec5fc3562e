/*
 * Holds process-wide option values, each starting as null or false until ReadArgs assigns all nine
 * fields from the command line.
 */
namespace Pribeto.SR.iPlat4c.ClientVersion
{
    /// <summary>
    /// 命令行选项，由Program填写，Main窗体读取。
    /// </summary>
    public static class Args
    {
        public static string ServerUrl;
        public static string ClientPath;
        /// <summary>
        /// Null means there is no folder filter; otherwise it holds upper-cased folder names.
        /// </summary>
        public static string[] Folders;
        public static bool ExcludeFolders;
        public static bool DeleteBeforeUpdate;
        public static bool RunInBehind;
        public static bool StartEH;
        public static bool StartiPlat4CIDK;
        public static string EH;
    }
}
