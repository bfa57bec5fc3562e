/*
 * Runs the IDK login dialog. On load it reads iPlat4C.xml from the working directory into a
 * DataSet, lists the project names with the configured default first, and fills the partition list
 * for the chosen project. Login checks the fields, then shows a wait dialog on its own thread
 * while it loads the partition's configuration into Constants and UtilityService, applies the
 * chosen layer, authenticates, and resolves the catalog and project. These steps share static
 * state on Constants, UtilityService and Authorization, and later steps overwrite values set by
 * earlier ones, so their order matters. On success the form hides, shows FormShell modally, and
 * closes once the shell returns.
 */
using DevExpress.Utils;
using DevExpress.XtraEditors;
using iPlat4C.EnvDTE.MetaData.Util;
using System;
using System.Windows.Forms;
using System.Data;
using DevExpress.XtraEditors.Repository;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

namespace iPlat4C.EnvDTE.MetaData.ManagerForm
{
    public partial class FormLogin : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Holds iPlat4C.xml as loaded in FormLogin_Load. getPartionsInfo and GetWebProxy read its
        /// Configuration, Configurations, Partitions and Partition tables.
        /// </summary>
        private DataSet ds = new DataSet();

        public FormLogin()
        {
            InitializeComponent();
        }

        #region 事件
        private void FormLogin_Load(object sender, EventArgs e)
        {
            try
            {
                comboApp.Properties.Items.Clear();
                comboPartion.Properties.Items.Clear();
                ds.ReadXml(".\\iPlat4C.xml");
                // If the XML has no Configuration table, an empty table is used, so the list stays
                // empty and the else branch shows its message.
                List<string> names = (ds.Tables["Configuration"] ?? new DataTable()).AsEnumerable().Select(row => row.Field<string>("NAME")).ToList();
                names.Sort();
                names.ForEach(item => comboApp.Properties.Items.Add(item));

                if (comboApp.Properties.Items.Count > 0)
                {
                    // Moves the default project to the top. For example, names [A, B, C] with
                    // default B become [B, A, C]. If the default is not in the list, Remove does
                    // nothing and Insert still adds it.
                    comboApp.Properties.Items.Remove(ds.Tables["Configurations"].Rows[0]["Default"]);
                    comboApp.Properties.Items.Insert(0, ds.Tables["Configurations"].Rows[0]["Default"]);
                    comboApp.SelectedIndex = 0;
                }
                else
                    DevExpress.XtraEditors.XtraMessageBox.Show("不存在项目，请当前版本iPlat4C.xml！");
                // When no project exists, comboApp has no value, so this only clears the
                // partitions and btnLogin keeps the disabled state set in the designer.
                getPartionsInfo();
                comboLayer.SelectedIndex = 0;
                this.Shown += new EventHandler(FormLogin_Shown);

            }
            catch (System.Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message);
            }
        }

        private void FormLogin_Shown(object sender, EventArgs e)
        {
            // Builds a FormShell on a background thread without showing it, while focus moves to
            // the user name box.
            new Thread(() =>
            {
                Form showForm = new FormShell();
            }) { IsBackground = true }.Start();
            txtBoxUser.Focus();
        }

        #region 事件处理

        private bool ReadConfig(string appName, out string msg)
        {
            msg = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(appName)) return false;
                // Must be set before GetWebProxy, which looks up the partition row by
                // UtilityService.Partition.
                UtilityService.Partition = comboPartion.EditValue.ToString();
                GetWebProxy();

                //读取配置文件xml
                DataTable configInfo = Constants.GetConfigInfo(ConfigType.TTAConnectInfo, UtilityService.Partition);
                // The three-column key lets Rows.Find locate a value by (partition, "MetaData",
                // key). If no row matches, Find returns null, the indexer throws, and the catch
                // shows the error and returns false.
                configInfo.Constraints.Add("PK", new DataColumn[] { configInfo.Columns["CONFIG"], configInfo.Columns["CONFIG_CATEGORY"], configInfo.Columns["CONFIG_CODE"] }, true);

                // These layer and project values are provisional: SetLoginInfo replaces LayerType,
                // and SetCatalog may replace the three project values.
                Constants.DataBaseType = DatabaseKind.ORACLE;
                Constants.LayerType = LayerType.PRODUCTION;
                Constants.TradeEname = Utility.Dencrypt(configInfo.Rows.Find(new object[] { UtilityService.Partition, "MetaData", "TradeEname" })["CONFIG_VALUE"].ToString());
                Constants.ProjectEname = UtilityService.ProjectName;
                Constants.TTACatalog = UtilityService.Catalog;
                Constants.TTAProjectEname = UtilityService.TTAProjectName;

                string tablespaceRuleKey = Utility.Dencrypt(configInfo.Rows.Find(new object[] { UtilityService.Partition, "MetaData", "TableSpaceRule" })["CONFIG_VALUE"].ToString());
                // Parsing is the fallback. Rule text "1" gives CustomL1 and "2" gives CustomL2,
                // while "0", any other number, or non-numeric text such as "x" leave Parsing in
                // place.
                Constants.TableSpaceNameRule = TableSpaceRule.TableSpaceNameRule_Level3_Parsing;
                int ruleValue;
                if (int.TryParse(tablespaceRuleKey, out ruleValue))
                    switch (ruleValue)
                    {
                        case 0: Constants.TableSpaceNameRule = TableSpaceRule.TableSpaceNameRule_Level3_Parsing;
                            break;
                        case 1: Constants.TableSpaceNameRule = TableSpaceRule.TableSpaceNameRule_Level3_CustomL1;
                            break;
                        case 2: Constants.TableSpaceNameRule = TableSpaceRule.TableSpaceNameRule_Level3_CustomL2; 
                            break;
                        default: Constants.TableSpaceNameRule = TableSpaceRule.TableSpaceNameRule_Level3_Parsing;
                            break;
                    }
                return true;
            }
            catch (Exception ex)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private void SetLoginInfo()
        {
            Constants.DataBaseType = DatabaseKind.ORACLE;
            // Maps combo index 0, 1 or 2 to the layer enum and its lower-case name. The designer
            // lists the items as production, customization and user. Any other index leaves the
            // earlier values, which ReadConfig sets to production.
            switch (comboLayer.SelectedIndex)
            {
                case 0: Constants.LayerType = LayerType.PRODUCTION;
                    Authorization.LoginLayerType = "production";
                    break;
                case 1: Constants.LayerType = LayerType.CUSTOMIZATION;
                    Authorization.LoginLayerType = "customization";
                    break;
                case 2: Constants.LayerType = LayerType.USER;
                    Authorization.LoginLayerType = "user";
                    break;
            }
            Authorization.LoginUserEname = txtBoxUser.Text.Trim();
        }

        private bool Login()
        {
            string msg = string.Empty;
            // Only the user name is trimmed for the empty check; a password made of spaces is
            // accepted.
            if (txtBoxUser.Text.Trim() == string.Empty || txtBoxPwd.Text == string.Empty)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("请输入用户号和密码!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                txtBoxUser.Focus();
                return false;
            }
            DevExpress.Utils.WaitDialogForm wait = null;
            // The wait dialog runs its own message loop on another thread, so it must be closed
            // through Invoke on that thread.
            Action closeWait = () => wait.Close();
            new Thread(() =>
            {
                var shown = new DevExpress.Utils.WaitDialogForm("请稍候...", "正在登录");
                shown.HandleCreated += delegate { wait = shown; };
                Application.Run(shown);
            }).Start();
            // The work starts once the dialog's handle exists, so the finally block can always
            // Invoke its Close.
            while (wait == null)
                Thread.Sleep(10);
            try
            {
                // An empty msg here means ReadConfig has already shown its own error, so finally
                // shows nothing more.
                if (!ReadConfig(comboApp.Text.Trim(), out msg)) return false;
                // Runs after ReadConfig so that the chosen layer overrides the production layer
                // set there.
                SetLoginInfo();

                //技术平台用户验证
                if (!Authorization.Login(txtBoxUser.Text.Trim(), txtBoxPwd.Text))
                {
                    // Returned failures still pass through finally, which closes the wait dialog
                    // and shows this text.
                    msg = "用户名或密码错误!";
                    txtBoxPwd.Focus();
                    return false;
                }
                else
                {
                    //分区下有多个工程项目，来自UGP+配置及读入
                    SetCatalog();
                    // SetCatalog closes this form when no catalog can be used; login stops there.
                    if (IsDisposed) return false;
                }

                // All four values must be non-empty after SetCatalog. Otherwise the throw is
                // caught below and its text is shown through msg.
                if (string.IsNullOrEmpty(Constants.ProjectEname) || string.IsNullOrEmpty(Constants.TradeEname) ||
                    string.IsNullOrEmpty(Constants.TTACatalog) || string.IsNullOrEmpty(Constants.TTAProjectEname))
                {
                    throw new System.Exception("读取配置出错：配置信息不完全或存在空值！");
                }
            }
            catch(System.Exception ex)
            {
                msg = ex.Message;
                return false;
            }
            finally
            {
                //关闭锁屏
                if (wait != null)
                    wait.Invoke(closeWait);

                if (msg != string.Empty)
                    DevExpress.XtraEditors.XtraMessageBox.Show(msg, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return true;
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            if (Login())
            {
                // The login form stays hidden while the shell runs modally and closes only after
                // the shell returns.
                Form newForm = new FormShell();
                this.Visible = false;
                newForm.ShowDialog();
                this.Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion
        #endregion

        private void comboApp_EditValueChanged(object sender, EventArgs e)
        {
            getPartionsInfo();
        }

        /// <summary>
        /// Follows the nested XML ids: the project name gives Configuration_Id, that gives
        /// Partitions_Id, and that gives the PartName rows. Login is enabled only when at least one
        /// partition is listed.
        /// </summary>
        private void getPartionsInfo()
        {
            ComboBoxEdit comboBox = comboPartion;
            comboBox.Properties.Items.Clear();

            if (!string.IsNullOrEmpty(Convert.ToString(comboApp.EditValue)))
            {
                // First throws if the name has no matching Configuration row, or the configuration
                // has no Partitions row.
                var configurationId = ds.Tables["Configuration"].AsEnumerable().
                   Where(row => row["Name"].ToString() == comboApp.EditValue.ToString()).
                   Select(row => row.Field<int>("Configuration_Id")).First();

                var partitionsId = ds.Tables["Partitions"].AsEnumerable().
                   Where(row => Convert.ToInt32(row["Configuration_Id"]) == configurationId).
                   Select(row => row.Field<int>("Partitions_Id")).First();

                var names = ds.Tables["Partition"].AsEnumerable().
                        Where(row => Convert.ToInt32(row["Partitions_Id"]) == partitionsId).
                        Select(row => row.Field<string>("PartName")).ToList();

                names.Sort();
                names.ForEach(item => comboBox.Properties.Items.Add(item));

                if (comboBox.Properties.Items.Count > 0)
                {
                    comboBox.SelectedIndex = 0;
                    btnLogin.Enabled = true;
                }
                else
                {
                    btnLogin.Enabled = false;
                    DevExpress.XtraEditors.XtraMessageBox.Show("该项目不存在分区，请检查当前版本iPlat4C.xml！");
                }
            }
        }

        private void GetWebProxy()
        {
            try
            {
                // The BGES partition must appear exactly once. Its WebProxy becomes IDKUrl, and
                // the selected partition's WebProxy becomes ProjectDevUrl.
                DataRow[] rows = ds.Tables["Partition"].Select("PartName='BGES'");
                if (rows.Count() != 1)
                    throw new Exception("不存在分区[BGES]！");
                UtilityService.IDKUrl = rows[0]["WebProxy"].ToString();

                rows = ds.Tables["Partition"].Select(string.Format("PartName='{0}'", UtilityService.Partition));
                if (rows.Count() != 1)
                    throw new Exception(string.Format("不存在分区[{0}]！", UtilityService.Partition));
                UtilityService.ProjectDevUrl = rows[0]["WebProxy"].ToString();
            }
            catch (Exception)
            {
                // Any failure, including a missing table or column, is replaced by this one
                // message, which ReadConfig then shows.
                throw new Exception("当前版本iPlat4C.xml有误，请重新选择后再试！");
            }
        }

        /// <summary>
        /// 根据分区获取Catalog，ProjectName，TTAProjectName
        /// </summary>
        private void SetCatalog()
        {
            // With several catalog rows the user picks one, returned as "catalog/project". For
            // example, "CAT1/PRJ1" gives Catalog CAT1 and TTAProjectName PRJ1.
            if (UtilityService.CatalogInfo.Rows.Count > 1)
            {
                FormCatalog form = new FormCatalog();
                form.ShowDialog();

                //用户未选择Catalog
                if (string.IsNullOrEmpty(form.Catalog))
                {
                    // Closing disposes this form, which Login checks right after this call.
                    this.Close();
                    return;
                }

                UtilityService.Catalog = form.Catalog.Split(new char[] { '/' })[0];
                UtilityService.TTAProjectName = form.Catalog.Split(new char[] { '/' })[1];

                // ISMASTER and PROJECT are updated only when exactly one row matches the
                // partition, catalog and project. Otherwise they keep their earlier values.
                DataRow[] row = UtilityService.CatalogInfo.Select(string.Format("PARTITION='{0}'and TTA_CATALOG='{1}' and TTA_PROJECT='{2}'",
                                                                     UtilityService.Partition, UtilityService.Catalog, UtilityService.TTAProjectName));
                if (row.Length == 1)
                {
                    // Only the text "1" counts as a master partition.
                    UtilityService.IsMasterPartition = row[0]["ISMASTER"].ToString() == "1";
                    UtilityService.ProjectName = row[0]["PROJECT"].ToString();
                }
            }
            else if (UtilityService.CatalogInfo.Rows.Count == 1)
            {
                UtilityService.Catalog = UtilityService.CatalogInfo.Rows[0]["TTA_CATALOG"].ToString();
                UtilityService.IsMasterPartition = UtilityService.CatalogInfo.Rows[0]["ISMASTER"].ToString() == "1";
                UtilityService.TTAProjectName = UtilityService.CatalogInfo.Rows[0]["TTA_PROJECT"].ToString();
                UtilityService.ProjectName = UtilityService.CatalogInfo.Rows[0]["PROJECT"].ToString();
            }
            else
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("暂未配置当前分区详细信息，请联系管理员！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.Close();
                return;
            }

            // Any empty value closes the form. Otherwise the resolved values replace those
            // ReadConfig copied into Constants.
            if (UtilityService.Catalog == string.Empty || UtilityService.TTAProjectName == string.Empty || UtilityService.ProjectName == string.Empty)
            {
                DevExpress.XtraEditors.XtraMessageBox.Show("当前分区详细信息有误，请联系管理员！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                this.Close();
            }
            else if (UtilityService.Catalog != string.Empty && UtilityService.TTAProjectName != string.Empty && UtilityService.ProjectName != string.Empty)
            {
                //重新赋值
                Constants.ProjectEname = UtilityService.ProjectName;
                Constants.TTACatalog = UtilityService.Catalog;
                Constants.TTAProjectEname = UtilityService.TTAProjectName;
            }
        }
    }
}
