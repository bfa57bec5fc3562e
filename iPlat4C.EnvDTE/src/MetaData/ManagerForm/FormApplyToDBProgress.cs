/*
 * Shows the progress of applying table definitions to the database, one checked tree node at a
 * time. When the form loads, it starts a BackgroundWorker. For each node the worker loads the
 * table from the database dictionary and from metadata, builds a diff and an SQL script, then
 * applies the script. Each table's result goes back to the UI thread as an OperInfo via
 * ReportProgress. Env, Layer, DataBaseType and TNodes must be set before the form is shown,
 * because Load starts the work at once. Cancelling sets a shared flag that is checked before each
 * table, and the form refuses to close while the worker is busy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using iPlat4C.EnvDTE.MetaData.Util;

namespace iPlat4C.EnvDTE.MetaData.ManagerForm
{
    /// <summary>
    /// 显示应用到数据库的进展情况
    /// </summary>
    public class FormApplyToDBProgress : XtraForm
    {
        /// <summary>
        /// 是否用户主动取消
        /// </summary>
        bool _cancel = false;
        /// <summary>
        /// 现在需要执行什么工作
        /// </summary>
        private LabelControl lblWork;

        /// <summary>
        /// 进展到多少 %
        /// </summary>
        private LabelControl lblPercent;
        /// <summary>
        /// ProgressChanged sets this to each report's percentage, and completion without cancel
        /// forces it to 100.
        /// </summary>
        private ProgressBarControl progressBarControl1;
        /// <summary>
        /// 进展到第几个
        /// </summary>
        private LabelControl lblCount;
        /// <summary>
        /// Disabled after it is clicked and when the worker completes, so cancel can be requested
        /// only while work runs.
        /// </summary>
        private SimpleButton btnCancel;
        private SimpleButton btnClose;
        /// <summary>
        /// Read-only log with one line per table; ProgressChanged clears it when it nears
        /// MaxLength.
        /// </summary>
        private TextBox textBox;
        /// <summary>
        /// DoWork runs off the UI thread, so the labels, bar and log are touched only in
        /// ProgressChanged and RunWorkerCompleted.
        /// </summary>
        private BackgroundWorker backgroundWorker1;
        private iPlat4C.EnvDTE.MetaData.Util.Env _env;
        private LayerType _layer;
        private DatabaseKind _dataBaseType;
        /// <summary>
        /// Each node must expose the columns TABLE_ENAME, TABLE_CNAME, PROJECT_ENAME, TTA_CATALOG
        /// and SUB_SYSTEM_ENAME, which DoWork reads.
        /// </summary>
        private List<TreeListNode> _tNodes;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FormApplyToDBProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 应用Env
        /// </summary>
        public iPlat4C.EnvDTE.MetaData.Util.Env Env
        {
            get { return _env; }
            set { _env = value; }
        }

        /// <summary>
        /// 逻辑环境
        /// </summary>
        public LayerType Layer
        {
            get { return _layer; }
            set { _layer = value; }
        }

        /// <summary>
        /// 数据库类型
        /// </summary>
        public DatabaseKind DataBaseType
        {
            get { return _dataBaseType; }
            set { _dataBaseType = value; }
        }

        /// <summary>
        /// 勾选的表清单
        /// </summary>
        public List<TreeListNode> TNodes
        {
            get { return _tNodes; }
            set { _tNodes = value; }
        }

        /// <summary>
        /// 异步开始执行工作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // The counter is 1-based so the last table reports 100%. With 3 nodes the reports are
            // 1*100/3=33, 66 and 100, using integer division.
            int index = 1;
            foreach (TreeListNode node in TNodes)
            {
                // The flag is checked only between tables, so a table already being applied always
                // finishes. Setting e.Cancel makes RunWorkerCompleted see Cancelled.
                if (_cancel)
                {
                    e.Cancel = true;
                    return;
                }

                string tableName = node.GetDisplayText("TABLE_ENAME");
                string tableCName = node.GetDisplayText("TABLE_CNAME");
                string project = node.GetDisplayText("PROJECT_ENAME");
                string catalog = node.GetDisplayText("TTA_CATALOG");
                string subSys = node.GetDisplayText("SUB_SYSTEM_ENAME");
                OperInfo userState = new OperInfo();
                userState.CurrentIndex = index;
                userState.CurrentObj = tableName;
                try
                {
                    // The database-side definition and the metadata-side definition are both
                    // loaded, and the Layer check decides which flag is passed to the metadata
                    // load.
                    iPlat4C.EnvDTE.MetaData.Schema.Table tableInDB =
                        iPlat4C.EnvDTE.MetaData.Manager.MetaDataTable.LoadTableFromDBDic(Env, DataBaseType, tableName, project, false);
                    iPlat4C.EnvDTE.MetaData.Schema.Table tableInMDTemp =
                        iPlat4C.EnvDTE.MetaData.Manager.MetaDataTable.LoadTableFromMetadata(Env, DataBaseType, tableName, tableCName, project, this.Layer == LayerType.TTAReleDTemp, catalog);

                    // 生成Diff表
                    iPlat4C.EnvDTE.MetaData.DBComparator.GenerateDiff.GenerateTableDiff(tableInMDTemp, tableInDB);

                    // The script is built from the metadata table first and the database table
                    // second.
                    List<string> sqlList = iPlat4C.EnvDTE.MetaData.Manager.MetaDataTable.GenerateScript(DataBaseType, tableInMDTemp, tableInDB, true);
    
                    string stateMsg = string.Empty;

                    // ApplyToDB returns success as a bool and adds detail to stateMsg, which is
                    // appended to the result text.
                    bool result = iPlat4C.EnvDTE.MetaData.Manager.ExecuteScript.ApplyToDB(sqlList, null, new iPlat4C.EnvDTE.MetaData.Manager.ExecuteScript.ExecuteInfo(), ref stateMsg);
                    userState.Msg = result ? "成功！" : "失败！";
                    userState.Msg += stateMsg;
                }
                catch (Exception ex)
                {
                    // Any exception while loading, diffing or applying is recorded as a failure
                    // for this table only, and the loop goes on to the next node.
                    userState.Msg = "失败," + ex.Message;
                }
                // This is reported whether the table succeeded or failed, so every node gets one
                // log line.
                backgroundWorker1.ReportProgress(index * 100 / TNodes.Count, userState);
                index++;
            }
        }

        /// <summary>
        /// Passed boxed through UserState, so each report carries its own copy of the index, table
        /// name and message.
        /// </summary>
        private struct OperInfo
        {
            /// <summary>
            /// 当前操作表的序号
            /// </summary>
            public int CurrentIndex;
            /// <summary>
            /// 当前操作表
            /// </summary>
            public string CurrentObj;
            /// <summary>
            /// 信息
            /// </summary>
            public string Msg;
        }

        /// <summary>
        /// 进展情况改变时需要做的工作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Clears the log once it is over 95% of MaxLength, so new lines still fit.
            if (((float)textBox.Text.Length) / textBox.MaxLength > 0.95) textBox.Clear();
            OperInfo info = (OperInfo)e.UserState;
            progressBarControl1.Position = e.ProgressPercentage;
            this.lblPercent.Text = string.Format("{0}%", e.ProgressPercentage);
            // The total comes from TNodes.Count, the same count used for the percentage.
            this.lblCount.Text = string.Format("{0}/{1}", info.CurrentIndex, TNodes.Count);
            this.lblWork.Text = string.Format("正在建表{0}...", info.CurrentObj);
            textBox.AppendText(string.Format("表[{0}]创建{1}\r\n", info.CurrentObj, info.Msg));
        }

        /// <summary>
        /// 完成后要做的工作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled is true only when DoWork set e.Cancel after seeing the flag.
            if (e.Cancelled) textBox.AppendText("取消!");
            else
            {
                textBox.AppendText("完成!");
                // With an empty TNodes list nothing is reported, so this is the only place the bar
                // reaches 100.
                this.progressBarControl1.EditValue = 100;
            }
            this.lblWork.Text = "处理进度";
            btnCancel.Enabled = false;
        }

        /// <summary>
        /// 窗口载入时进行初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormApplyToDBProgress_Load(object sender, EventArgs e)
        {
            // Resets the sample texts set in InitializeComponent ("50%", "111/121") before any
            // report arrives.
            textBox.Text = string.Empty;
            this.lblPercent.Text = "0%";
            this.lblCount.Text = "0/0";
            _cancel = false;
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// 取消正在进行的处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Only the flag is set; DoWork checks _cancel, not CancellationPending.
            _cancel = true;
            btnCancel.Enabled = false;
        }

        /// <summary>
        /// 关闭对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            
            // Sets the flag DoWork actually checks, along with CancelAsync.
            if (backgroundWorker1.IsBusy)
            {
                _cancel = true;
                backgroundWorker1.CancelAsync();
            }
            // Close raises FormClosing, which cancels the close while the worker is still busy.
            this.Close();
        }

        /// <summary>
        /// 关闭前进行提示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormApplyToDBProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops the form from closing mid-run, so the worker never reports to a closed form.
            if (backgroundWorker1.IsBusy)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 释放资源的时候需要做的
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only when called from Dispose(), not from the
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region 初始化事件
        /// <summary>
        /// 初始化各大控件
        /// </summary>
        private void InitializeComponent()
        {
            this.lblWork = new LabelControl();
            this.lblPercent = new LabelControl();
            this.progressBarControl1 = new ProgressBarControl();
            this.lblCount = new LabelControl();
            this.btnCancel = new SimpleButton();
            this.btnClose = new SimpleButton();
            this.textBox = new TextBox();
            this.backgroundWorker1 = new BackgroundWorker();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // lblWork
            // 
            this.lblWork.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblWork.Location = new System.Drawing.Point(14, 13);
            this.lblWork.Name = "lblWork";
            this.lblWork.Size = new System.Drawing.Size(294, 21);
            this.lblWork.TabIndex = 0;
            this.lblWork.Text = "正在处理...";
            // 
            // lblPercent
            // 
            this.lblPercent.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.lblPercent.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblPercent.Location = new System.Drawing.Point(401, 13);
            this.lblPercent.Name = "lblPercent";
            this.lblPercent.Size = new System.Drawing.Size(174, 21);
            this.lblPercent.TabIndex = 1;
            this.lblPercent.Text = "50%";
            // 
            // progressBarControl1
            // 
            this.progressBarControl1.Location = new System.Drawing.Point(14, 41);
            this.progressBarControl1.Name = "progressBarControl1";
            this.progressBarControl1.Size = new System.Drawing.Size(561, 29);
            this.progressBarControl1.TabIndex = 2;
            // 
            // lblCount
            // 
            this.lblCount.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.lblCount.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblCount.Location = new System.Drawing.Point(281, 77);
            this.lblCount.Name = "lblCount";
            this.lblCount.Size = new System.Drawing.Size(294, 21);
            this.lblCount.TabIndex = 3;
            this.lblCount.Text = "111/121";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(393, 287);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 27);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "取消";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(488, 287);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(87, 27);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "关闭";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // textBox
            // 
            this.textBox.BackColor = System.Drawing.Color.WhiteSmoke;
            this.textBox.Location = new System.Drawing.Point(14, 105);
            this.textBox.Multiline = true;
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            this.textBox.ScrollBars = ScrollBars.Vertical;
            this.textBox.Size = new System.Drawing.Size(560, 174);
            this.textBox.TabIndex = 6;
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // FormApplyToDBProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(589, 328);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblCount);
            this.Controls.Add(this.progressBarControl1);
            this.Controls.Add(this.lblPercent);
            this.Controls.Add(this.lblWork);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormApplyToDBProgress";
            this.Text = "应用到数据库";
            this.FormClosing += new FormClosingEventHandler(this.FormApplyToDBProgress_FormClosing);
            this.Load += new System.EventHandler(this.FormApplyToDBProgress_Load);
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl1.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

    }
}
