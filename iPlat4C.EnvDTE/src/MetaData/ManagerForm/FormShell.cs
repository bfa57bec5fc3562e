/*
 * Builds the IDK main window entirely in code. The title and label show the login's project,
 * partition, catalog/TTA project and layer from Constants and UtilityService. Below them are a
 * checkbox list of tables and an apply button. Load opens a fresh Env and fills the list from
 * LoadTableList. The button passes that Env, the layer, the database kind and the checked nodes to
 * FormApplyToDBProgress, shown modally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using iPlat4C.EnvDTE.MetaData.Manager;
using iPlat4C.EnvDTE.MetaData.Util;

namespace iPlat4C.EnvDTE.MetaData.ManagerForm
{
    /// <summary>
    /// IDK主窗口：显示登录选择的工程、分区、分类与层，列出元数据中设计的表，把勾选的表应用到数据库。
    /// </summary>
    public class FormShell : XtraForm
    {
        private TreeList treeTables;
        private SimpleButton btnApplyToDB;
        private Env env;

        public FormShell()
        {
            string chosen = string.Format("{0} / {1} / {2}/{3} / {4}", Constants.ProjectEname, UtilityService.Partition,
                Constants.TTACatalog, Constants.TTAProjectEname, Constants.LayerType);
            Text = "iPlat4C IDK - " + chosen;
            ClientSize = new Size(640, 400);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new LabelControl { Text = "用户 " + Authorization.LoginUserEname + "：" + chosen, Location = new Point(20, 20), AutoSize = true });
            treeTables = new TreeList { Location = new Point(20, 50), Size = new Size(600, 300) };
            treeTables.OptionsView.ShowCheckBoxes = true;
            Controls.Add(treeTables);
            btnApplyToDB = new SimpleButton { Text = "应用到数据库", Location = new Point(500, 360), Size = new Size(120, 27) };
            btnApplyToDB.Click += new EventHandler(btnApplyToDB_Click);
            Controls.Add(btnApplyToDB);
            Load += new EventHandler(FormShell_Load);
        }

        /// <summary>
        /// 显示时打开数据库，列出当前工程、分类下设计的表
        /// </summary>
        private void FormShell_Load(object sender, EventArgs e)
        {
            // If opening the connection or loading the list fails, the error is shown in a message
            // box, env stays null and the list stays empty.
            try
            {
                env = new Env();
                // The release-temp flag comes from the chosen layer, so only TTAReleDTemp reads
                // the twin store.
                treeTables.DataSource = MetaDataTable.LoadTableList(env, Constants.ProjectEname, Constants.LayerType == LayerType.TTAReleDTemp, Constants.TTACatalog);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// 把勾选的表应用到数据库
        /// </summary>
        private void btnApplyToDB_Click(object sender, EventArgs e)
        {
            // The progress form is disposed as soon as its modal dialog returns.
            using (FormApplyToDBProgress form = new FormApplyToDBProgress { Env = env, Layer = Constants.LayerType, DataBaseType = Constants.DataBaseType, TNodes = treeTables.GetAllCheckedNodes() })
                form.ShowDialog(this);
        }
    }
}
