/*
 * A dialog lets the user pick one catalog/project pair from the rows of
 * UtilityService.CatalogInfo. The caller may set Catalog before showing it, so that the matching
 * entry is preselected. On load, the designer's placeholder items are replaced by one formatted
 * entry per row. OK parses the chosen entry back into "catalog/project", stores it in Catalog and
 * closes the dialog with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace iPlat4C.EnvDTE
{
    /// <summary>
    /// 选择当前字典分类对话框
    /// </summary>
    public class FormCatalog : XtraForm
    {
        private SimpleButton btnOK;
        private LabelControl labelControl1;
        private ListBox listboxCatalog;
        /// <summary>
        /// Holds "catalog/project". The value set by the caller is read on load and is overwritten
        /// only when OK is clicked.
        /// </summary>
        private string _catalog;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FormCatalog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 选择的分类
        /// </summary>
        public string Catalog
        {
            get { return _catalog; }
            set { _catalog = value; }
        }

        /// <summary>
        /// 窗口载入时进行初始化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormChooseCatalog_Load(object sender, EventArgs e)
        {
            // Stays empty when no row matches Catalog. Formatted items are never empty, so IndexOf
            // later returns -1 and the first item stays selected.
            string strCurCatalog = string.Empty;
            listboxCatalog.Items.Clear();
            // Items are cleared first and only refilled when there is more than one catalog row.
            // With zero or one row, the list stays empty.
            if (UtilityService.CatalogInfo.Rows.Count > 1)
            {
                foreach (System.Data.DataRow row in UtilityService.CatalogInfo.Rows)
                {
                    // The item format is "partition -- catalog/project（description）". The OK
                    // handler parses it back into "catalog/project".
                    string item = string.Format("{0} -- {1}/{2}（{3}）", UtilityService.Partition, row["TTA_CATALOG"].ToString(), row["TTA_PROJECT"].ToString(), row["DESCRIPTION"].ToString());
                    listboxCatalog.Items.Add(item);
                    // Built in the same "catalog/project" form that the OK handler extracts, so a
                    // value returned by this dialog matches its own row on the next load.
                    string catalog = row["TTA_CATALOG"].ToString() + "/" + row["TTA_PROJECT"].ToString();
                    if (catalog == this.Catalog) strCurCatalog = item;
                }
                // The first item is preselected. It is then replaced by the item that matches the
                // current Catalog, if one exists.
                listboxCatalog.SelectedIndex = 0;
                // Example: with Catalog "C1/R1" and rows C0/R0 and C1/R1, index 1 is selected.
                int i = listboxCatalog.Items.IndexOf(strCurCatalog);
                if (i > -1) listboxCatalog.SelectedIndex = i;
            }

        }

        /// <summary>
        /// 传递选择分类并关闭对话框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            string item = listboxCatalog.SelectedItem.ToString();
            // Adding 4 skips " -- ". For the parse to work, the partition must not contain " -- "
            // and catalog/project must not contain the full-width "（". For example, "P -- C/R（D）"
            // yields "C/R".
            string catalogWithDescription = item.Substring(item.IndexOf(" -- ") + 4);
            this.Catalog = catalogWithDescription.Substring(0, catalogWithDescription.IndexOf("（"));
            // Setting DialogResult before Close makes ShowDialog return OK. Closing the window any
            // other way leaves Catalog as the caller set it.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// 释放老资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here, and only on explicit disposal.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 设置窗体参数

        /// <summary>
        /// 窗体控件
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new SimpleButton();
            this.labelControl1 = new LabelControl();
            this.listboxCatalog = new ListBox();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(147, 168);
            this.btnOK.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(78, 32);
            this.btnOK.TabIndex = 25;
            this.btnOK.Text = "确认";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Tahoma", 11F);
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.labelControl1.Location = new System.Drawing.Point(59, 13);
            this.labelControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(228, 49);
            this.labelControl1.TabIndex = 28;
            this.labelControl1.Text = "当前分区下存在多个分类，\r\n请选择需要登录的分类。";
            // 
            // listboxCatalog
            // 
            this.listboxCatalog.FormattingEnabled = true;
            this.listboxCatalog.ItemHeight = 18;
            this.listboxCatalog.Items.AddRange(new object[] {
            "PART1 -- CAT0（制造）",
            "PART1 -- CAT1（铁区）",
            "PART1 -- CAT2（成本）"});
            this.listboxCatalog.Location = new System.Drawing.Point(59, 68);
            this.listboxCatalog.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.listboxCatalog.Name = "listboxCatalog";
            this.listboxCatalog.Size = new System.Drawing.Size(249, 94);
            this.listboxCatalog.TabIndex = 29;
            // 
            // FormCatalog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 18F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(366, 208);
            this.Controls.Add(this.listboxCatalog);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormChooseCatalog";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "分类选择";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FormChooseCatalog_Load);
            this.ResumeLayout(false);

        }

        #endregion 
    }
}
