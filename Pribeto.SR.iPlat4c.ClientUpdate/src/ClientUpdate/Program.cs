/*
 * Reads the command-line options into Args and then runs the Main form. When help is asked for,
 * the help text goes to the console and a message box instead, and the form is not run. ReadArgs
 * makes ServerUrl end with "/" and ClientPath with the directory separator, upper-cases the
 * Folders list and splits it on commas, and sets each flag from whether its option is present.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Pribeto.SR.iPlat4c.ClientVersion;

namespace Pribeto.SR.iPlat4c.ClientUpdate
{
    static class Program
    {
        internal const string Help =
            "Pribeto.SR.iPlat4c.ClientUpdate.exe [options]\n" +
            "  /ServerUrl:url         更新服务器地址（缺省读取IPLAT4C.xml的UPDATEURL）\n" +
            "  /ClientPath:dir        客户端目录（缺省为本程序所在目录）\n" +
            "  /Folders:a,b           只更新这些目录下的文件（~~ 表示根目录文件）\n" +
            "  /ExcludeFolders        不更新 /Folders 中的目录\n" +
            "  /DeleteBeforeUpdate    下载前先删除旧文件\n" +
            "  /RunInBehind           最小化到托盘运行\n" +
            "  /StartEH               更新后启动EH.exe\n" +
            "  /StartiPlat4CIDK       更新后启动iPlat4C_IDK.exe\n" +
            "  /EH:args               启动参数，__ 代表空格\n" +
            "  /help, /?              显示本帮助";

        [STAThread]
        static void Main(string[] args)
        {
            // ReadArgs runs before any window setup and returns false only when help was asked
            // for.
            if (!ReadArgs(new CommandLine(args)))
            {
                Console.WriteLine(Help);
                MessageBox.Show(Help, "Client Update");
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }

        /// <summary>
        /// 把命令行选项填入Args；要求显示帮助时返回false。
        /// </summary>
        internal static bool ReadArgs(CommandLine commandLine)
        {
            if (commandLine.ShowHelp) return false;
            var options = commandLine.Options;
            Args.ServerUrl = EndWith((string)options["ServerUrl"], "/");
            Args.ClientPath = EndWith((string)options["ClientPath"], Path.DirectorySeparatorChar.ToString());
            string folders = (string)options["Folders"];
            // For example, "bin,~~" becomes {"BIN", "~~"}; a missing or empty value leaves Folders
            // null.
            Args.Folders = string.IsNullOrEmpty(folders) ? null : folders.ToUpper().Split(',');
            // Flags take no value: the option only has to be present.
            Args.ExcludeFolders = options.Contains("ExcludeFolders");
            Args.DeleteBeforeUpdate = options.Contains("DeleteBeforeUpdate");
            Args.RunInBehind = options.Contains("RunInBehind");
            Args.StartEH = options.Contains("StartEH");
            Args.StartiPlat4CIDK = options.Contains("StartiPlat4CIDK");
            Args.EH = (string)options["EH"];
            return true;
        }

        private static string EndWith(string value, string end)
        {
            // A value that already ends with the suffix is returned as it is, so the suffix is
            // never doubled.
            if (string.IsNullOrEmpty(value) || value.EndsWith(end)) return value;
            return value + end;
        }
    }
}
