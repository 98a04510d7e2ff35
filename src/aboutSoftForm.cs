/*
 * Shows the About dialog: a fixed name label, a version label filled from the running assembly,
 * and an OK button that closes it.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TrainInfo
{
    /// <summary>
    /// 关于软件
    /// </summary>
    public class aboutSoftForm : Form
    {
        private Label nameLabel;
        private Label versionLabel;
        private Button okButton;

        public aboutSoftForm()
        {
            InitializeComponent();
            // InitializeComponent leaves versionLabel empty; its text is set here from the
            // executing assembly's version.
            this.versionLabel.Text = "版本 " + Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void InitializeComponent()
        {
            this.nameLabel = new Label();
            this.versionLabel = new Label();
            this.okButton = new Button();
            base.SuspendLayout();
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new Point(30, 25);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Text = "智慧列车信息查询";
            this.versionLabel.AutoSize = true;
            this.versionLabel.Location = new Point(32, 60);
            this.versionLabel.Name = "versionLabel";
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(110, 95);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "确定";
            this.okButton.UseVisualStyleBackColor = true;
            base.AcceptButton = this.okButton;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(290, 135);
            base.Controls.Add(this.nameLabel);
            base.Controls.Add(this.versionLabel);
            base.Controls.Add(this.okButton);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "aboutSoftForm";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "关于";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
