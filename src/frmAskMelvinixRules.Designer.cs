using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace RalneRa
{
    public partial class frmAskMelvinixRules : DevExpress.XtraEditors.XtraForm
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            lblIntro = new LabelControl();
            gridRules = new GridControl();
            viewRules = new GridView();
            colActive = new GridColumn();
            colRuleText = new GridColumn();
            repoRuleText = new RepositoryItemMemoExEdit();
            colCreatedBy = new GridColumn();
            colCreatedOn = new GridColumn();
            colChangedBy = new GridColumn();
            colChangedOn = new GridColumn();
            pnlButtons = new PanelControl();
            btnAdd = new SimpleButton();
            btnDelete = new SimpleButton();
            btnSave = new SimpleButton();
            btnClose = new SimpleButton();
            ((System.ComponentModel.ISupportInitialize)gridRules).BeginInit();
            ((System.ComponentModel.ISupportInitialize)viewRules).BeginInit();
            ((System.ComponentModel.ISupportInitialize)repoRuleText).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pnlButtons).BeginInit();
            pnlButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblIntro
            // 
            lblIntro.AutoSizeMode = LabelAutoSizeMode.Vertical;
            lblIntro.Dock = System.Windows.Forms.DockStyle.Top;
            lblIntro.Location = new System.Drawing.Point(0, 0);
            lblIntro.Name = "lblIntro";
            lblIntro.Padding = new System.Windows.Forms.Padding(8);
            lblIntro.Size = new System.Drawing.Size(884, 42);
            lblIntro.TabIndex = 0;
            lblIntro.Text = "Ask Melvinix follows these rules on every question, for everyone. Untick Active to stop using a rule without deleting it. Edit a rule by clicking its text. Changes are used from the next question.";
            // 
            // gridRules
            // 
            gridRules.Dock = System.Windows.Forms.DockStyle.Fill;
            gridRules.Location = new System.Drawing.Point(0, 42);
            gridRules.MainView = viewRules;
            gridRules.Name = "gridRules";
            gridRules.RepositoryItems.AddRange(new RepositoryItem[] { repoRuleText });
            gridRules.Size = new System.Drawing.Size(884, 431);
            gridRules.TabIndex = 1;
            gridRules.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { viewRules });
            // 
            // viewRules
            // 
            viewRules.Columns.AddRange(new GridColumn[] { colActive, colRuleText, colCreatedBy, colCreatedOn, colChangedBy, colChangedOn });
            viewRules.GridControl = gridRules;
            viewRules.Name = "viewRules";
            viewRules.OptionsView.RowAutoHeight = true;
            viewRules.OptionsView.ShowGroupPanel = false;
            // 
            // colActive
            // 
            colActive.Caption = "Active";
            colActive.FieldName = "Active";
            colActive.Name = "colActive";
            colActive.Visible = true;
            colActive.VisibleIndex = 0;
            colActive.Width = 50;
            // 
            // colRuleText
            // 
            colRuleText.Caption = "Rule";
            colRuleText.ColumnEdit = repoRuleText;
            colRuleText.FieldName = "RuleText";
            colRuleText.Name = "colRuleText";
            colRuleText.Visible = true;
            colRuleText.VisibleIndex = 1;
            colRuleText.Width = 520;
            // 
            // repoRuleText
            // 
            repoRuleText.AutoHeight = false;
            repoRuleText.MaxLength = 1000;
            repoRuleText.Name = "repoRuleText";
            repoRuleText.ShowIcon = false;
            // 
            // colCreatedBy
            // 
            colCreatedBy.Caption = "Added by";
            colCreatedBy.FieldName = "CreatedBy";
            colCreatedBy.Name = "colCreatedBy";
            colCreatedBy.OptionsColumn.AllowEdit = false;
            colCreatedBy.Visible = true;
            colCreatedBy.VisibleIndex = 2;
            colCreatedBy.Width = 80;
            // 
            // colCreatedOn
            // 
            colCreatedOn.Caption = "Added on";
            colCreatedOn.DisplayFormat.FormatString = "yyyy-MM-dd";
            colCreatedOn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            colCreatedOn.FieldName = "CreatedOn";
            colCreatedOn.Name = "colCreatedOn";
            colCreatedOn.OptionsColumn.AllowEdit = false;
            colCreatedOn.Visible = true;
            colCreatedOn.VisibleIndex = 3;
            colCreatedOn.Width = 75;
            // 
            // colChangedBy
            // 
            colChangedBy.Caption = "Changed by";
            colChangedBy.FieldName = "ChangedBy";
            colChangedBy.Name = "colChangedBy";
            colChangedBy.OptionsColumn.AllowEdit = false;
            colChangedBy.Visible = true;
            colChangedBy.VisibleIndex = 4;
            colChangedBy.Width = 80;
            // 
            // colChangedOn
            // 
            colChangedOn.Caption = "Changed on";
            colChangedOn.DisplayFormat.FormatString = "yyyy-MM-dd";
            colChangedOn.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
            colChangedOn.FieldName = "ChangedOn";
            colChangedOn.Name = "colChangedOn";
            colChangedOn.OptionsColumn.AllowEdit = false;
            colChangedOn.Visible = true;
            colChangedOn.VisibleIndex = 5;
            colChangedOn.Width = 75;
            // 
            // pnlButtons
            // 
            pnlButtons.Controls.Add(btnAdd);
            pnlButtons.Controls.Add(btnDelete);
            pnlButtons.Controls.Add(btnSave);
            pnlButtons.Controls.Add(btnClose);
            pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            pnlButtons.Location = new System.Drawing.Point(0, 473);
            pnlButtons.Name = "pnlButtons";
            pnlButtons.Size = new System.Drawing.Size(884, 48);
            pnlButtons.TabIndex = 2;
            // 
            // btnAdd
            // 
            btnAdd.Location = new System.Drawing.Point(8, 9);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new System.Drawing.Size(100, 30);
            btnAdd.TabIndex = 0;
            btnAdd.Text = "Add rule";
            btnAdd.Click += new System.EventHandler(btnAdd_Click);
            // 
            // btnDelete
            // 
            btnDelete.Location = new System.Drawing.Point(114, 9);
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new System.Drawing.Size(100, 30);
            btnDelete.TabIndex = 1;
            btnDelete.Text = "Delete rule";
            btnDelete.Click += new System.EventHandler(btnDelete_Click);
            // 
            // btnSave
            // 
            btnSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnSave.Location = new System.Drawing.Point(670, 9);
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(100, 30);
            btnSave.TabIndex = 2;
            btnSave.Text = "Save changes";
            btnSave.Click += new System.EventHandler(btnSave_Click);
            // 
            // btnClose
            // 
            btnClose.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnClose.Location = new System.Drawing.Point(776, 9);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(100, 30);
            btnClose.TabIndex = 3;
            btnClose.Text = "Close";
            // 
            // frmAskMelvinixRules
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = btnClose;
            ClientSize = new System.Drawing.Size(884, 521);
            Controls.Add(gridRules);
            Controls.Add(lblIntro);
            Controls.Add(pnlButtons);
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(640, 360);
            Name = "frmAskMelvinixRules";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Ask Melvinix rules";
            FormClosing += new System.Windows.Forms.FormClosingEventHandler(frmAskMelvinixRules_FormClosing);
            Load += new System.EventHandler(frmAskMelvinixRules_Load);
            ((System.ComponentModel.ISupportInitialize)gridRules).EndInit();
            ((System.ComponentModel.ISupportInitialize)viewRules).EndInit();
            ((System.ComponentModel.ISupportInitialize)repoRuleText).EndInit();
            ((System.ComponentModel.ISupportInitialize)pnlButtons).EndInit();
            pnlButtons.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private LabelControl lblIntro;
        private GridControl gridRules;
        private GridView viewRules;
        private GridColumn colActive;
        private GridColumn colRuleText;
        private RepositoryItemMemoExEdit repoRuleText;
        private GridColumn colCreatedBy;
        private GridColumn colCreatedOn;
        private GridColumn colChangedBy;
        private GridColumn colChangedOn;
        private PanelControl pnlButtons;
        private SimpleButton btnAdd;
        private SimpleButton btnDelete;
        private SimpleButton btnSave;
        private SimpleButton btnClose;
    }
}
