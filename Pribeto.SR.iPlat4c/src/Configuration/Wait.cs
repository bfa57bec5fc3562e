/*
 * Defines the small fixed-text window that Project shows while it probes update servers. With
 * ControlBox off it has no close box, so it goes away only when code calls Close on its own
 * thread.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Pribeto.SR.iPlat4c.Configuration
{
    public class Wait : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// All layout lives in InitializeComponent; the form holds one label and no buttons.
        /// </summary>
        public Wait()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器修改
        /// 此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {

            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();

            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(245, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "验证更新服务器设置。第一次需要1至2分钟。";

            // Wait
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(519, 38);
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Name = "Wait";
            this.Text = "Please Wait!";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
