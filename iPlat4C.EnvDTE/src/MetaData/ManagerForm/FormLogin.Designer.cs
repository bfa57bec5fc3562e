namespace iPlat4C.EnvDTE.MetaData.ManagerForm
{
    partial class FormLogin
    {

        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormLogin));
            this.btnLogin = new DevExpress.XtraEditors.SimpleButton();
            this.lblLayer = new DevExpress.XtraEditors.LabelControl();
            this.lblUser = new DevExpress.XtraEditors.LabelControl();
            this.txtBoxUser = new System.Windows.Forms.TextBox();
            this.comboLayer = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblPwd = new DevExpress.XtraEditors.LabelControl();
            this.txtBoxPwd = new System.Windows.Forms.TextBox();
            this.comboApp = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblAppname = new DevExpress.XtraEditors.LabelControl();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.lblTitle = new DevExpress.XtraEditors.LabelControl();
            this.lblPartion = new DevExpress.XtraEditors.LabelControl();
            this.comboPartion = new DevExpress.XtraEditors.ComboBoxEdit();
            ((System.ComponentModel.ISupportInitialize)(this.comboLayer.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboApp.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboPartion.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // btnLogin
            // 
            this.btnLogin.Enabled = false;
            this.btnLogin.Location = new System.Drawing.Point(427, 196);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(66, 24);
            this.btnLogin.TabIndex = 0;
            this.btnLogin.Text = "登录";
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // lblLayer
            // 
            this.lblLayer.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblLayer.Location = new System.Drawing.Point(229, 175);
            this.lblLayer.Name = "lblLayer";
            this.lblLayer.Size = new System.Drawing.Size(36, 14);
            this.lblLayer.TabIndex = 3;
            this.lblLayer.Text = "层类型";
            // 
            // lblUser
            // 
            this.lblUser.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblUser.Location = new System.Drawing.Point(229, 201);
            this.lblUser.Name = "lblUser";
            this.lblUser.Size = new System.Drawing.Size(36, 14);
            this.lblUser.TabIndex = 8;
            this.lblUser.Text = "用户名";
            // 
            // txtBoxUser
            // 
            this.txtBoxUser.Location = new System.Drawing.Point(278, 198);
            this.txtBoxUser.Name = "txtBoxUser";
            this.txtBoxUser.Size = new System.Drawing.Size(138, 22);
            this.txtBoxUser.TabIndex = 13;
            this.txtBoxUser.Text = "admin";
            // 
            // comboLayer
            // 
            this.comboLayer.Location = new System.Drawing.Point(278, 172);
            this.comboLayer.Name = "comboLayer";
            this.comboLayer.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboLayer.Properties.Items.AddRange(new object[] {
            "产品层",
            "定制层",
            "用户层"});
            this.comboLayer.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboLayer.Size = new System.Drawing.Size(139, 20);
            this.comboLayer.TabIndex = 11;
            // 
            // lblPwd
            // 
            this.lblPwd.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblPwd.Location = new System.Drawing.Point(229, 229);
            this.lblPwd.Name = "lblPwd";
            this.lblPwd.Size = new System.Drawing.Size(36, 14);
            this.lblPwd.TabIndex = 13;
            this.lblPwd.Text = "密   码";
            // 
            // txtBoxPwd
            // 
            this.txtBoxPwd.Location = new System.Drawing.Point(278, 226);
            this.txtBoxPwd.Name = "txtBoxPwd";
            this.txtBoxPwd.PasswordChar = '*';
            this.txtBoxPwd.Size = new System.Drawing.Size(138, 22);
            this.txtBoxPwd.TabIndex = 14;
            this.txtBoxPwd.Text = "admin";
            // 
            // comboApp
            // 
            this.comboApp.Location = new System.Drawing.Point(278, 109);
            this.comboApp.Name = "comboApp";
            this.comboApp.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboApp.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboApp.Size = new System.Drawing.Size(139, 20);
            this.comboApp.TabIndex = 15;
            this.comboApp.EditValueChanged += new System.EventHandler(this.comboApp_EditValueChanged);
            // 
            // lblAppname
            // 
            this.lblAppname.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblAppname.Location = new System.Drawing.Point(229, 112);
            this.lblAppname.Name = "lblAppname";
            this.lblAppname.Size = new System.Drawing.Size(36, 14);
            this.lblAppname.TabIndex = 16;
            this.lblAppname.Text = "项目名";
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(427, 224);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(66, 24);
            this.btnCancel.TabIndex = 17;
            this.btnCancel.Text = "退出";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.Appearance.Font = new System.Drawing.Font("Tahoma", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTitle.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblTitle.Location = new System.Drawing.Point(156, 33);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(359, 29);
            this.lblTitle.TabIndex = 18;
            this.lblTitle.Text = "Integrated Development Kit (IDK)";
            // 
            // lblPartion
            // 
            this.lblPartion.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblPartion.Location = new System.Drawing.Point(229, 145);
            this.lblPartion.Name = "lblPartion";
            this.lblPartion.Size = new System.Drawing.Size(24, 14);
            this.lblPartion.TabIndex = 19;
            this.lblPartion.Text = "分区";
            // 
            // comboPartion
            // 
            this.comboPartion.Location = new System.Drawing.Point(277, 142);
            this.comboPartion.Name = "comboPartion";
            this.comboPartion.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboPartion.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboPartion.Size = new System.Drawing.Size(139, 20);
            this.comboPartion.TabIndex = 20;
            // 
            // FormLogin
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImageLayoutStore = System.Windows.Forms.ImageLayout.Stretch;
            this.BackgroundImageStore = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImageStore")));
            this.ClientSize = new System.Drawing.Size(544, 302);
            this.Controls.Add(this.comboPartion);
            this.Controls.Add(this.lblPartion);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.lblAppname);
            this.Controls.Add(this.comboApp);
            this.Controls.Add(this.txtBoxPwd);
            this.Controls.Add(this.lblPwd);
            this.Controls.Add(this.comboLayer);
            this.Controls.Add(this.txtBoxUser);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.lblLayer);
            this.Controls.Add(this.btnLogin);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormLogin";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "登录";
            this.Load += new System.EventHandler(this.FormLogin_Load);
            ((System.ComponentModel.ISupportInitialize)(this.comboLayer.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboApp.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboPartion.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private DevExpress.XtraEditors.SimpleButton btnLogin;
        private DevExpress.XtraEditors.LabelControl lblLayer;
        private DevExpress.XtraEditors.LabelControl lblUser;
        private System.Windows.Forms.TextBox txtBoxUser;
        private DevExpress.XtraEditors.ComboBoxEdit comboLayer;
        private DevExpress.XtraEditors.LabelControl lblPwd;
        private System.Windows.Forms.TextBox txtBoxPwd;
        private DevExpress.XtraEditors.ComboBoxEdit comboApp;
        private DevExpress.XtraEditors.LabelControl lblAppname;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.XtraEditors.LabelControl lblTitle;
        private DevExpress.XtraEditors.LabelControl lblPartion;
        private DevExpress.XtraEditors.ComboBoxEdit comboPartion;
        

    }
}
