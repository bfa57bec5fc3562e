/*
 * Starts the IDK WinForms application, using GDI text rendering by default, with FormLogin as the
 * main form until it closes.
 */
using System;
using System.Windows.Forms;
using iPlat4C.EnvDTE.MetaData.ManagerForm;

namespace iPlat4C.EnvDTE
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点：登录窗体。iPlat4C.xml从当前工作目录读取。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormLogin());
        }
    }
}
