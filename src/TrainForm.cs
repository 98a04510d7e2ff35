/*
 * Implements the main window of a desktop train-information tool backed by a password-protected
 * Access database opened over OLE DB. Construction may first unpack a pending database file from
 * update.zip, then builds the UI, applies a skin, shows cached ad HTML and starts a worker thread
 * that rebuilds that cache from a server. On Load the static dataConn is opened and shared by
 * every query helper. Station, train-number and region combo boxes refill themselves from it as
 * the user types or selects, and the schedule and agent grids are filled by static helpers queued
 * onto the UI thread with BeginInvoke. Results can be exported as tab-separated text, and
 * double-clicks open a map view or a per-train detail dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using Sunisoft.IrisSkin;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Security;

namespace TrainInfo
{
    /// <summary>
    /// 列车信息工具主窗口
    /// </summary>
    public class TrainForm : Form
    {
        /// <summary>
        /// 获取软件信息的方法,这个方法是在DLL中实现
        /// </summary>
        [DllImport("SoftInfo.dll", EntryPoint = "getSoftInfo", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern string getSoftInfo(int nv);

        /// <summary>
        /// 获取软件检测配置信息开始数字
        /// </summary>
        [DllImport("SoftInfo.dll", EntryPoint = "getBegin", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int getBegin();

        /// <summary>
        /// Second number read from SoftInfo.dll; the constructor multiplies it with getBegin's
        /// result and passes the product to getSoftInfo.
        /// </summary>
        [DllImport("SoftInfo.dll", EntryPoint = "getEnd", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int getEnd();

        /// <summary>
        /// 数据库连接
        /// </summary>
        public static OleDbConnection dataConn;
        /// <summary>
        /// 软件安装包数据文件目录
        /// </summary>
        public static string dbDir = 
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\jalrirex";
        /// <summary>
        /// 软件安装包数据文件Access密码表达式值
        /// </summary>
        private static int bnum = getBegin();
        /// <summary>
        /// These static initializers make the native calls the first time the type is used, so
        /// SoftInfo.dll must be loadable before any TrainForm member is touched; a load failure
        /// surfaces as a type-initialization exception.
        /// </summary>
        private static int dnum = getEnd();
        /// <summary>
        /// The constructor overwrites this with getSoftInfo's result before TrainForm_Load appends
        /// it to the connection string as the Jet database password.
        /// </summary>
        private static string userValue = "test";

        #region 广告发布的类型
        /// <summary>
        /// Compared against AdPublish.Type in checkAdUpdate to sort ads into link, image and script
        /// lists; an ad with any other Type value is dropped.
        /// </summary>
        private static int AD_TYPE_HREF = 1;
        private static int AD_TYPE_IMAGE = 2;
        private static int AD_TYPE_SCRIPT = 3;
        #endregion

        /// <summary>
        /// Set by the constructor; the static helpers queryAgentData and updateTrainSchedule use it
        /// as the owner window of their "no data" message boxes.
        /// </summary>
        public static TrainForm currentForm;

        private IContainer components = null;
        /// <summary>
        /// Cell under the mouse in saleStationData, recorded on CellMouseEnter, with -1 meaning
        /// none; the "地图定位" context-menu action reads these to find the row that was right-clicked.
        /// </summary>
        private static int cRowIndex = -1;
        private static int cColumnIndex = -1;
        /// <summary>
        /// Lock taken by updateStationCombobox; updateNumberCombox uses the separate numberRun
        /// below, so the two kinds of refresh never wait on each other.
        /// </summary>
        private static object stationRun = new Object();

        private static object numberRun = new Object();

        /// <summary>
        /// Order matters here: the database file is extracted before the Load event opens dataConn
        /// on it, and currentForm is set before any queued query helper can show a message.
        /// </summary>
        public TrainForm()
        {
            // The product of the two DLL numbers is the argument that selects getSoftInfo's
            // result; that string later becomes the database password.
            userValue = getSoftInfo(bnum*dnum);
            // train_update.txt acts as a marker for a downloaded update; it is deleted whether or
            // not update.zip exists, so a marker without a zip is simply cleared.
            if (File.Exists("train_update.txt"))
            {
                if (File.Exists("update.zip"))
                {
                    // Shown non-modally as a notice while the extraction below runs on the UI
                    // thread, and disposed as soon as it finishes.
                    updateUnpackForm uuf = new updateUnpackForm();
                    uuf.Show();

                    FileStream ifs = File.Open("update.zip", FileMode.Open);
                    using (ZipFile zf = new ZipFile(ifs))
                    {
                        // Only the ejourney.dll entry is read; it is written into dbDir, where
                        // TrainForm_Load opens it as the Access database, and other entries in the
                        // zip are ignored.
                        ZipEntry ze = zf.GetEntry("ejourney.dll");
                        Stream inStm = zf.GetInputStream(ze.ZipFileIndex);
                        // File.Create overwrites an existing database file of the same name, so
                        // the process needs write access to dbDir.
                        FileStream ofs = File.Create(dbDir + "\\ejourney.dll");

                        // Copies the entry through a 2048-byte buffer until the entry stream
                        // reports its end.
                        StreamUtils.Copy(inStm, ofs, new Byte[2048]);

                        ofs.Close();
                        ofs.Dispose();

                        inStm.Close();
                        inStm.Dispose();
                    }
                    ifs.Dispose();
                    uuf.Dispose();
                }
                File.Delete("train_update.txt");
            }
            InitializeComponent();
            currentForm = this;

            // Two menus share contextMenuStrip_ItemClicked, which tells them apart by item text,
            // so "地图定位" and "导出" here must match the strings compared there.
            ContextMenuStrip cms = new ContextMenuStrip();
            cms.Items.Add("地图定位");
            cms.ItemClicked += new ToolStripItemClickedEventHandler(contextMenuStrip_ItemClicked);
            // Column 1 is the address column; the map action reads Cells[1] of the row under the
            // mouse.
            saleStationData.Columns[1].ContextMenuStrip = cms;

            cms = new ContextMenuStrip();
            cms.Items.Add("导出");
            cms.ItemClicked += new ToolStripItemClickedEventHandler(contextMenuStrip_ItemClicked);
            trainScheduleGrid.ContextMenuStrip = cms;

            // The skin comes from an embedded resource stream and takes effect once Active is set
            // after SkinStream.
            SkinEngine skin = new SkinEngine();
            skin.SkinStream = new MemoryStream(TrainInfo.Properties.Resources.MacOS);
            skin.Active = true;

            // Preloads the browser on the map tab so it has a page before any address is located.
            locationBrowser.Navigate("http://www.train-query.example");

            // Shows the ad page cached by an earlier run; this run's checkAdUpdate only rewrites
            // the file and does not push new HTML into adWebBrowser, so fresh ads appear on the
            // next start.
            if (File.Exists(dbDir + "/ad/last_adcontent.txt"))
            {
                StreamReader sr = File.OpenText(dbDir + "/ad/last_adcontent.txt");
                adWebBrowser.DocumentText = sr.ReadToEnd();
                sr.Close();
            }

            // IsBackground is left false, so this is a foreground thread; it touches only the
            // network and files under dbDir, never the controls.
            Thread adt = new Thread(checkAdUpdate);
            adt.Start();
        }

        /// <summary>
        /// Disposes the designer container only on explicit disposal, then lets the base form
        /// dispose its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private TabPage tabPage3;
        private DataGridView trainScheduleGrid;
        private Panel panel1;
        private GroupBox groupBox1;
        private CheckBox middleCheck;
        private ComboBox middleStation;
        private ComboBox endStation;
        private Label label2;
        private ComboBox startStation;
        private Label label1;
        private Button queryBnt;
        private DateTimePicker queryDate;
        private GroupBox groupBox2;
        private Label label4;
        private Button trainNumberQuery;
        private ComboBox trainNumberCombo;
        private CheckBox trainNumberDateCheck;
        private DateTimePicker trainNumberDate;
        private CheckBox queryOtherCheck;
        private CheckBox queryTkCheck;
        private CheckBox queryDcCheck;
        private CheckBox queryGtCheck;
        private CheckBox queryAllCheck;
        private Label label5;
        private CheckBox queryStartCheck;
        private CheckBox queryEndCheck;
        private Label label6;
        private CheckBox queryBackCheck;
        private CheckBox queryDateCheck;
        private WebBrowser locationBrowser;
        private GroupBox groupBox3;
        private Label label3;
        private Label label7;
        private ComboBox provinceComboBox;
        private ComboBox cityComboBox;
        private Label label8;
        private ComboBox areaComboBox;
        private Button agentButton;
        private DataGridView saleStationData;
        private DataGridViewTextBoxColumn name;
        private DataGridViewTextBoxColumn address;
        private DataGridViewTextBoxColumn saletime;
        private DataGridViewTextBoxColumn windownum;
        private MenuStrip topMenuStrip;
        private ToolStripMenuItem SystemMenuItem;
        private ToolStripMenuItem ExitSystemMenuItem;
        private ToolStripMenuItem SystemToolStripMenu;
        private ToolStripMenuItem ExitToolStripMenuItem;
        private Button agentExportBnt;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem updateSoftMenuItem;
        private DataGridViewTextBoxColumn id;
        private DataGridViewTextBoxColumn checi;
        private DataGridViewTextBoxColumn sfzd;
        private DataGridViewTextBoxColumn fz;
        private DataGridViewTextBoxColumn fs;
        private DataGridViewTextBoxColumn dz;
        private DataGridViewTextBoxColumn ds;
        private DataGridViewTextBoxColumn ls;
        private DataGridViewTextBoxColumn swz;
        private DataGridViewTextBoxColumn tdz;
        private DataGridViewTextBoxColumn gjrw;
        private DataGridViewTextBoxColumn rw;
        private DataGridViewTextBoxColumn yw;
        private DataGridViewTextBoxColumn ydz;
        private DataGridViewTextBoxColumn edz;
        private DataGridViewTextBoxColumn rz;
        private DataGridViewTextBoxColumn yz;
        private WebBrowser adWebBrowser;

        /// <summary>
        /// Builds the three tabs (schedule query, agent query, map), the menu strip and the ad
        /// browser, and wires every event handler used below. Grid binding is by name: each
        /// column's DataPropertyName must equal a DataTable column built in updateTrainSchedule or
        /// queryAgentData, or that column stays empty.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TrainForm));
            this.tabControl1 = new TabControl();
            this.tabPage1 = new TabPage();
            this.panel1 = new Panel();
            this.groupBox2 = new GroupBox();
            this.trainNumberDate = new DateTimePicker();
            this.trainNumberDateCheck = new CheckBox();
            this.trainNumberQuery = new Button();
            this.trainNumberCombo = new ComboBox();
            this.label4 = new Label();
            this.groupBox1 = new GroupBox();
            this.queryDateCheck = new CheckBox();
            this.queryBackCheck = new CheckBox();
            this.label6 = new Label();
            this.label5 = new Label();
            this.queryStartCheck = new CheckBox();
            this.queryEndCheck = new CheckBox();
            this.queryOtherCheck = new CheckBox();
            this.queryTkCheck = new CheckBox();
            this.queryDcCheck = new CheckBox();
            this.queryGtCheck = new CheckBox();
            this.queryAllCheck = new CheckBox();
            this.queryDate = new DateTimePicker();
            this.middleCheck = new CheckBox();
            this.middleStation = new ComboBox();
            this.endStation = new ComboBox();
            this.label2 = new Label();
            this.startStation = new ComboBox();
            this.label1 = new Label();
            this.queryBnt = new Button();
            this.trainScheduleGrid = new DataGridView();
            this.id = new DataGridViewTextBoxColumn();
            this.checi = new DataGridViewTextBoxColumn();
            this.sfzd = new DataGridViewTextBoxColumn();
            this.fz = new DataGridViewTextBoxColumn();
            this.fs = new DataGridViewTextBoxColumn();
            this.dz = new DataGridViewTextBoxColumn();
            this.ds = new DataGridViewTextBoxColumn();
            this.ls = new DataGridViewTextBoxColumn();
            this.swz = new DataGridViewTextBoxColumn();
            this.tdz = new DataGridViewTextBoxColumn();
            this.gjrw = new DataGridViewTextBoxColumn();
            this.rw = new DataGridViewTextBoxColumn();
            this.yw = new DataGridViewTextBoxColumn();
            this.ydz = new DataGridViewTextBoxColumn();
            this.edz = new DataGridViewTextBoxColumn();
            this.rz = new DataGridViewTextBoxColumn();
            this.yz = new DataGridViewTextBoxColumn();
            this.tabPage2 = new TabPage();
            this.saleStationData = new DataGridView();
            this.name = new DataGridViewTextBoxColumn();
            this.address = new DataGridViewTextBoxColumn();
            this.saletime = new DataGridViewTextBoxColumn();
            this.windownum = new DataGridViewTextBoxColumn();
            this.groupBox3 = new GroupBox();
            this.agentExportBnt = new Button();
            this.agentButton = new Button();
            this.areaComboBox = new ComboBox();
            this.label8 = new Label();
            this.cityComboBox = new ComboBox();
            this.label7 = new Label();
            this.provinceComboBox = new ComboBox();
            this.label3 = new Label();
            this.tabPage3 = new TabPage();
            this.locationBrowser = new WebBrowser();
            this.topMenuStrip = new MenuStrip();
            this.SystemToolStripMenu = new ToolStripMenuItem();
            this.ExitToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.aboutToolStripMenuItem = new ToolStripMenuItem();
            this.updateSoftMenuItem = new ToolStripMenuItem();
            this.SystemMenuItem = new ToolStripMenuItem();
            this.ExitSystemMenuItem = new ToolStripMenuItem();
            this.adWebBrowser = new WebBrowser();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize)(this.trainScheduleGrid)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((ISupportInitialize)(this.saleStationData)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.topMenuStrip.SuspendLayout();
            base.SuspendLayout();
            this.tabControl1.Anchor = ((AnchorStyles)((((AnchorStyles.Top
            | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.tabControl1.Controls.AddRange(new Control[]
{
    this.tabPage1,
    this.tabPage2,
    this.tabPage3
});
            this.tabControl1.ItemSize = new Size(84, 25);
            this.tabControl1.Location = new Point(0, 24);
            this.tabControl1.Margin = new Padding(1);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(787, 355);
            this.tabControl1.TabIndex = 0;
            this.tabPage1.Controls.Add(this.panel1);
            this.tabPage1.Controls.Add(this.trainScheduleGrid);
            this.tabPage1.Location = new Point(4, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new Padding(3);
            this.tabPage1.Size = new Size(779, 322);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "列车刻表查询";
            this.tabPage1.UseVisualStyleBackColor = true;
            this.panel1.Anchor = (AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom);
            this.panel1.Controls.Add(this.groupBox2);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Location = new Point(0, 256);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(779, 67);
            this.panel1.TabIndex = 1;
            this.groupBox2.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.trainNumberDate);
            this.groupBox2.Controls.Add(this.trainNumberDateCheck);
            this.groupBox2.Controls.Add(this.trainNumberQuery);
            this.groupBox2.Controls.Add(this.trainNumberCombo);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Location = new Point(617, 1);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(160, 60);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "车次查询";
            this.trainNumberDate.Location = new Point(49, 37);
            this.trainNumberDate.Name = "trainNumberDate";
            this.trainNumberDate.Size = new Size(106, 21);
            this.trainNumberDate.TabIndex = 4;
            this.trainNumberDateCheck.AutoSize = true;
            this.trainNumberDateCheck.Location = new Point(1, 40);
            this.trainNumberDateCheck.Name = "trainNumberDateCheck";
            this.trainNumberDateCheck.Size = new Size(48, 16);
            this.trainNumberDateCheck.TabIndex = 3;
            this.trainNumberDateCheck.Text = "日期";
            this.trainNumberDateCheck.UseVisualStyleBackColor = true;
            this.trainNumberQuery.Location = new Point(113, 11);
            this.trainNumberQuery.Name = "trainNumberQuery";
            this.trainNumberQuery.Size = new Size(42, 23);
            this.trainNumberQuery.TabIndex = 2;
            this.trainNumberQuery.Text = "查询";
            this.trainNumberQuery.UseVisualStyleBackColor = true;
            this.trainNumberQuery.Click += new EventHandler(this.trainNumberQuery_Click);
            this.trainNumberCombo.FormattingEnabled = true;
            this.trainNumberCombo.Location = new Point(31, 13);
            this.trainNumberCombo.Name = "trainNumberCombo";
            this.trainNumberCombo.Size = new Size(76, 20);
            this.trainNumberCombo.TabIndex = 1;
            this.trainNumberCombo.TextUpdate += new EventHandler(this.trainNumberCombo_TextUpdate);
            this.trainNumberCombo.Enter += new EventHandler(this.startStation_Enter);
            this.label4.AutoSize = true;
            this.label4.Location = new Point(1, 18);
            this.label4.Name = "label4";
            this.label4.Size = new Size(29, 12);
            this.label4.TabIndex = 0;
            this.label4.Text = "车次";
            this.groupBox1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.queryDateCheck);
            this.groupBox1.Controls.Add(this.queryBackCheck);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.queryStartCheck);
            this.groupBox1.Controls.Add(this.queryEndCheck);
            this.groupBox1.Controls.Add(this.queryOtherCheck);
            this.groupBox1.Controls.Add(this.queryTkCheck);
            this.groupBox1.Controls.Add(this.queryDcCheck);
            this.groupBox1.Controls.Add(this.queryGtCheck);
            this.groupBox1.Controls.Add(this.queryAllCheck);
            this.groupBox1.Controls.Add(this.queryDate);
            this.groupBox1.Controls.Add(this.middleCheck);
            this.groupBox1.Controls.Add(this.middleStation);
            this.groupBox1.Controls.Add(this.endStation);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.startStation);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.queryBnt);
            this.groupBox1.Location = new Point(0, 1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(615, 60);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "发到站查询";
            this.queryDateCheck.AutoSize = true;
            this.queryDateCheck.Location = new Point(455, 18);
            this.queryDateCheck.Name = "queryDateCheck";
            this.queryDateCheck.Size = new Size(48, 16);
            this.queryDateCheck.TabIndex = 27;
            this.queryDateCheck.Text = "日期";
            this.queryDateCheck.UseVisualStyleBackColor = true;
            this.queryBackCheck.AutoSize = true;
            this.queryBackCheck.Location = new Point(389, 40);
            this.queryBackCheck.Name = "queryBackCheck";
            this.queryBackCheck.Size = new Size(48, 16);
            this.queryBackCheck.TabIndex = 26;
            this.queryBackCheck.Text = "返程";
            this.queryBackCheck.UseVisualStyleBackColor = true;
            this.label6.AutoSize = true;
            this.label6.Location = new Point(356, 41);
            this.label6.Name = "label6";
            this.label6.Size = new Size(11, 12);
            this.label6.TabIndex = 25;
            this.label6.Text = "|";
            this.label5.AutoSize = true;
            this.label5.Location = new Point(240, 41);
            this.label5.Name = "label5";
            this.label5.Size = new Size(11, 12);
            this.label5.TabIndex = 24;
            this.label5.Text = "|";
            this.queryStartCheck.AutoSize = true;
            this.queryStartCheck.Location = new Point(258, 40);
            this.queryStartCheck.Name = "queryStartCheck";
            this.queryStartCheck.Size = new Size(48, 16);
            this.queryStartCheck.TabIndex = 23;
            this.queryStartCheck.Text = "始发";
            this.queryStartCheck.UseVisualStyleBackColor = true;
            this.queryStartCheck.CheckedChanged += new EventHandler(this.queryStartCheck_CheckedChanged);
            this.queryEndCheck.AutoSize = true;
            this.queryEndCheck.Location = new Point(307, 40);
            this.queryEndCheck.Name = "queryEndCheck";
            this.queryEndCheck.Size = new Size(48, 16);
            this.queryEndCheck.TabIndex = 22;
            this.queryEndCheck.Text = "终到";
            this.queryEndCheck.UseVisualStyleBackColor = true;
            this.queryEndCheck.CheckedChanged += new EventHandler(this.queryEndCheck_CheckedChanged);
            this.queryOtherCheck.AutoSize = true;
            this.queryOtherCheck.Location = new Point(191, 40);
            this.queryOtherCheck.Name = "queryOtherCheck";
            this.queryOtherCheck.Size = new Size(48, 16);
            this.queryOtherCheck.TabIndex = 21;
            this.queryOtherCheck.Text = "其他";
            this.queryOtherCheck.UseVisualStyleBackColor = true;
            this.queryOtherCheck.CheckedChanged += new EventHandler(this.queryOtherCheck_CheckedChanged);
            this.queryTkCheck.AutoSize = true;
            this.queryTkCheck.Location = new Point(145, 40);
            this.queryTkCheck.Name = "queryTkCheck";
            this.queryTkCheck.Size = new Size(48, 16);
            this.queryTkCheck.TabIndex = 20;
            this.queryTkCheck.Text = "特快";
            this.queryTkCheck.UseVisualStyleBackColor = true;
            this.queryTkCheck.CheckedChanged += new EventHandler(this.queryTkCheck_CheckedChanged);
            this.queryDcCheck.AutoSize = true;
            this.queryDcCheck.Location = new Point(99, 40);
            this.queryDcCheck.Name = "queryDcCheck";
            this.queryDcCheck.Size = new Size(48, 16);
            this.queryDcCheck.TabIndex = 19;
            this.queryDcCheck.Text = "动车";
            this.queryDcCheck.UseVisualStyleBackColor = true;
            this.queryDcCheck.CheckedChanged += new EventHandler(this.queryDcCheck_CheckedChanged);
            this.queryGtCheck.AutoSize = true;
            this.queryGtCheck.Location = new Point(52, 40);
            this.queryGtCheck.Name = "queryGtCheck";
            this.queryGtCheck.Size = new Size(48, 16);
            this.queryGtCheck.TabIndex = 18;
            this.queryGtCheck.Text = "高铁";
            this.queryGtCheck.UseVisualStyleBackColor = true;
            this.queryGtCheck.CheckedChanged += new EventHandler(this.queryGtCheck_CheckedChanged);
            this.queryAllCheck.AutoSize = true;
            this.queryAllCheck.Checked = true;
            this.queryAllCheck.CheckState = CheckState.Checked;
            this.queryAllCheck.Location = new Point(4, 40);
            this.queryAllCheck.Name = "queryAllCheck";
            this.queryAllCheck.Size = new Size(48, 16);
            this.queryAllCheck.TabIndex = 17;
            this.queryAllCheck.Text = "所有";
            this.queryAllCheck.UseVisualStyleBackColor = true;
            this.queryAllCheck.CheckedChanged += new EventHandler(this.queryAllCheck_CheckedChanged);
            this.queryDate.CustomFormat = "yyyy-MM-dd";
            this.queryDate.Location = new Point(503, 15);
            this.queryDate.MinDate = new DateTime(2012, 4, 4, 0, 0, 0, 0);
            this.queryDate.Name = "queryDate";
            this.queryDate.Size = new Size(110, 21);
            this.queryDate.TabIndex = 16;
            this.queryDate.Value = new DateTime(2012, 4, 4, 0, 0, 0, 0);
            this.middleCheck.AutoSize = true;
            this.middleCheck.Location = new Point(304, 19);
            this.middleCheck.Name = "middleCheck";
            this.middleCheck.Size = new Size(48, 16);
            this.middleCheck.TabIndex = 14;
            this.middleCheck.Text = "中转";
            this.middleCheck.UseVisualStyleBackColor = true;
            this.middleStation.FormattingEnabled = true;
            this.middleStation.Location = new Point(352, 16);
            this.middleStation.Name = "middleStation";
            this.middleStation.Size = new Size(100, 20);
            this.middleStation.TabIndex = 13;
            this.middleStation.TextUpdate += new EventHandler(this.station_TextUpdate);
            this.middleStation.Enter += new EventHandler(this.startStation_Enter);
            this.endStation.FormattingEnabled = true;
            this.endStation.Location = new Point(158, 16);
            this.endStation.Name = "endStation";
            this.endStation.Size = new Size(100, 20);
            this.endStation.TabIndex = 12;
            this.endStation.TextUpdate += new EventHandler(this.station_TextUpdate);
            this.endStation.Enter += new EventHandler(this.startStation_Enter);
            this.label2.AutoSize = true;
            this.label2.Location = new Point(129, 20);
            this.label2.Name = "label2";
            this.label2.Size = new Size(29, 12);
            this.label2.TabIndex = 11;
            this.label2.Text = "到站";
            this.startStation.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.startStation.AutoCompleteSource = AutoCompleteSource.ListItems;
            this.startStation.FormattingEnabled = true;
            this.startStation.Location = new Point(29, 16);
            this.startStation.Name = "startStation";
            this.startStation.Size = new Size(100, 20);
            this.startStation.TabIndex = 10;
            this.startStation.TextUpdate += new EventHandler(this.station_TextUpdate);
            this.startStation.Enter += new EventHandler(this.startStation_Enter);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(2, 19);
            this.label1.Name = "label1";
            this.label1.Size = new Size(29, 12);
            this.label1.TabIndex = 9;
            this.label1.Text = "发站";
            this.queryBnt.Location = new Point(262, 15);
            this.queryBnt.Name = "queryBnt";
            this.queryBnt.Size = new Size(41, 23);
            this.queryBnt.TabIndex = 8;
            this.queryBnt.Text = "查询";
            this.queryBnt.UseVisualStyleBackColor = true;
            this.queryBnt.Click += new EventHandler(this.queryBnt_Click);
            this.trainScheduleGrid.AllowUserToAddRows = false;
            this.trainScheduleGrid.AllowUserToDeleteRows = false;
            this.trainScheduleGrid.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.trainScheduleGrid.BorderStyle = BorderStyle.None;
            this.trainScheduleGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.trainScheduleGrid.Columns.AddRange(new DataGridViewColumn[]
            {
            this.id,
            this.checi,
            this.sfzd,
            this.fz,
            this.fs,
            this.dz,
            this.ds,
            this.ls,
            this.swz,
            this.tdz,
            this.gjrw,
            this.rw,
            this.yw,
            this.ydz,
            this.edz,
            this.rz,
            this.yz
            });
            this.trainScheduleGrid.Location = new Point(0, 0);
            this.trainScheduleGrid.Name = "trainScheduleGrid";
            this.trainScheduleGrid.RowHeadersVisible = false;
            this.trainScheduleGrid.RowTemplate.Height = 23;
            this.trainScheduleGrid.Size = new Size(785, 255);
            this.trainScheduleGrid.TabIndex = 0;
            this.trainScheduleGrid.CellMouseDoubleClick += new DataGridViewCellMouseEventHandler(this.trainScheduleGrid_CellMouseDoubleClick);
            this.id.DataPropertyName = "id";
            this.id.Frozen = true;
            this.id.HeaderText = "id";
            this.id.Name = "id";
            this.id.Visible = false;
            this.checi.DataPropertyName = "checi";
            this.checi.Frozen = true;
            this.checi.HeaderText = "车次";
            this.checi.MinimumWidth = 30;
            this.checi.Name = "checi";
            this.checi.ReadOnly = true;
            this.checi.ToolTipText = "列车车次";
            this.checi.Width = 80;
            this.sfzd.DataPropertyName = "sfzd";
            this.sfzd.Frozen = true;
            this.sfzd.HeaderText = "始发-终到";
            this.sfzd.Name = "sfzd";
            this.sfzd.ReadOnly = true;
            this.sfzd.Width = 120;
            this.fz.DataPropertyName = "fz";
            this.fz.HeaderText = "发站";
            this.fz.Name = "fz";
            this.fz.ReadOnly = true;
            this.fz.Width = 80;
            this.fs.DataPropertyName = "fs";
            this.fs.HeaderText = "发时";
            this.fs.Name = "fs";
            this.fs.ReadOnly = true;
            this.fs.ToolTipText = "发车时间";
            this.fs.Width = 60;
            this.dz.DataPropertyName = "dz";
            this.dz.HeaderText = "到站";
            this.dz.Name = "dz";
            this.dz.ReadOnly = true;
            this.dz.Width = 80;
            this.ds.DataPropertyName = "ds";
            this.ds.HeaderText = "到时";
            this.ds.Name = "ds";
            this.ds.ReadOnly = true;
            this.ds.ToolTipText = "到站时间";
            this.ds.Width = 60;
            this.ls.DataPropertyName = "ls";
            this.ls.HeaderText = "历时";
            this.ls.Name = "ls";
            this.ls.ReadOnly = true;
            this.ls.Width = 60;
            this.swz.DataPropertyName = "swz";
            this.swz.HeaderText = "商务座";
            this.swz.Name = "swz";
            this.swz.ReadOnly = true;
            this.swz.Width = 80;
            this.tdz.DataPropertyName = "tdz";
            this.tdz.HeaderText = "特等座";
            this.tdz.Name = "tdz";
            this.tdz.ReadOnly = true;
            this.gjrw.DataPropertyName = "gjrw";
            this.gjrw.HeaderText = "高级软卧(上/下)";
            this.gjrw.Name = "gjrw";
            this.gjrw.ReadOnly = true;
            this.gjrw.Width = 120;
            this.rw.DataPropertyName = "rw";
            this.rw.HeaderText = "软卧(上/下)";
            this.rw.Name = "rw";
            this.rw.ReadOnly = true;
            this.yw.DataPropertyName = "yw";
            this.yw.HeaderText = "硬卧(上/中/下)";
            this.yw.Name = "yw";
            this.yw.ReadOnly = true;
            this.yw.Width = 120;
            this.ydz.DataPropertyName = "ydz";
            this.ydz.HeaderText = "一等座";
            this.ydz.Name = "ydz";
            this.ydz.ReadOnly = true;
            this.ydz.Width = 80;
            this.edz.DataPropertyName = "edz";
            this.edz.HeaderText = "二等座";
            this.edz.Name = "edz";
            this.edz.ReadOnly = true;
            this.edz.Width = 80;
            this.rz.DataPropertyName = "rz";
            this.rz.HeaderText = "软座";
            this.rz.Name = "rz";
            this.rz.ReadOnly = true;
            this.rz.Width = 60;
            this.yz.DataPropertyName = "yz";
            this.yz.HeaderText = "硬座";
            this.yz.Name = "yz";
            this.yz.ReadOnly = true;
            this.yz.Width = 60;
            this.tabPage2.Controls.Add(this.saleStationData);
            this.tabPage2.Controls.Add(this.groupBox3);
            this.tabPage2.Location = new Point(4, 29);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new Padding(1);
            this.tabPage2.Size = new Size(779, 247);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "火车票代售点查询";
            this.tabPage2.UseVisualStyleBackColor = true;
            this.saleStationData.AllowUserToAddRows = false;
            this.saleStationData.AllowUserToDeleteRows = false;
            this.saleStationData.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.saleStationData.BorderStyle = BorderStyle.None;
            this.saleStationData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.saleStationData.Columns.AddRange(new DataGridViewColumn[]
            {
            this.name,
            this.address,
            this.saletime,
            this.windownum
            });
            this.saleStationData.Location = new Point(0, 53);
            this.saleStationData.MultiSelect = false;
            this.saleStationData.Name = "saleStationData";
            this.saleStationData.ReadOnly = true;
            this.saleStationData.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Sunken;
            this.saleStationData.RowHeadersVisible = false;
            this.saleStationData.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToFirstHeader;
            this.saleStationData.RowTemplate.Height = 23;
            this.saleStationData.Size = new Size(776, 346);
            this.saleStationData.TabIndex = 1;
            this.saleStationData.CellDoubleClick += new DataGridViewCellEventHandler(this.saleStationData_CellDoubleClick);
            this.saleStationData.CellMouseEnter += new DataGridViewCellEventHandler(this.saleStationData_CellMouseEnter);
            this.name.DataPropertyName = "name";
            this.name.HeaderText = "名称";
            this.name.MinimumWidth = 80;
            this.name.Name = "name";
            this.name.ReadOnly = true;
            this.name.Width = 180;
            this.address.DataPropertyName = "address";
            dataGridViewCellStyle1.SelectionBackColor = Color.Blue;
            this.address.DefaultCellStyle = dataGridViewCellStyle1;
            this.address.HeaderText = "地址";
            this.address.MinimumWidth = 100;
            this.address.Name = "address";
            this.address.ReadOnly = true;
            this.address.ToolTipText = "双击可以定位代售点在地图上的位置";
            this.address.Width = 350;
            this.saletime.DataPropertyName = "saletime";
            this.saletime.HeaderText = "营业时间";
            this.saletime.Name = "saletime";
            this.saletime.ReadOnly = true;
            this.windownum.DataPropertyName = "windownum";
            this.windownum.HeaderText = "窗口数量";
            this.windownum.Name = "windownum";
            this.windownum.ReadOnly = true;
            this.groupBox3.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.agentExportBnt);
            this.groupBox3.Controls.Add(this.agentButton);
            this.groupBox3.Controls.Add(this.areaComboBox);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.cityComboBox);
            this.groupBox3.Controls.Add(this.label7);
            this.groupBox3.Controls.Add(this.provinceComboBox);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Location = new Point(4, 5);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new Size(772, 42);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "区域选择";
            this.agentExportBnt.Location = new Point(632, 12);
            this.agentExportBnt.Name = "agentExportBnt";
            this.agentExportBnt.Size = new Size(50, 23);
            this.agentExportBnt.TabIndex = 7;
            this.agentExportBnt.Text = "导出";
            this.agentExportBnt.UseVisualStyleBackColor = true;
            this.agentExportBnt.Click += new EventHandler(this.agentExportBnt_Click);
            this.agentButton.Location = new Point(573, 12);
            this.agentButton.Name = "agentButton";
            this.agentButton.Size = new Size(50, 23);
            this.agentButton.TabIndex = 6;
            this.agentButton.Text = "查询";
            this.agentButton.UseVisualStyleBackColor = true;
            this.agentButton.Click += new EventHandler(this.agentButton_Click);
            this.areaComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.areaComboBox.FormattingEnabled = true;
            this.areaComboBox.Location = new Point(441, 15);
            this.areaComboBox.Name = "areaComboBox";
            this.areaComboBox.Size = new Size(121, 20);
            this.areaComboBox.TabIndex = 5;
            this.label8.AutoSize = true;
            this.label8.Location = new Point(403, 19);
            this.label8.Name = "label8";
            this.label8.Size = new Size(35, 12);
            this.label8.TabIndex = 4;
            this.label8.Text = "区/县";
            this.cityComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cityComboBox.FormattingEnabled = true;
            this.cityComboBox.Location = new Point(269, 15);
            this.cityComboBox.Name = "cityComboBox";
            this.cityComboBox.Size = new Size(121, 20);
            this.cityComboBox.TabIndex = 3;
            this.cityComboBox.SelectedIndexChanged += new EventHandler(this.cityComboBox_SelectedIndexChanged);
            this.label7.AutoSize = true;
            this.label7.Location = new Point(248, 19);
            this.label7.Name = "label7";
            this.label7.Size = new Size(17, 12);
            this.label7.TabIndex = 2;
            this.label7.Text = "市";
            this.provinceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.provinceComboBox.FormattingEnabled = true;
            this.provinceComboBox.Location = new Point(120, 15);
            this.provinceComboBox.Name = "provinceComboBox";
            this.provinceComboBox.Size = new Size(121, 20);
            this.provinceComboBox.TabIndex = 1;
            this.provinceComboBox.SelectedIndexChanged += new EventHandler(this.provinceComboBox_SelectedIndexChanged);
            this.label3.AutoSize = true;
            this.label3.Location = new Point(7, 20);
            this.label3.Name = "label3";
            this.label3.Size = new Size(113, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "省份/直辖市/自治区";
            this.tabPage3.Controls.Add(this.locationBrowser);
            this.tabPage3.Location = new Point(4, 29);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new Size(779, 247);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "代售点定位";
            this.tabPage3.UseVisualStyleBackColor = true;
            this.locationBrowser.Dock = DockStyle.Fill;
            this.locationBrowser.Location = new Point(0, 0);
            this.locationBrowser.MinimumSize = new Size(20, 20);
            this.locationBrowser.Name = "locationBrowser";
            this.locationBrowser.Size = new Size(779, 402);
            this.locationBrowser.TabIndex = 0;
            this.topMenuStrip.Items.AddRange(new ToolStripItem[]
            {
            this.SystemToolStripMenu,
            this.helpToolStripMenuItem
            });
            this.topMenuStrip.Location = new Point(0, 0);
            this.topMenuStrip.Name = "topMenuStrip";
            this.topMenuStrip.Size = new Size(787, 24);
            this.topMenuStrip.TabIndex = 1;
            this.topMenuStrip.Text = "menuStrip1";
            this.SystemToolStripMenu.DropDownItems.AddRange(new ToolStripItem[]
            {
            this.ExitToolStripMenuItem
            });
            this.SystemToolStripMenu.Name = "SystemToolStripMenu";
            this.SystemToolStripMenu.Size = new Size(41, 20);
            this.SystemToolStripMenu.Text = "系统";
            this.ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
            this.ExitToolStripMenuItem.Size = new Size(94, 22);
            this.ExitToolStripMenuItem.Text = "退出";
            this.ExitToolStripMenuItem.Click += new EventHandler(this.ExitToolStripMenuItem_Click);
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[]
            {
            this.aboutToolStripMenuItem,
            this.updateSoftMenuItem
            });
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(41, 20);
            this.helpToolStripMenuItem.Text = "帮助";
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new Size(118, 22);
            this.aboutToolStripMenuItem.Text = "关于";
            this.aboutToolStripMenuItem.Click += new EventHandler(this.aboutToolStripMenuItem_Click);
            this.updateSoftMenuItem.Name = "updateSoftMenuItem";
            this.updateSoftMenuItem.Size = new Size(118, 22);
            this.updateSoftMenuItem.Text = "在线更新";
            this.updateSoftMenuItem.Click += new EventHandler(this.updateSoftMenuItem_Click);
            this.SystemMenuItem.Name = "SystemMenuItem";
            this.SystemMenuItem.Size = new Size(41, 20);
            this.SystemMenuItem.Text = "系统";
            this.ExitSystemMenuItem.Name = "ExitSystemMenuItem";
            this.ExitSystemMenuItem.Size = new Size(152, 22);
            this.ExitSystemMenuItem.Text = "退出";
            this.ExitSystemMenuItem.Click += new EventHandler(this.ExitSystemMenuItem_Click);
            this.adWebBrowser.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.adWebBrowser.Location = new Point(0, 383);
            this.adWebBrowser.MinimumSize = new Size(20, 20);
            this.adWebBrowser.Name = "adWebBrowser";
            this.adWebBrowser.Size = new Size(787, 89);
            this.adWebBrowser.TabIndex = 2;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(787, 469);
            base.Controls.Add(this.adWebBrowser);
            base.Controls.Add(this.tabControl1);
            base.Controls.Add(this.topMenuStrip);
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MainMenuStrip = this.topMenuStrip;
            this.MinimumSize = new Size(795, 503);
            base.Name = "TrainForm";
            this.Text = "智慧列车信息查询";
            base.WindowState = FormWindowState.Maximized;
            base.Load += new EventHandler(this.TrainForm_Load);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((ISupportInitialize)(this.trainScheduleGrid)).EndInit();
            this.tabPage2.ResumeLayout(false);
            ((ISupportInitialize)(this.saleStationData)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.topMenuStrip.ResumeLayout(false);
            this.topMenuStrip.PerformLayout();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Worker-thread routine that fetches the ad list, downloads image ads into dbDir/ad and
        /// writes a four-cells-per-row HTML table to last_adcontent.txt for the next start. Any
        /// exception is swallowed, leaving whatever file was last written.
        /// </summary>
        private void checkAdUpdate()
        {
            try
            {
                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
                // With no adapters there is no identifier to send, so nothing is fetched and the
                // cache stays as it was.
                if (interfaces == null || interfaces.Length < 1)
                {
                    return;
                }
                // Only the first adapter returned by GetAllNetworkInterfaces is used: the loop
                // breaks after one pass, so that adapter's physical address is the id sent.
                string mac = "";
                foreach (NetworkInterface adapter in interfaces)
                {
                    IPInterfaceProperties ipp = adapter.GetIPProperties();
                    PhysicalAddress address = adapter.GetPhysicalAddress();
                    mac = address.ToString();
                    break;
                }

                WebClient client = new WebClient();
                // Fills the #{type}, #{id} and #{pname} placeholders of the URL template held by
                // UpdateForm.
                String adUrls = UpdateForm.updateAdUrl.Replace("#{type}", "1").Replace("#{id}", mac).Replace("#{pname}", "train");

                byte[] bdata = client.DownloadData(adUrls);

                Encoding enc = Encoding.GetEncoding("utf-8");
                string data = enc.GetString(bdata);

                // Drops any text before the first '[' so only the JSON array reaches the
                // deserializer; if no '[' is found the whole response is passed on.
                int startIndex = data.IndexOf('[');
                if (startIndex >= 0)
                    data = data.Substring(startIndex);

                // A blank response leaves the previous cache untouched; the ad folder is created
                // on demand before any image is saved.
                if (data != null && data.Trim().Length > 0)
                {
                    if (!System.IO.Directory.Exists(dbDir + "/ad"))
                    {
                        System.IO.Directory.CreateDirectory(dbDir + "/ad");
                    }

                    // Json.NET maps the array elements onto AdPublish properties by name; a null
                    // or empty list skips the rewrite.
                    List<AdPublish> adlist = JsonConvert.DeserializeObject<List<AdPublish>>(data);
                    if (adlist != null && adlist.Count > 0)
                    {
                        List<AdPublish> hrefList = new List<AdPublish>();
                        List<AdPublish> imageList = new List<AdPublish>();
                        List<AdPublish> scriptList = new List<AdPublish>();
                        foreach (AdPublish ad in adlist)
                        {
                            if (ad.Type == AD_TYPE_HREF)
                            {
                                hrefList.Add(ad);
                            }
                            else if (ad.Type == AD_TYPE_IMAGE)
                            {
                                // The image is fetched from a second URL formed by appending the
                                // ad's Id; a zero-length response drops the ad from the page.
                                byte[] imageData = client.DownloadData(new System.Uri(UpdateForm.updateAdImageUrl + ad.Id));
                                if (imageData.Length > 0)
                                {
                                    // Saved as Id.Image_type under dbDir/ad; ImageFile keeps this
                                    // local path, which the generated HTML uses as the img src.
                                    String filePath = dbDir + "/ad/" + ad.Id + "." + ad.Image_type;
                                    System.IO.FileStream fs = System.IO.File.Create(filePath);
                                    fs.Write(imageData, 0, imageData.Length);
                                    fs.Close();
                                    ad.ImageFile = filePath;
                                    imageList.Add(ad);
                                }
                            }
                            else if (ad.Type == AD_TYPE_SCRIPT)
                            {
                                scriptList.Add(ad);
                            }
                        }
                        // Builds a complete HTML document so the constructor can assign the file's
                        // content straight to DocumentText.
                        StringBuilder html = new StringBuilder();
                        html.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/html4/loose.dtd\">");
                        html.Append("\n<html>\n<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />\n");
                        html.Append("<title>广告</title>\n</head>\n<body style=\"padding: 0px;margin: 0px\">\n");
                        html.Append("<table>");

                        // With no usable ads the file still receives an empty table, which
                        // replaces any earlier cache.
                        if (imageList.Count > 0 || hrefList.Count > 0 || scriptList.Count > 0)
                        {
                            // imagei counts filled table cells across all three lists: a row opens
                            // when it is a multiple of 4 before a cell and closes when it becomes
                            // one after. Example: 5 images give a row of cells 1 to 4, then a row
                            // holding cell 5 that the final check closes.
                            int imagei = 0;
                            foreach (AdPublish ad in imageList)
                            {
                                if (imagei % 4 == 0)
                                {
                                    html.Append("<tr>");
                                }
                                imagei++;
                                html.Append("<td valign=\"top\"><a href=\"" + ad.Url + "\" target=\"_blank\"><img src=\"" + ad.ImageFile + "\" border=\"0\"/></a></td>");
                                if (imagei % 4 == 0)
                                {
                                    html.Append("</tr>");
                                }
                            }
                            // Links are packed four to a cell: ii counts entries, a td opens at
                            // ii%4==0 and closes after the fourth, which advances imagei by one
                            // cell. Example: after 1 image, 6 links fill one cell with links 1-4
                            // (imagei 2) and leave links 5-6 in a cell closed at the end.
                            int ii = 0;
                            foreach (AdPublish ad in hrefList)
                            {
                                if (imagei % 4 == 0)
                                {
                                    html.Append("<tr>");
                                }
                                if (ii % 4 == 0)
                                {
                                    html.Append("<td valign=\"top\">");
                                }
                                ii++;
                                html.Append("<a href=\"" + ad.Url + "\" target=\"_blank\">" + ad.Title + "</a>");
                                if (ii % 4 == 0)
                                {
                                    imagei++;
                                    html.Append("</td>");
                                }
                                if (imagei % 4 == 0)
                                {
                                    html.Append("</tr>");
                                }
                            }
                            // Scripts continue the same ii and imagei counters as links, so they
                            // can share a cell with the last links; ad.Script is inserted into the
                            // page as raw HTML.
                            foreach (AdPublish ad in scriptList)
                            {
                                if (imagei % 4 == 0)
                                {
                                    html.Append("<tr>");
                                }
                                if (ii % 4 == 0)
                                {
                                    html.Append("<td valign=\"top\">");
                                }
                                ii++;
                                html.Append(ad.Script);
                                if (ii % 4 == 0)
                                {
                                    imagei++;
                                    html.Append("</td>");
                                }
                                if (imagei % 4 == 0)
                                {
                                    html.Append("</tr>");
                                }
                            }
                            // Closes a cell or row left open when a counter stopped short of a
                            // multiple of four.
                            if (ii % 4 != 0)
                            {
                                html.Append("</td>");
                            }
                            if (imagei % 4 != 0)
                            {
                                html.Append("</tr>");
                            }
                        }

                        html.Append("</table>\n</body>\n</html>");

                        // Overwrites the cache that the constructor loads into adWebBrowser on the
                        // next start.
                        System.IO.File.WriteAllText(dbDir + "/ad/last_adcontent.txt", html.ToString());
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Opens the shared connection, fills the province list, then compares the local data
        /// version with the server's and offers an update.
        /// </summary>
        private void TrainForm_Load(object sender, EventArgs e)
        {
            // Past dates cannot be picked; set at load time so the limit follows the current day
            // instead of the designer value.
            this.trainNumberDate.MinDate = DateTime.Now;
            this.queryDate.MinDate = DateTime.Now;

            // The Jet 4.0 provider opens the extracted ejourney.dll file as an Access database,
            // using the getSoftInfo result as password. Share Deny Write blocks other writers
            // while it is open. The connection stays open for the form's life and is used by every
            // static helper, and the Jet provider needs a 32-bit process.
            dataConn = new OleDbConnection(
                "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dbDir + "\\" +
                "ejourney.dll"
                + ";Mode=Share Deny Write;" +
                "Persist Security Info=False;Jet OLEDB:Database Password=" + userValue);

            dataConn.Open();

            // Provinces are the train_city rows with pid 0; cities and areas hang below them
            // through pid, as updateCityComboBox reads them.
            String sql = "select id,name,pinyin from train_city where pid = 0 order by id";
            OleDbCommand cmd = new OleDbCommand(sql, dataConn);
            OleDbDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                this.provinceComboBox.Items.Add(new SelectItem(reader.GetInt32(0), reader.GetString(1), reader.GetString(2)));
            }
            reader.Dispose();
            cmd.Dispose();

            WebClient client=new WebClient();
            // Stays 0 if the download throws a WebException, so the comparison below cannot prompt
            // when the server is unreachable.
            int newVersion = 0;
            try
            {
                string vs=client.DownloadString(UpdateForm.checkUrl);
                newVersion = Convert.ToInt32(vs.Trim());
            }
            catch (WebException)
            {
                // 服务器不可达时不比较数据版本
            }

            // The stored value is text converted to an integer and compared with the server's
            // number; for example local 5 against server 6 prompts, while equal or higher values
            // do not.
            sql = "select value from soft_info where name='DATA_DATE'";
            cmd = new OleDbCommand(sql, dataConn);
            reader = cmd.ExecuteReader();
            if (reader.HasRows)
            {
                reader.Read();
                int CurrVS = Convert.ToInt32(reader.GetString(0).Trim());
                if (CurrVS < newVersion)
                {
                    DialogResult result = MessageBox.Show(this, "有新的数据版本,是否现在更新?", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        // The main form is hidden, not closed, while UpdateForm carries out the
                        // update.
                        this.Visible = false;
                        UpdateForm uf = new UpdateForm();
                        uf.setCheck(false);
                        uf.startUpdate();
                    }
                }
                
            }

            reader.Dispose();
            cmd.Dispose();
            client.Dispose();
        }

        /// <summary>
        /// Keeps "所有" exclusive: checking it clears every type and start/end filter, and unchecking
        /// it while no type is checked checks all four types. Each assignment here raises that
        /// box's CheckedChanged, but those handlers act only on checking, so no loop arises.
        /// </summary>
        private void queryAllCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
            {
                queryGtCheck.Checked = false;
                queryDcCheck.Checked = false;
                queryTkCheck.Checked = false;
                queryOtherCheck.Checked = false;
                queryStartCheck.Checked = false;
                queryEndCheck.Checked = false;
            }
            else if (!queryGtCheck.Checked && !queryDcCheck.Checked && !queryTkCheck.Checked && !queryOtherCheck.Checked)
            {
                queryGtCheck.Checked = true;
                queryDcCheck.Checked = true;
                queryTkCheck.Checked = true;
                queryOtherCheck.Checked = true;
            }
        }

        /// <summary>
        /// Checking any specific type turns "所有" off; unchecking one does nothing, so every type
        /// can end up unchecked, and queryBnt_Click then adds no type condition.
        /// </summary>
        private void queryGtCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
            {
                queryAllCheck.Checked = false;
            }
        }

        /// <summary>
        /// Same rule as the other type boxes: checking 动车 switches "所有" off so queryBnt_Click reads
        /// isAll as false.
        /// </summary>
        private void queryDcCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
            {
                queryAllCheck.Checked = false;
            }
        }

        /// <summary>
        /// Same rule for 特快; checking it forces the filtered branch in queryBnt_Click.
        /// </summary>
        private void queryTkCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
            {
                queryAllCheck.Checked = false;
            }
        }

        /// <summary>
        /// Same rule for 其他, whose codes are the K, L, N and 0 group in queryBnt_Click.
        /// </summary>
        private void queryOtherCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
            {
                queryAllCheck.Checked = false;
            }
        }

        /// <summary>
        /// The start and end filters also switch "所有" off, because queryBnt_Click adds the s1.type
        /// and s2.type conditions only when isAll is false.
        /// </summary>
        private void queryStartCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
            {
                queryAllCheck.Checked = false;
            }
        }

        /// <summary>
        /// Checking 终到 turns "所有" off so the s2.type = 3 condition is applied.
        /// </summary>
        private void queryEndCheck_CheckedChanged(object sender, EventArgs e)
        {
            if (((CheckBox)sender).Checked)
            {
                queryAllCheck.Checked = false;
            }
        }

        /**
             * 当控件获取到焦点的时候展开下拉框
             */
        private void startStation_Enter(object sender, EventArgs e)
        {
            ((ComboBox)sender).DroppedDown = true;
        }

        /**
         * 站点查询更新
         */
        private void station_TextUpdate(object sender, EventArgs e)
        {
            // Shared by the start, end and middle station boxes; the sender decides which box is
            // refilled.
            ComboBox cb = (ComboBox)sender;

            // Trims and upper-cases the typed text before matching; empty input leaves the list
            // unchanged.
            String input = cb.Text.Trim().ToUpper();

            if (input.Length > 0)
            {
                updateStationComboboxDelegate d = new updateStationComboboxDelegate(updateStationCombobox);

                // BeginInvoke queues the refresh on the UI thread to run after this event returns,
                // so Items are not cleared inside the same box's TextUpdate.
                cb.BeginInvoke(d, new object[] { cb, input });
            }
        }

        /**
         * 车次查询更新
         */
        private void trainNumberCombo_TextUpdate(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;

            String input = cb.Text.Trim().ToUpper();

            if (input.Length > 0)
            {
                // Reuses the station delegate type, since updateNumberCombox has the same
                // (ComboBox, string) signature.
                updateStationComboboxDelegate d = new updateStationComboboxDelegate(updateNumberCombox);

                cb.BeginInvoke(d, new object[] { cb, input });
            }
        }

        /**
         * 更新
         */
        private static void updateStationCombobox(ComboBox box, String input)
        {
            // Replaces the list with stations whose name or pinyin starts with the input; for
            // input "SH" both patterns become "SH%".
            lock (stationRun)
            {
                box.Items.Clear();

                String sql = "select id,name from train_station where name like @name or pinyin like @py order by id";
                OleDbCommand cmd = new OleDbCommand(sql, dataConn);
                // OLE DB binds parameters by position, not name, so these Add calls must follow
                // the order of @name and @py in the SQL text.
                cmd.Parameters.Add("name", input + "%");
                cmd.Parameters.Add("py", input + "%");
                OleDbDataReader reader = cmd.ExecuteReader();

                box.BeginUpdate();
                while (reader.Read())
                {
                    box.Items.Add(new SelectItem(reader.GetInt32(0), reader.GetString(1), null));
                }
                box.EndUpdate();

                reader.Dispose();
                cmd.Dispose();
                // Clearing Items wipes the typed text, so it is restored after the list drops down
                // and the caret is moved to its end, letting typing continue.
                box.DroppedDown = true;
                
                box.Text = input;
                box.SelectionStart = input.Length;
            }
        }

        /**
         * 更新
         */
        private static void updateNumberCombox(ComboBox box, String input)
        {
            lock (numberRun)
            {
                box.Items.Clear();

                // Matches the input anywhere in the train number ("%input%"), unlike the prefix
                // match used for stations.
                String sql = "select id,train_number from train_number where train_number like @num order by id";
                OleDbCommand cmd = new OleDbCommand(sql, dataConn);
                cmd.Parameters.Add("num", "%" + input + "%");
                OleDbDataReader reader = cmd.ExecuteReader();

                box.BeginUpdate();
                while (reader.Read())
                {
                    box.Items.Add(new SelectItem(reader.GetInt32(0), reader.GetString(1), null));
                }
                box.EndUpdate();

                reader.Dispose();
                cmd.Dispose();
                box.DroppedDown = true;
                
                box.Text = input;
                box.SelectionStart = input.Length;
            }
        }

        /// <summary>
        /// 省份选择变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void provinceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Refills the city box for the chosen province and empties the area box, since areas
            // depend on the city that is about to change.
            ComboBox cb = (ComboBox)sender;
            Object o = cb.SelectedItem;
            if (o != null)
            {
                SelectItem item = (SelectItem)o;
                updateCityComboxDelegate d = new updateCityComboxDelegate(updateCityComboBox);
                cityComboBox.BeginInvoke(d, new object[] { cityComboBox, item.getId() });
                areaComboBox.Items.Clear();
            }
        }

        /// <summary>
        /// 更新城市列表
        /// </summary>
        /// <param name="box"></param>
        /// <param name="pid"></param>
        public static void updateCityComboBox(ComboBox box, int pid)
        {
            // Serves both levels of the province, city and area chain, which all live in
            // train_city linked by pid. When exactly one child exists it is selected, which fires
            // the city box's SelectedIndexChanged and cascades to the area list.
            String sql = "select id,name,pinyin from train_city where pid = " + pid + " order by id";
            OleDbCommand cmd = new OleDbCommand(sql, dataConn);
            OleDbDataReader reader = cmd.ExecuteReader();
            box.Items.Clear();

            while (reader.Read())
            {
                box.Items.Add(new SelectItem(reader.GetInt32(0), reader.GetString(1), reader.GetString(2)));
            }
            reader.Dispose();
            cmd.Dispose();

            if (box.Items.Count == 1)
            {
                box.SelectedIndex = 0;
            }
        }

        /**
         * 城市选择事件
         */
        private void cityComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            Object o = cb.SelectedItem;
            if (o != null)
            {
                SelectItem item = (SelectItem)o;
                updateCityComboxDelegate d = new updateCityComboxDelegate(updateCityComboBox);
                // Queued through cityComboBox but fills areaComboBox; the control used for
                // BeginInvoke only picks the UI thread.
                cityComboBox.BeginInvoke(d, new object[] { areaComboBox, item.getId() });
            }
        }

        /// <summary>
        /// 代售点查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void agentButton_Click(object sender, EventArgs e)
        {
            // Province and city are required and the area is optional: a_id stays 0 without one,
            // and the query covers every area under the city, e.g. city 12 gives "areaid in
            // (select id from train_city where pid = 12)".
            if (provinceComboBox.SelectedIndex >= 0 && cityComboBox.SelectedIndex >= 0)
            {
                int p_id = ((SelectItem)provinceComboBox.SelectedItem).getId();
                int c_id = ((SelectItem)cityComboBox.SelectedItem).getId();
                int a_id = 0;
                if (areaComboBox.SelectedIndex >= 0)
                {
                    a_id=((SelectItem)areaComboBox.SelectedItem).getId();
                }

                String sql = "select id,name,address,saletime,window_num from train_agent where areaid ";
                if (a_id > 0)
                {
                    sql += "= " + a_id;
                }
                else
                {
                    sql += "in (select id from train_city where pid = " + c_id + ")";
                }

                queryAgentDataDelegate d = new queryAgentDataDelegate(queryAgentData);
                // Queues the query on the UI thread, where queryAgentData replaces the grid's
                // DataSource.
                saleStationData.BeginInvoke(d, new object[]{saleStationData,sql});
                
            }
            else
            {
                MessageBox.Show("请选择省和城市");
            }
        }

        /// <summary>
        /// Table column names match the agent grid's DataPropertyName values so binding fills them;
        /// reader column 0 (id) is skipped.
        /// </summary>
        public static void queryAgentData(DataGridView view,String sql){
            OleDbCommand cmd = new OleDbCommand(sql, dataConn);
            OleDbDataReader reader = cmd.ExecuteReader();

            DataTable data = new DataTable();
            data.Columns.Add("name", typeof(String));
            data.Columns.Add("address", typeof(String));
            data.Columns.Add("saletime", typeof(String));
            data.Columns.Add("windownum", typeof(int));

            while (reader.Read())
            {
                data.Rows.Add(reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetInt32(4));
            }

            view.DataSource = data;
            // HasRows is checked after the loop; an empty result still binds an empty table before
            // the message appears.
            if (!reader.HasRows)
            {
                MessageBox.Show(currentForm, "没有匹配的数据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            reader.Dispose();
            cmd.Dispose();
        }

        /// <summary>
        /// Only the address column (index 1) responds; its text is appended to the map query and
        /// the map tab (index 2) is brought forward.
        /// </summary>
        private void saleStationData_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == 1)
            {
                DataGridViewRow row=saleStationData.Rows[e.RowIndex];
                String address = (String)row.Cells[1].Value;
                locationBrowser.Navigate("http://ditu.google.cn/maps?f=q&hl=zh-CN&q=" + address + "&layer=&ie=gb2312&z=16&om=1&iwloc=addr");
                tabControl1.SelectedIndex = 2;
            }
        }

        /// <summary>
        /// Handles both context menus; the branch is chosen by the clicked item's text, set in the
        /// constructor.
        /// </summary>
        private void contextMenuStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Text == "地图定位")
            {
                // The row comes from the last CellMouseEnter; the column is not rechecked because
                // this menu is attached to the address column only.
                if (cRowIndex >= 0 && cColumnIndex >= 0)
                {
                    DataGridViewRow row = saleStationData.Rows[cRowIndex];
                    String address = (String)row.Cells[1].Value;
                    locationBrowser.Navigate("http://ditu.google.cn/maps?f=q&hl=zh-CN&q=" + address + "&layer=&ie=gb2312&z=16&om=1&iwloc=addr");
                    tabControl1.SelectedIndex = 2;
                }
            }
            else if(e.ClickedItem.Text=="导出"){
                // Exports every cell, the hidden id column included, tab-separated with a trailing
                // tab and one CRLF line per row; an empty grid shows a prompt instead.
                if (trainScheduleGrid.Rows.Count > 0)
                {
                    StringBuilder data = new StringBuilder("");
                    for (int i = 0; i < trainScheduleGrid.Rows.Count; i++)
                    {
                        DataGridViewCellCollection cells = trainScheduleGrid.Rows[i].Cells;
                        for (int j = 0; j < cells.Count; j++)
                        {
                            data.Append(cells[j].Value).Append("\t");
                        }
                        data.Append("\r\n");
                    }

                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    // ToFileTimeUtc yields a large tick count, so each export gets a distinct
                    // default file name.
                    sfd.FileName = "列车时刻-" + System.DateTime.Now.ToFileTimeUtc()+".txt";
                    if (sfd.ShowDialog() == DialogResult.OK)
                    {
                        Stream outStream = sfd.OpenFile();
                        // StreamWriter writes UTF-8 by default, and closing it also closes the
                        // stream returned by OpenFile.
                        StreamWriter writer = new StreamWriter(outStream);
                        writer.Write(data.ToString());
                        writer.Close();
                        MessageBox.Show(this, "数据已导出", "提示");
                    }
                }
                else
                {
                    MessageBox.Show("请先查询数据，然后再导出");
                }
            }
        }

        /// <summary>
        /// 代售点数据选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void saleStationData_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // Records the hovered cell so the context menu, opened by right-click over it, knows
            // which row to locate.
            cRowIndex = e.RowIndex;
            cColumnIndex = e.ColumnIndex;
        }

        private void saleStationData_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            cRowIndex = -1;
            cColumnIndex = -1;
        }

        private void ExitSystemMenuItem_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// 列车时刻查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trainNumberQuery_Click(object sender, EventArgs e)
        {
            // Looks up one train's full run: s1 is its stop with type 1 and s2 its stop with type
            // 3, the same codes the 始发 and 终到 filters use. The result goes through
            // updateTrainSchedule in grid mode 2.
            if (trainNumberCombo.SelectedIndex >= 0)
            {
                int nid = ((SelectItem)trainNumberCombo.SelectedItem).getId();
                
                bool isNow = this.trainNumberDateCheck.Checked;

                DateTime d = trainNumberDate.Value;
                // Packs the date as a yyyymmdd integer; day 5 of month 3 adds 3*100+5 = 305 to
                // Year*10000. It is compared with active_date.
                int iDate=d.Year*10000+d.Month*100+d.Day;

                queryScheduleDelegate u = new queryScheduleDelegate(updateTrainSchedule);
                string sql = "select n.id as objid,n.train_number as code,n.name as tname,t1.id as sid,"
                            + "t1.name as sname,s1.leave_time as stime,"
                            + "s1.take_time as stake,t2.id as eid, "
                            + "t2.name as ename,s2.arrive_time as etime,s2.take_time as etake,"
                            + "s1.business as sbusiness,s2.business as ebusiness,"
                            + "s1.special as sspecial,s2.special as especial,"
                            + "s1.first as sfirst,s2.first as efirst,"
                            + "s1.second as ssecond,s2.second as esecond,"
                            + "s1.as_sleeper_up as sas_sleeper_up,s2.as_sleeper_up as eas_sleeper_up,"
                            + "s1.as_sleeper_down as sas_sleeper_down,s2.as_sleeper_down as eas_sleeper_down,"
                            + "s1.cs_sleeper_up as scs_sleeper_up,s2.cs_sleeper_up as ecs_sleeper_up,"
                            + "s1.cs_sleeper_down as scs_sleeper_down,s2.cs_sleeper_down as ecs_sleeper_down,"
                            + "s1.sleeper_up as ssleeper_up,s2.sleeper_up as esleeper_up,"
                            + "s1.sleeper_middle as ssleeper_middle,s2.sleeper_middle as esleeper_middle,"
                            + "s1.sleeper_down as ssleeper_down,s2.sleeper_down as esleeper_down,"
                            + "s1.soft_seat as ssoft_seat,s2.soft_seat as esoft_seat,"
                            + "s1.seat as sseat,s2.seat as eseat from ";

                // With the date check, the joins are wrapped in extra parentheses so the two left
                // joins to train_number_status below can follow; Jet needs each join nested in its
                // own parentheses.
                if (isNow)
                {
                    //添加对火车停运情况的处理 
                    sql += " (( ";
                }
                sql += "((((train_schedule as s1 inner join train_schedule as s2 on s1.number_id=s2.number_id) "
                            + "inner join train_number as n on s1.number_id = n.id) "
	                        + "inner join train_station as t1 on s1.station_id=t1.id) "
	                        + "inner join train_station as t2 on s2.station_id=t2.id)";
                
                if (isNow)
                {
                    // ns picks, per train, the highest status id for that date, and ns2 loads that
                    // row; the later ns2.type = 1 keeps only trains whose latest status is type 1,
                    // so trains with no status row for the date drop out.
                    sql += " left join (select train_number_id,max(id) as mdate from "
                        + "train_number_status where active_date = @dnum "
                        + "group by train_number_id ) as ns on n.id = ns.train_number_id) "
                        + "left join train_number_status as ns2 on ns.mdate=ns2.id) ";
                }
                
                sql += " where s1.type=1 and s2.type=3 and n.id = @nid ";

                if (isNow)
                {
                    sql += " and ns2.type = 1 ";
                }
                
                // Parameters go as name and value pairs in placeholder order: @dnum appears before
                // @nid in the text, so dnum comes first when present.
                trainScheduleGrid.BeginInvoke(u, new object[] { trainScheduleGrid, 2, sql ,
                    isNow ? new object[]{ "dnum",iDate,"nid",nid} :
                    new object[]{"nid",nid}});
            }
            else
            {
                MessageBox.Show("请选择车次");
            }
        }

        /// <param name="view"></param>
        /// <param name="type">1时刻表，2车票</param>
        /// <param name="sql"></param>
        /// <param name="ps"></param>
        public static void updateTrainSchedule(DataGridView view, int type, String sql, params object[] ps)
        {
            // ps must hold name and value pairs and is read two items at a time. Mode 1 builds a
            // five-column table; mode 2 builds the seventeen columns of the ticket grid.
            OleDbCommand cmd = new OleDbCommand(sql, dataConn);

            for (int i = 0; i < ps.Length; i += 2)
            {
                cmd.Parameters.Add(new OleDbParameter((String)ps[i], ps[i + 1]));
            }

            OleDbDataReader reader = cmd.ExecuteReader();

            if (type == 1)
            {
                DataTable data = new DataTable();
                data.Columns.Add("zx", typeof(int));
                data.Columns.Add("zm", typeof(String));
                data.Columns.Add("ds", typeof(String));
                data.Columns.Add("fs", typeof(String));
                data.Columns.Add("ls", typeof(String));

                while (reader.Read())
                {
                    data.Rows.Add(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(3), reader.GetString(4));
                }

                view.DataSource = data;
            }
            else if (type == 2)
            {
                DataTable data = new DataTable();
                data.Columns.Add("id", typeof(int));
                data.Columns.Add("checi", typeof(String));
                data.Columns.Add("sfzd", typeof(String));
                data.Columns.Add("fz", typeof(String));
                data.Columns.Add("fs", typeof(String));
                data.Columns.Add("dz", typeof(String));
                data.Columns.Add("ds", typeof(String));
                data.Columns.Add("ls", typeof(String));
                data.Columns.Add("swz", typeof(String));
                data.Columns.Add("tdz", typeof(String));
                data.Columns.Add("gjrw", typeof(String));
                data.Columns.Add("rw", typeof(String));
                data.Columns.Add("yw", typeof(String));
                data.Columns.Add("ydz", typeof(String));
                data.Columns.Add("edz", typeof(String));
                data.Columns.Add("rz", typeof(String));
                data.Columns.Add("yz", typeof(String));

                while (reader.Read())
                {
                    int addday = 0;
                    // Reads take_time of the two stops (reader columns 6 and 10) as hh:mm strings;
                    // when the start value has five characters the duration is their difference,
                    // otherwise the end value is shown as it is.
                    String sTime = reader.GetString(6);
                    String eTime = reader.GetString(10);
                    string DispTime = eTime;
                    if (sTime.Length == 5)
                    {
                        // Minutes borrow an hour when negative. Example: start 01:50 and end 04:20
                        // give m = -30, which becomes 30 with one hour borrowed, h = 4-1-1 = 2,
                        // shown as 02:30.
                        int m = Convert.ToInt32(eTime.Substring(3)) - Convert.ToInt32(sTime.Substring(3));
                        if (m < 0)
                        {
                            addday = 1;
                            m += 60;
                        }

                        int h = Convert.ToInt32(eTime.Substring(0, 2)) - Convert.ToInt32(sTime.Substring(0, 2));
                        h -= addday;

                        // Pads hours and minutes to two digits each.
                        DispTime = (h > 9 ? h.ToString() : ("0" + h)) + ":" + (m > 9 ? m.ToString() : ("0" + m));
                    }

                    // Each seat count is the end stop's column minus the start stop's, e.g.
                    // business is column 12 minus column 11; zero or negative shows "-".
                    int sw_num = reader.GetInt32(12) - reader.GetInt32(11);
                    int td_num = reader.GetInt32(14) - reader.GetInt32(13);
                    int yd_num = reader.GetInt32(16) - reader.GetInt32(15);
                    int ed_num = reader.GetInt32(18) - reader.GetInt32(17);
                    int gjrw_up_num = reader.GetInt32(20) - reader.GetInt32(19);
                    int gjrw_down_num = reader.GetInt32(22) - reader.GetInt32(21);
                    int rw_up_num = reader.GetInt32(24) - reader.GetInt32(23);
                    int rw_down_num = reader.GetInt32(26) - reader.GetInt32(25);
                    int yw_up_num = reader.GetInt32(28) - reader.GetInt32(27);
                    int yw_middle_num = reader.GetInt32(30) - reader.GetInt32(29);
                    int yw_down_num = reader.GetInt32(32) - reader.GetInt32(31);
                    int rz_num = reader.GetInt32(34) - reader.GetInt32(33);
                    int yz_num = reader.GetInt32(36) - reader.GetInt32(35);

                    // Sleeper cells join berth counts with slashes, e.g. "3/-/5" for up, middle
                    // and down, where "-" marks no seats.
                    String gjrw_nums = (gjrw_up_num > 0 ? gjrw_up_num.ToString() : "-") + "/" + (gjrw_down_num > 0 ? gjrw_down_num.ToString() : "-");
                    String rw_nums = (rw_up_num > 0 ? rw_up_num.ToString() : "-") + "/" + (rw_down_num > 0 ? rw_down_num.ToString() : "-");
                    String yw_nums = (yw_up_num > 0 ? yw_up_num.ToString() : "-") + "/" + (yw_middle_num > 0 ? yw_middle_num.ToString() : "-") + "/" + (yw_down_num > 0 ? yw_down_num.ToString() : "-");

                    // Values must follow the table's column order: id is objid, then code, train
                    // name, start name, leave time, end name, arrive time, duration and the seat
                    // columns.
                    data.Rows.Add(reader.GetInt32(0), reader.GetString(1), reader.GetString(2), reader.GetString(4), reader.GetString(5), reader.GetString(8), reader.GetString(9), DispTime, sw_num > 0 ? sw_num.ToString() : "-", td_num > 0 ? td_num.ToString() : "-", gjrw_nums,
                        rw_nums, yw_nums, yd_num > 0 ? yd_num.ToString() : "-", ed_num > 0 ? ed_num.ToString() : "-", rz_num > 0 ? rz_num.ToString() : "-", yz_num > 0 ? yz_num.ToString() : "-");

                }

                view.DataSource = data;
                // As in queryAgentData, an empty result binds an empty table before the notice is
                // shown.
                if (!reader.HasRows)
                {
                    MessageBox.Show(currentForm, "没有匹配的数据", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            reader.Dispose();
            cmd.Dispose();
        }

        /// <summary>
        /// 车次发站查询
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void queryBnt_Click(object sender, EventArgs e)
        {
            // Both stations must be picked from the list; their ToString values become LIKE
            // prefixes, and the middle station is read only if one is selected.
            if (startStation.SelectedIndex >= 0 && endStation.SelectedIndex >= 0)
            {
                String start=startStation.SelectedItem.ToString();
                String end = endStation.SelectedItem.ToString();

                bool isMiddle = middleCheck.Checked;
                String middle = middleStation.SelectedIndex >= 0 ? middleStation.SelectedItem.ToString() : "";

                String sql="select n.id as objid,n.train_number as code,n.name as tname,t1.id as sid,"
                            + "t1.name as sname,s1.leave_time as stime,"
                            + "s1.take_time as stake,t2.id as eid, "
                            + "t2.name as ename,s2.arrive_time as etime,s2.take_time as etake,"
                            + "s1.business as sbusiness,s2.business as ebusiness,"
                            + "s1.special as sspecial,s2.special as especial,"
                            + "s1.first as sfirst,s2.first as efirst,"
                            + "s1.second as ssecond,s2.second as esecond,"
                            + "s1.as_sleeper_up as sas_sleeper_up,s2.as_sleeper_up as eas_sleeper_up,"
                            + "s1.as_sleeper_down as sas_sleeper_down,s2.as_sleeper_down as eas_sleeper_down,"
                            + "s1.cs_sleeper_up as scs_sleeper_up,s2.cs_sleeper_up as ecs_sleeper_up,"
                            + "s1.cs_sleeper_down as scs_sleeper_down,s2.cs_sleeper_down as ecs_sleeper_down,"
                            + "s1.sleeper_up as ssleeper_up,s2.sleeper_up as esleeper_up,"
                            + "s1.sleeper_middle as ssleeper_middle,s2.sleeper_middle as esleeper_middle,"
                            + "s1.sleeper_down as ssleeper_down,s2.sleeper_down as esleeper_down,"
                            + "s1.soft_seat as ssoft_seat,s2.soft_seat as esoft_seat,"
                            + "s1.seat as sseat,s2.seat as eseat from ";
                
                bool isBack = queryBackCheck.Checked;
                bool isNow = queryDateCheck.Checked;
                DateTime d = queryDate.Value;
                bool isAll = queryAllCheck.Checked;
                bool isGt = queryGtCheck.Checked;
                bool isDc = queryDcCheck.Checked;
                bool isTk = queryTkCheck.Checked;
                bool isOth = queryOtherCheck.Checked;
                bool isStart = queryStartCheck.Checked;
                bool isEnd = queryEndCheck.Checked;

                // The return-trip option swaps start and end before any parameter is built.
                if (isBack)
                {
                    String temp = start;
                    start = end;
                    end = temp;
                }

                int iDate = 0;
                if (isNow)
                {
                    // Same yyyymmdd packing as trainNumberQuery_Click; it stays 0 and is never
                    // sent when the date box is off.
                    iDate = d.Year * 10000 + d.Month * 100 + d.Day;
                }

                if (isNow)
                {
                    //添加对火车停运情况的处理 
                    sql += " (( ";
                }

                sql += "((((train_schedule as s1 inner join train_schedule as s2 on s1.number_id=s2.number_id) "
                            + "inner join train_number as n on s1.number_id = n.id) "
	                        + "inner join train_station as t1 on s1.station_id=t1.id) "
	                        + "inner join train_station as t2 on s2.station_id=t2.id)";
                
                if (isNow)
                {
                    sql += " left join (select train_number_id,max(id) as mdate from "
                        + "train_number_status where active_date=@dnum "
                        + "group by train_number_id ) as ns on n.id = ns.train_number_id) "
                        + "left join train_number_status as ns2 on ns.mdate=ns2.id) ";
                }
                
                // s1.sort < s2.sort keeps only trains that reach the end station after leaving the
                // start station.
                sql += " where t1.name like @start and t2.name like @end and s1.sort < s2.sort ";
                // Filters apply only when "所有" is off; with no type checked, types stays empty and
                // no n.type condition is added.
                if (!isAll)
                {
                    if (isStart)
                    {
                        sql += " and s1.type = 1 ";
                    }
                    if (isEnd)
                    {
                        sql += " and s2.type = 3 ";
                    }

                    String types = "";

                    // Checked types are joined into one IN list in the order 其他, 高铁, 动车, 特快; e.g.
                    // 高铁 with 特快 gives n.type in ('G','C','T').
                    if (isOth)
                    {
                        if (types.Length > 0)
                        {
                            types += ",";
                        }
                        types += "'K','L','N','0'";
                    }

                    if (isGt)
                    {
                        if (types.Length > 0)
                        {
                            types += ",";
                        }
                        types += "'G','C'";
                    }

                    if (isDc)
                    {
                        if (types.Length > 0)
                        {
                            types += ",";
                        }
                        types += "'D'";
                    }

                    if (isTk)
                    {
                        if (types.Length > 0)
                        {
                            types += ",";
                        }
                        types += "'T'";
                    }

                    if (types.Length > 0)
                    {
                        sql += " and n.type in (" + types + ")";
                    }
                }
                
                if (isNow)
                {
                    sql += " and ns2.type = 1 ";
                }

                // For a transfer, the WHERE text is copied with renamed placeholders: leg one runs
                // start to middle, leg two middle to end, joined by UNION ALL and sorted by
                // departure time. Renaming @dnum too makes both legs check the same date.
                if (isMiddle && !String.IsNullOrEmpty(middle))
                {
                    String sql2 = sql.Replace("@start", "@start2").Replace("@end", "@end2").Replace("@dnum", "@dnum2");
                    sql = "select objid,code,tname,sid,sname,stime,stake,eid,ename,"
                            + "etime,etake,sbusiness,ebusiness,sspecial,"
                            + "especial,sfirst,efirst,ssecond,esecond,sas_sleeper_up,"
                            + "eas_sleeper_up,sas_sleeper_down,eas_sleeper_down,"
                            + "scs_sleeper_up,ecs_sleeper_up,scs_sleeper_down,ecs_sleeper_down,"
                            + "ssleeper_up,esleeper_up,ssleeper_middle,esleeper_middle,"
                            + "ssleeper_down,esleeper_down,ssoft_seat,esoft_seat,sseat,"
                            + "eseat from ("+sql+") union all ("+sql2+") order by stime";
                    queryScheduleDelegate u = new queryScheduleDelegate(updateTrainSchedule);
                    // Parameter order follows the combined text: the first leg's dnum, start and
                    // end, then the second leg's.
                    trainScheduleGrid.BeginInvoke(u, new object[] { trainScheduleGrid, 2, sql ,
                        isNow ? new object[]{ "dnum",iDate,"start",start+"%","end",middle+"%"
                        ,"dnum2",iDate,"start2",middle+"%","end2",end+"%"}:
                        new object[]{"start",start+"%","end",middle+"%"
                        ,"start2",middle+"%","end2",end+"%"}});
                }
                else
                {
                    // Without a transfer, rows are ordered by the leave time at the start station.
                    sql += " order by s1.leave_time";

                    queryScheduleDelegate u = new queryScheduleDelegate(updateTrainSchedule);
                    trainScheduleGrid.BeginInvoke(u, new object[] { trainScheduleGrid, 2, sql ,
                        isNow ? new object[]{ "dnum",iDate,"start",start+"%","end",end+"%"}:
                        new object[]{"start",start+"%","end",end+"%"}});
                }
            }
            else
            {
                MessageBox.Show("请选择发到站信息");
            }
        }

        /// <summary>
        /// 代售点数据导出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void agentExportBnt_Click(object sender, EventArgs e)
        {
            // Requires a result and a chosen city; the default file name joins province, city and
            // optional area with hyphens.
            if (saleStationData.Rows.Count == 0 || cityComboBox.SelectedIndex < 0)
            {
                MessageBox.Show("请先查询出内容再导出");
                return;
            }

            String ps = provinceComboBox.SelectedItem.ToString();
            String cs = cityComboBox.SelectedItem.ToString();
            String ars = areaComboBox.SelectedIndex >= 0 ? areaComboBox.SelectedItem.ToString() : "";
            StringBuilder data = new StringBuilder("");
            for (int i = 0; i < saleStationData.Rows.Count; i++)
            {
                DataGridViewCellCollection cells = saleStationData.Rows[i].Cells;
                for (int j = 0; j < cells.Count; j++)
                {
                    // Same layout as the schedule export: a tab after every value and CRLF after
                    // each row.
                    data.Append(cells[j].Value).Append("\t");
                }
                data.Append("\r\n");
            }

            String fileName = ps + "-" + cs + (String.IsNullOrEmpty(ars) ? "" : ("-" + ars)) + ".txt";
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            sfd.FileName = fileName;
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                Stream outStream = sfd.OpenFile();
                StreamWriter writer = new StreamWriter(outStream);
                writer.Write(data.ToString());
                writer.Close();
                MessageBox.Show(this, "数据已导出", "提示");
            }
        }

        /// <summary>
        /// 关于软件菜单点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Shown modally; the main window is blocked until it closes.
            aboutSoftForm f = new aboutSoftForm();
            f.ShowDialog();
        }

        /// <summary>
        /// 在线升级菜单点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updateSoftMenuItem_Click(object sender, EventArgs e)
        {
            // Hides the main window and lets UpdateForm drive the update; the form is not closed
            // here.
            this.Visible = false;
            UpdateForm uf = new UpdateForm();
            uf.startUpdate();
        }

        /// <summary>
        /// 再次时刻表点击事件，显示列车详细信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void trainScheduleGrid_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Header double-clicks (row -1) are ignored. Cells 0 to 2 hold id, train number and
            // train name in the order set by updateTrainSchedule mode 2, and the detail dialog
            // receives "number(name)" with the id.
            if (e.RowIndex >= 0)
            {
                DataGridViewRow row = trainScheduleGrid.Rows[e.RowIndex];
                int nid = (int)row.Cells[0].Value;
                String number = (String)row.Cells[1].Value;
                String name = (String)row.Cells[2].Value;
                ScheduleDetail detail = new ScheduleDetail(number+"("+name+")", nid);
                detail.ShowDialog();
            }
        }
    }
}
