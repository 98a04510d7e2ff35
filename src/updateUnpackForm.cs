/*
 * Shows a fixed dialog with no control box that only displays a message while update data is
 * unpacked; it has no logic of its own.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TrainInfo
{
    /// <summary>
    /// 解压更新数据时显示的提示窗口
    /// </summary>
    public class updateUnpackForm : Form
    {
        private Label infoLabel;

        public updateUnpackForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.infoLabel = new Label();
            base.SuspendLayout();
            this.infoLabel.AutoSize = true;
            this.infoLabel.Location = new Point(30, 24);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Text = "正在解压更新数据，请稍候...";
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(260, 60);
            base.ControlBox = false;
            base.Controls.Add(this.infoLabel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "updateUnpackForm";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "数据更新";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
