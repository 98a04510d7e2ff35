/*
 * Checks for a data update and downloads it. startUpdate reads the local version from the
 * DATA_DATE row of soft_info over TrainForm.dataConn, shows the form, and starts a worker thread
 * that runs downloadData. The worker fetches the server version and, when that is higher or
 * checking is off, the whole package; every outcome is posted back to the UI thread with
 * BeginInvoke. A saved package ends in a restart. A current or failed check closes the form and
 * shows TrainForm.currentForm again. setCheck must be called before startUpdate to change whether
 * versions are compared.
 */
using System;
using System.Configuration;
using System.Data.OleDb;
using System.Drawing;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Core;

namespace TrainInfo
{
    /// <summary>
    /// 数据在线更新：检查数据版本，下载数据更新包，重启程序后解压
    /// </summary>
    public class UpdateForm : Form
    {
        /// <summary>
        /// 更新服务器地址
        /// </summary>
        private static string serverUrl = ConfigurationManager.AppSettings["UpdateServer"];
        /// <summary>
        /// 最新数据版本地址
        /// </summary>
        public static string checkUrl = serverUrl + "/version";
        /// <summary>
        /// 数据更新包地址
        /// </summary>
        public static string updateDataUrl = serverUrl + "/update.zip";
        /// <summary>
        /// 广告列表地址
        /// </summary>
        public static string updateAdUrl = serverUrl + "/ad?type=#{type}&id=#{id}&pname=#{pname}";
        /// <summary>
        /// 广告图片地址，后接广告编号
        /// </summary>
        public static string updateAdImageUrl = serverUrl + "/adimage?id=";

        /// <summary>
        /// 下载前是否先比较服务器与本地的数据版本
        /// </summary>
        private bool isCheck = true;
        /// <summary>
        /// Stays 0 when checking is off or no DATA_DATE row exists, so then any server version
        /// above 0 counts as newer.
        /// </summary>
        private int currVersion = 0;

        private ProgressBar updateProgress;
        private Label infoLabel;

        public UpdateForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The Marquee bar animates without a value; nothing here ever sets its progress.
        /// </summary>
        private void InitializeComponent()
        {
            this.updateProgress = new ProgressBar();
            this.infoLabel = new Label();
            base.SuspendLayout();
            this.infoLabel.AutoSize = true;
            this.infoLabel.Location = new Point(12, 15);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Text = "正在下载数据更新，请稍候...";
            this.updateProgress.Location = new Point(12, 38);
            this.updateProgress.Name = "updateProgress";
            this.updateProgress.Size = new Size(296, 20);
            this.updateProgress.Style = ProgressBarStyle.Marquee;
            this.updateProgress.TabIndex = 0;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(320, 72);
            base.ControlBox = false;
            base.Controls.Add(this.infoLabel);
            base.Controls.Add(this.updateProgress);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.Name = "UpdateForm";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "在线更新";
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// startUpdate and the worker thread both read isCheck, so call this before startUpdate;
        /// with false, neither the local nor the server version is read.
        /// </summary>
        public void setCheck(bool check)
        {
            isCheck = check;
        }

        /// <summary>
        /// 开始更新
        /// </summary>
        public void startUpdate()
        {
            if (isCheck)
            {
                OleDbCommand cmd = new OleDbCommand("select value from soft_info where name='DATA_DATE'", TrainForm.dataConn);
                OleDbDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    // The stored text is trimmed and parsed; a non-numeric value makes
                    // Convert.ToInt32 throw a FormatException here, before the form is shown.
                    currVersion = Convert.ToInt32(reader.GetString(0).Trim());
                }
                reader.Dispose();
                cmd.Dispose();
            }

            // Show comes before the thread starts: the worker's BeginInvoke calls need the form's
            // window handle, and Show creates it.
            this.Show();
            Thread t = new Thread(downloadData);
            t.Start();
        }

        private void downloadData()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The server reply is trimmed and parsed as an int. For example, local 5 with
                    // server "5" gives 5 <= 5, so no download; with server "6" the package is
                    // fetched. With isCheck false, the && skips the version request entirely.
                    if (isCheck && Convert.ToInt32(client.DownloadString(checkUrl).Trim()) <= currVersion)
                    {
                        // Message boxes must run on the UI thread, so the result is posted there.
                        // The return then leaves the using block, which disposes the client.
                        this.BeginInvoke(new MethodInvoker(noNewVersion));
                        return;
                    }

                    // The whole package is held in memory and then handed to the UI thread wrapped
                    // in a MemoryStream.
                    byte[] data = client.DownloadData(updateDataUrl);
                    this.BeginInvoke(new UpdateDataPackageDelegate(saveDataPackage), new object[] { new MemoryStream(data) });
                }
            }
            catch (Exception)
            {
                // Any exception from either download or from parsing the server version ends here,
                // including a non-numeric version string.
                this.BeginInvoke(new MethodInvoker(downloadFailed));
            }
        }

        /// <summary>
        /// 保存数据更新包，并留下更新标记，重启时解压
        /// </summary>
        private void saveDataPackage(Stream inStream)
        {
            // Relative paths, so update.zip and the marker land in the current working directory;
            // File.Create overwrites an older update.zip.
            FileStream ofs = File.Create("update.zip");
            StreamUtils.Copy(inStream, ofs, new Byte[2048]);
            ofs.Close();
            // The empty marker is written only after the zip has been copied and closed, so it
            // does not appear next to a partly written package.
            File.WriteAllText("train_update.txt", "");

            // Posted again rather than called directly, so the message box appears once the
            // current message has finished.
            this.BeginInvoke(new UpdateCompleteDelegate(updateComplete));
        }

        private void updateComplete()
        {
            MessageBox.Show(this, "数据更新下载完成，程序将重新启动", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Closes the application and starts a new instance of it.
            Application.Restart();
        }

        private void noNewVersion()
        {
            MessageBox.Show(this, "当前数据已是最新版本", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            backToMain();
        }

        private void downloadFailed()
        {
            MessageBox.Show(this, "数据更新下载失败，请稍后再试", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            backToMain();
        }

        /// <summary>
        /// 关闭更新窗口，回到主窗口
        /// </summary>
        private void backToMain()
        {
            // The update form is closed first, and then the main form, reached through the static
            // TrainForm.currentForm, is made visible again.
            this.Close();
            TrainForm.currentForm.Visible = true;
        }
    }
}
