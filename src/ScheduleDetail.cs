/*
 * Shows, in a dialog, every stop of one train. The constructor sets the given title and queries
 * train_schedule joined with train_station for that train's number id, ordered by stop sort. It
 * then hands the grid and query to TrainForm.updateTrainSchedule to fill the five columns zx to
 * ls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TrainInfo
{
    /// <summary>
    /// 列车时刻表详细信息：列车经停的各站
    /// </summary>
    public class ScheduleDetail : Form
    {
        private DataGridView scheduleGrid;
        private DataGridViewTextBoxColumn zx;
        private DataGridViewTextBoxColumn zm;
        private DataGridViewTextBoxColumn ds;
        private DataGridViewTextBoxColumn fs;
        private DataGridViewTextBoxColumn ls;

        public ScheduleDetail(String title, int id)
        {
            InitializeComponent();
            this.Text = title;

            // The selected columns come in the same order as the grid columns 站序, 站名, 到时, 发时 and
            // 历时, and @nid is bound from id.
            String sql = "select s.sort,t.name,s.arrive_time,s.leave_time,s.take_time from train_schedule as s "
                + "inner join train_station as t on s.station_id=t.id where s.number_id = @nid order by s.sort";
            TrainForm.updateTrainSchedule(scheduleGrid, 1, sql, "nid", id);
        }

        private void InitializeComponent()
        {
            this.scheduleGrid = new DataGridView();
            this.zx = new DataGridViewTextBoxColumn();
            this.zm = new DataGridViewTextBoxColumn();
            this.ds = new DataGridViewTextBoxColumn();
            this.fs = new DataGridViewTextBoxColumn();
            this.ls = new DataGridViewTextBoxColumn();
            ((ISupportInitialize)(this.scheduleGrid)).BeginInit();
            base.SuspendLayout();
            this.scheduleGrid.AllowUserToAddRows = false;
            this.scheduleGrid.AllowUserToDeleteRows = false;
            this.scheduleGrid.BorderStyle = BorderStyle.None;
            this.scheduleGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.scheduleGrid.Columns.AddRange(new DataGridViewColumn[]
            {
            this.zx,
            this.zm,
            this.ds,
            this.fs,
            this.ls
            });
            this.scheduleGrid.Dock = DockStyle.Fill;
            this.scheduleGrid.Name = "scheduleGrid";
            this.scheduleGrid.ReadOnly = true;
            this.scheduleGrid.RowHeadersVisible = false;
            this.scheduleGrid.RowTemplate.Height = 23;
            this.scheduleGrid.TabIndex = 0;
            this.zx.DataPropertyName = "zx";
            this.zx.HeaderText = "站序";
            this.zx.Name = "zx";
            this.zx.Width = 50;
            this.zm.DataPropertyName = "zm";
            this.zm.HeaderText = "站名";
            this.zm.Name = "zm";
            this.ds.DataPropertyName = "ds";
            this.ds.HeaderText = "到时";
            this.ds.Name = "ds";
            this.ds.ToolTipText = "到站时间";
            this.ds.Width = 80;
            this.fs.DataPropertyName = "fs";
            this.fs.HeaderText = "发时";
            this.fs.Name = "fs";
            this.fs.ToolTipText = "发车时间";
            this.fs.Width = 80;
            this.ls.DataPropertyName = "ls";
            this.ls.HeaderText = "历时";
            this.ls.Name = "ls";
            this.ls.Width = 80;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(400, 360);
            base.Controls.Add(this.scheduleGrid);
            base.MinimizeBox = false;
            base.Name = "ScheduleDetail";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            ((ISupportInitialize)(this.scheduleGrid)).EndInit();
            base.ResumeLayout(false);
        }
    }
}
