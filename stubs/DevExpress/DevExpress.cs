// Stand-in for the DevExpress WinForms controls (not served by any registry here): plain WinForms
// controls with only the types and members the IDK (iPlat4C.EnvDTE) calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Near, Center, Far }

    public class TextOptions
    {
        private readonly Label owner;
        internal TextOptions(Label owner) { this.owner = owner; }

        public HorzAlignment HAlignment
        {
            set { owner.TextAlign = value == HorzAlignment.Far ? ContentAlignment.TopRight : value == HorzAlignment.Center ? ContentAlignment.TopCenter : ContentAlignment.TopLeft; }
        }
    }

    public class AppearanceObject
    {
        private readonly Label owner;
        internal AppearanceObject(Label owner) { this.owner = owner; TextOptions = new TextOptions(owner); }

        public Font Font { get { return owner.Font; } set { owner.Font = value; } }
        public TextOptions TextOptions { get; private set; }
    }

    /// <summary>A small window with a caption and a title, shown while work goes on.</summary>
    public class WaitDialogForm : Form
    {
        /// <summary>
        /// DevExpress's WaitDialogForm shows itself as soon as it is constructed. This stub only
        /// builds the window, which appears only if Show is called.
        /// </summary>
        public WaitDialogForm(string caption, string title)
        {
            Text = title;
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 50);
            Controls.Add(new Label { Text = caption, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Combo }

    public enum TextEditStyles { Standard, DisableTextEditor }

    public class EditorButton
    {
        /// <summary>
        /// The kind is ignored and nothing is drawn, unlike DevExpress, where a button of that kind
        /// appears in the editor. Adding it to Buttons changes nothing on screen.
        /// </summary>
        public EditorButton(ButtonPredefines kind) { }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemComboBox : ISupportInitialize
    {
        private readonly ComboBox owner;
        internal RepositoryItemComboBox(ComboBox owner) { this.owner = owner; Buttons = new List<EditorButton>(); }

        public ComboBox.ObjectCollection Items { get { return owner.Items; } }
        public List<EditorButton> Buttons { get; private set; }

        public TextEditStyles TextEditStyle
        {
            set { owner.DropDownStyle = value == TextEditStyles.DisableTextEditor ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class RepositoryItemProgressBar : ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    public class XtraForm : Form
    {
        public Image BackgroundImageStore { get { return BackgroundImage; } set { BackgroundImage = value; } }
        public ImageLayout BackgroundImageLayoutStore { get { return BackgroundImageLayout; } set { BackgroundImageLayout = value; } }
    }

    public class SimpleButton : Button
    {
    }

    /// <summary>
    /// A Label that keeps its size (None) or its width, taking the height of its text (Vertical). Its text
    /// is drawn whole even where a line is taller than the box, which a plain Label under Mono leaves out.
    /// </summary>
    public class LabelControl : Label
    {
        private LabelAutoSizeMode autoSizeMode;

        public LabelControl() { Appearance = new AppearanceObject(this); BackColor = Color.Transparent; }

        public AppearanceObject Appearance { get; private set; }

        /// <summary>
        /// Only Vertical is acted on here. Horizontal leaves the width as set, unlike DevExpress,
        /// which widens the label to fit its text.
        /// </summary>
        public LabelAutoSizeMode AutoSizeMode
        {
            get { return autoSizeMode; }
            set { autoSizeMode = value; FitHeight(); }
        }

        private TextFormatFlags Flags
        {
            get
            {
                ContentAlignment align = TextAlign;
                TextFormatFlags flags = TextFormatFlags.WordBreak | TextFormatFlags.NoClipping;
                if (align == ContentAlignment.TopRight) flags |= TextFormatFlags.Right;
                else if (align == ContentAlignment.TopCenter) flags |= TextFormatFlags.HorizontalCenter;
                return flags;
            }
        }

        private void FitHeight()
        {
            if (autoSizeMode == LabelAutoSizeMode.Vertical)
                Height = TextRenderer.MeasureText(Text, Font, new Size(Width, int.MaxValue), Flags).Height;
        }

        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); FitHeight(); }
        protected override void OnFontChanged(EventArgs e) { base.OnFontChanged(e); FitHeight(); }
        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); FitHeight(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, Flags);
        }
    }

    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit() { Properties = new RepositoryItemComboBox(this); }

        public RepositoryItemComboBox Properties { get; private set; }
        /// <summary>
        /// Setting a value that is not in Items leaves the selection unchanged, whereas
        /// DevExpress's ComboBoxEdit accepts any value as its EditValue.
        /// </summary>
        public object EditValue { get { return SelectedItem ?? Text; } set { SelectedItem = value; } }
        public event EventHandler EditValueChanged;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (EditValueChanged != null) EditValueChanged(this, e);
        }
    }

    public class ProgressBarControl : ProgressBar
    {
        public ProgressBarControl() { Properties = new RepositoryItemProgressBar(); }

        public RepositoryItemProgressBar Properties { get; private set; }
        public int Position { get { return Value; } set { Value = value; } }
        public object EditValue { get { return Value; } set { Value = Convert.ToInt32(value); } }
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}

namespace DevExpress.XtraTreeList
{
    using DevExpress.XtraTreeList.Nodes;

    public class TreeListOptionsView
    {
        private readonly ListView owner;
        internal TreeListOptionsView(ListView owner) { this.owner = owner; }

        public bool ShowCheckBoxes { get { return owner.CheckBoxes; } set { owner.CheckBoxes = value; } }
    }

    /// <summary>A flat list with a node for each row of its DataTable and a column for each of its columns.</summary>
    public class TreeList : ListView
    {
        private object dataSource;

        public TreeList() { View = View.Details; FullRowSelect = true; OptionsView = new TreeListOptionsView(this); }

        public TreeListOptionsView OptionsView { get; private set; }

        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                // A null source or any source that is not a DataTable throws here, unlike
                // DevExpress's TreeList, which binds other list sources and clears on null. Rows
                // are never nested.
                DataTable table = (DataTable)value;
                Columns.Clear();
                Items.Clear();
                foreach (DataColumn column in table.Columns)
                    Columns.Add(column.ColumnName, 120);
                foreach (DataRow row in table.Rows)
                    Items.Add(new ListViewItem(Array.ConvertAll(row.ItemArray, cell => cell.ToString())) { Tag = new TreeListNode(row) });
            }
        }

        public List<TreeListNode> GetAllCheckedNodes()
        {
            List<TreeListNode> nodes = new List<TreeListNode>();
            foreach (ListViewItem item in CheckedItems)
                nodes.Add((TreeListNode)item.Tag);
            return nodes;
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        private readonly DataRow data;
        internal TreeListNode(DataRow data) { this.data = data; }

        public string GetDisplayText(string fieldName)
        {
            // Returns the raw field value's ToString, without the column display formatting that
            // DevExpress applies.
            return data[fieldName].ToString();
        }
    }
}
