namespace RalneRa
{
    partial class frmTeachAskMelvinix
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraEditors.LabelControl lblIntro;
        private DevExpress.XtraEditors.LabelControl lblQuestion;
        private DevExpress.XtraEditors.LabelControl lblCorrection;
        private DevExpress.XtraEditors.MemoEdit txtCorrection;
        private DevExpress.XtraEditors.SimpleButton btnDraft;
        private DevExpress.XtraEditors.LabelControl lblRule;
        private DevExpress.XtraEditors.MemoEdit txtRule;
        private DevExpress.XtraEditors.LabelControl lblStatus;
        private DevExpress.XtraEditors.SimpleButton btnSave;
        private DevExpress.XtraEditors.SimpleButton btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblIntro = new DevExpress.XtraEditors.LabelControl();
            this.lblQuestion = new DevExpress.XtraEditors.LabelControl();
            this.lblCorrection = new DevExpress.XtraEditors.LabelControl();
            this.txtCorrection = new DevExpress.XtraEditors.MemoEdit();
            this.btnDraft = new DevExpress.XtraEditors.SimpleButton();
            this.lblRule = new DevExpress.XtraEditors.LabelControl();
            this.txtRule = new DevExpress.XtraEditors.MemoEdit();
            this.lblStatus = new DevExpress.XtraEditors.LabelControl();
            this.btnSave = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)this.txtCorrection.Properties).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this.txtRule.Properties).BeginInit();
            this.SuspendLayout();
            // 
            // lblIntro
            // 
            this.lblIntro.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.lblIntro.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblIntro.Location = new System.Drawing.Point(12, 12);
            this.lblIntro.Name = "lblIntro";
            this.lblIntro.Size = new System.Drawing.Size(600, 26);
            this.lblIntro.TabIndex = 0;
            this.lblIntro.Text = "Tell Ask Melvinix what was wrong with its last answer and what is right. Claude turns it into a rule, which you can check and change before it is saved. Saved rules are used for every question, by everyone.";
            // 
            // lblQuestion
            // 
            this.lblQuestion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.lblQuestion.Appearance.ForeColor = System.Drawing.Color.DimGray;
            this.lblQuestion.Appearance.Options.UseForeColor = true;
            this.lblQuestion.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblQuestion.Location = new System.Drawing.Point(12, 48);
            this.lblQuestion.Name = "lblQuestion";
            this.lblQuestion.Size = new System.Drawing.Size(600, 13);
            this.lblQuestion.TabIndex = 1;
            this.lblQuestion.Text = "Question:";
            // 
            // lblCorrection
            // 
            this.lblCorrection.Location = new System.Drawing.Point(12, 76);
            this.lblCorrection.Name = "lblCorrection";
            this.lblCorrection.Size = new System.Drawing.Size(196, 13);
            this.lblCorrection.TabIndex = 2;
            this.lblCorrection.Text = "What was wrong, and what is right?";
            // 
            // txtCorrection
            // 
            this.txtCorrection.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.txtCorrection.Location = new System.Drawing.Point(12, 95);
            this.txtCorrection.Name = "txtCorrection";
            this.txtCorrection.Properties.NullValuePrompt = "e.g. The MSP report counts only firearms sold, from InvoiceLine joined to FACapture, not all items.";
            this.txtCorrection.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtCorrection.Size = new System.Drawing.Size(600, 90);
            this.txtCorrection.TabIndex = 3;
            // 
            // btnDraft
            // 
            this.btnDraft.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.btnDraft.Location = new System.Drawing.Point(492, 191);
            this.btnDraft.Name = "btnDraft";
            this.btnDraft.Size = new System.Drawing.Size(120, 28);
            this.btnDraft.TabIndex = 4;
            this.btnDraft.Text = "Draft the rule";
            this.btnDraft.Click += new System.EventHandler(this.btnDraft_Click);
            // 
            // lblRule
            // 
            this.lblRule.Location = new System.Drawing.Point(12, 228);
            this.lblRule.Name = "lblRule";
            this.lblRule.Size = new System.Drawing.Size(206, 13);
            this.lblRule.TabIndex = 5;
            this.lblRule.Text = "Rule to save (you can type or change it):";
            // 
            // txtRule
            // 
            this.txtRule.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.txtRule.Location = new System.Drawing.Point(12, 247);
            this.txtRule.Name = "txtRule";
            this.txtRule.Properties.MaxLength = 1000;
            this.txtRule.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtRule.Size = new System.Drawing.Size(600, 110);
            this.txtRule.TabIndex = 6;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right));
            this.lblStatus.Appearance.ForeColor = System.Drawing.Color.DimGray;
            this.lblStatus.Appearance.Options.UseForeColor = true;
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.lblStatus.Location = new System.Drawing.Point(12, 372);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(390, 20);
            this.lblStatus.TabIndex = 7;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnSave.Location = new System.Drawing.Point(412, 366);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(100, 30);
            this.btnSave.TabIndex = 8;
            this.btnSave.Text = "Save rule";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(518, 366);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 30);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // frmTeachAskMelvinix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(624, 408);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.txtRule);
            this.Controls.Add(this.lblRule);
            this.Controls.Add(this.btnDraft);
            this.Controls.Add(this.txtCorrection);
            this.Controls.Add(this.lblCorrection);
            this.Controls.Add(this.lblQuestion);
            this.Controls.Add(this.lblIntro);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 400);
            this.Name = "frmTeachAskMelvinix";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Teach Ask Melvinix";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmTeachAskMelvinix_FormClosing);
            this.Load += new System.EventHandler(this.frmTeachAskMelvinix_Load);
            ((System.ComponentModel.ISupportInitialize)this.txtCorrection.Properties).EndInit();
            ((System.ComponentModel.ISupportInitialize)this.txtRule.Properties).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
