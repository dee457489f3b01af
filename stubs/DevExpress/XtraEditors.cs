/*
 * Stand-in for DevExpress WinForms: the editors, panels, buttons and message box that Ask Ferox's
 * forms use, each mapped onto the Windows Forms control that does the work. Only the members the
 * forms call are here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.Utils
{
    public enum FormatType { None, Numeric, DateTime, Custom }

    /// <summary>How a column shows its values: a .NET format string.</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";
    }

    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
    }

    /// <summary>Font and colour of a control, applied to the control it belongs to.</summary>
    public class AppearanceObject
    {
        private readonly Func<Control> _owner;

        public AppearanceObject(Func<Control> owner) { _owner = owner; }

        public AppearanceOptions Options { get; } = new AppearanceOptions();

        public Font Font
        {
            get { return _owner().Font; }
            set { _owner().Font = value; }
        }

        public Color ForeColor
        {
            get { return _owner().ForeColor; }
            set { _owner().ForeColor = value; }
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple }
    public enum TextEditStyles { Standard, DisableTextEditor }
    public enum ButtonPredefines { Combo, Ellipsis }

    /// <summary>A button at the right of an editor; the combo's own drop-down arrow does its work.</summary>
    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public ButtonPredefines Kind { get; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Editor settings, shared by a standalone editor and a grid column.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public bool AutoHeight { get; set; } = true;
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>A pop-up memo editor in a grid column: its MaxLength caps the cell's text.</summary>
    public class RepositoryItemMemoExEdit : RepositoryItem
    {
        public int MaxLength { get; set; }
        public bool ShowIcon { get; set; } = true;
    }

    public class RepositoryItemMemoEdit : RepositoryItem
    {
        private readonly TextBox _owner;

        internal RepositoryItemMemoEdit(TextBox owner)
        {
            _owner = owner;
            Appearance = new AppearanceObject(() => owner);
        }

        public AppearanceObject Appearance { get; }
        /// <summary>
        /// The prompt is kept but never drawn, unlike DevExpress, which shows it in grey while the
        /// memo is empty.
        /// </summary>
        public string NullValuePrompt { get; set; }
        public ScrollBars ScrollBars { get { return _owner.ScrollBars; } set { _owner.ScrollBars = value; } }
        public int MaxLength { get { return _owner.MaxLength; } set { _owner.MaxLength = value; } }
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        private readonly ComboBoxEdit _owner;

        internal RepositoryItemComboBox(ComboBoxEdit owner) { _owner = owner; }

        public ComboBox.ObjectCollection Items { get { return _owner.Items; } }
        /// <summary>
        /// Buttons added here are kept but never drawn, unlike DevExpress, which shows each one in
        /// the editor.
        /// </summary>
        public List<EditorButton> Buttons { get; } = new List<EditorButton>();
        public int DropDownRows { get { return _owner.MaxDropDownItems; } set { _owner.MaxDropDownItems = value; } }
        /// <summary>
        /// This value is only stored. The combo is always a drop-down list, so text can't be typed
        /// even with Standard, which in DevExpress lets the user type in the editor.
        /// </summary>
        public TextEditStyles TextEditStyle { get; set; }

        /// <summary>Shown in grey while nothing is picked.</summary>
        public string NullValuePrompt
        {
            get { return _owner.Prompt; }
            set { _owner.Prompt = value; _owner.Invalidate(); }
        }
    }
}

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    public class XtraForm : Form
    {
    }

    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }

    public class SimpleButton : Button
    {
        private ToolTip _tip;
        private string _toolTip;

        public SimpleButton() { Appearance = new AppearanceObject(() => this); }

        public AppearanceObject Appearance { get; }

        /// <summary>Shown on hover.</summary>
        public string ToolTip
        {
            get { return _toolTip; }
            set
            {
                _toolTip = value;
                if (_tip == null) _tip = new ToolTip();
                _tip.SetToolTip(this, value);
            }
        }
    }

    public class LabelControl : Label
    {
        public LabelControl() { Appearance = new AppearanceObject(() => this); }

        public AppearanceObject Appearance { get; }

        /// <summary>Horizontal grows the label to its text; the others wrap the text in the label's size.</summary>
        public LabelAutoSizeMode AutoSizeMode
        {
            // None reads back as Vertical here and Default as Horizontal, unlike DevExpress, where
            // the value read is the value set.
            get { return AutoSize ? LabelAutoSizeMode.Horizontal : LabelAutoSizeMode.Vertical; }
            set { AutoSize = value == LabelAutoSizeMode.Horizontal || value == LabelAutoSizeMode.Default; }
        }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public new BorderStyles BorderStyle
        {
            // Default and Simple both give a single-line border and both read back as Simple,
            // unlike DevExpress, where Default reads back as Default.
            get { return base.BorderStyle == System.Windows.Forms.BorderStyle.None ? BorderStyles.NoBorder : BorderStyles.Simple; }
            set { base.BorderStyle = value == BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : System.Windows.Forms.BorderStyle.FixedSingle; }
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>One side of a SplitContainerControl.</summary>
    public class SplitGroupPanel : PanelControl
    {
    }

    public class SplitContainerControl : SplitContainer, ISupportInitialize
    {
        public SplitContainerControl()
        {
            Panel1 = new SplitGroupPanel { Dock = DockStyle.Fill };
            Panel2 = new SplitGroupPanel { Dock = DockStyle.Fill };
            base.Panel1.Controls.Add(Panel1);
            base.Panel2.Controls.Add(Panel2);
        }

        public new SplitGroupPanel Panel1 { get; }
        public new SplitGroupPanel Panel2 { get; }

        /// <summary>Width of the first panel.</summary>
        public int SplitterPosition
        {
            get { return SplitterDistance; }
            set { SplitterDistance = value; }
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class MarqueeProgressBarControl : ProgressBar
    {
        public MarqueeProgressBarControl()
        {
            Style = ProgressBarStyle.Marquee;
            Properties = new RepositoryItem();
        }

        public object EditValue { get; set; }
        public RepositoryItem Properties { get; }
    }

    public class MemoEdit : TextBox
    {
        public MemoEdit()
        {
            Multiline = true;
            AcceptsReturn = true;
            Properties = new RepositoryItemMemoEdit(this);
        }

        public RepositoryItemMemoEdit Properties { get; }
    }

    /// <summary>A drop-down list; EditValue is the picked item, and null shows NullValuePrompt.</summary>
    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            DrawMode = DrawMode.OwnerDrawFixed;
            Properties = new RepositoryItemComboBox(this);
        }

        public RepositoryItemComboBox Properties { get; }

        internal string Prompt { get; set; }

        public object EditValue
        {
            get { return SelectedItem; }
            set
            {
                if (value == null) SelectedIndex = -1;
                else SelectedItem = value;
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            bool prompt = e.Index < 0;
            string text = prompt ? Prompt ?? "" : GetItemText(Items[e.Index]);
            Color colour = prompt ? SystemColors.GrayText : e.ForeColor;
            TextRenderer.DrawText(e.Graphics, text, Font, e.Bounds, colour,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            e.DrawFocusRectangle();
        }
    }
}
