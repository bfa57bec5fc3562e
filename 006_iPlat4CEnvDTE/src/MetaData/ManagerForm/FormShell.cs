using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using iPlat4C.EnvDTE.MetaData.Util;

namespace iPlat4C.EnvDTE.MetaData.ManagerForm
{
    /// <summary>
    /// IDK主窗口：显示登录选择的工程、分区、分类与层。
    /// </summary>
    public class FormShell : XtraForm
    {
        public FormShell()
        {
            string chosen = string.Format("{0} / {1} / {2}/{3} / {4}", Constants.ProjectEname, UtilityService.Partition,
                Constants.TTACatalog, Constants.TTAProjectEname, Constants.LayerType);
            Text = "iPlat4C IDK - " + chosen;
            ClientSize = new Size(640, 400);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new LabelControl { Text = "用户 " + Authorization.LoginUserEname + "：" + chosen, Location = new Point(20, 20), AutoSize = true });
        }
    }
}
