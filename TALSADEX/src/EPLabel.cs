/*
 * Adds a label whose foreground and background colors the Windows Forms designer can store per
 * culture, while the colors behave exactly as on Label. Both constructors run InitializeComponent,
 * which creates the components container that Dispose later releases.
 */
namespace TALSADEX
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 標準のラベルコントロールにデザイナ上で直接指定可能なプロパティを追加
    /// </summary>
    public class EPLabel : Label
    {
        /// <summary>
        /// コンポーネントのコンテナ
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 初期化
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public EPLabel()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// コンテナ指定付きコンストラクタ
        /// </summary>
        /// <param name="container">追加先のコンテナ</param>
        public EPLabel(IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);

            // The label is added to the given container first, so the container disposes it along
            // with its other components.
            this.InitializeComponent();

        }
        #endregion

        /// <summary>
        /// Localizable(true) lets the designer write this value into culture-specific resources;
        /// the override adds nothing else.
        /// </summary>
        [Localizable(true)]
        public override Color ForeColor
        {
            // getter
            get
            {
                // Reads and writes forward to Label, so behavior matches the base property.
                return base.ForeColor;
            }
            // setter
            set
            {
                base.ForeColor = value;
            }
        } // ForeColor(...)

        /// <summary>
        /// Same attribute as ForeColor, so background colors can also differ per culture.
        /// </summary>
        [Localizable(true)]
        public override Color BackColor
        {
            // getter
            get
            {
                return base.BackColor;
            }
            // setter
            set
            {
                base.BackColor = value;
            }
        } // BackColor(...)

        #region コントロールの破棄
        /// <summary>
        /// 使用されているリソースを破棄
        /// </summary>
        /// <param name="disposing">Dispose動作状況</param>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit Dispose, not from the finalizer
            // path.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            // Base disposal runs in every case.
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。コード エディタで、このメソッドの内容を変更しないでください
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        #endregion

    } // class EPLabel
}
