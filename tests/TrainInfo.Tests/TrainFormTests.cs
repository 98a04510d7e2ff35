/*
 * Drives the main TrainForm end to end against the test data. Each test opens a fresh main window
 * in the constructor, sets its controls, clicks its buttons or calls its event handlers, and
 * checks the resulting grids, combo items and message box texts. Queries between 北京 and 上海 are the
 * common case, and the expected rows show how the form matches stations, filters, orders and
 * formats trains. Later tests cover the agent (代售点) tab, export to tab-separated files and the
 * About dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TrainInfo;
using Xunit;

namespace TrainInfo.Tests
{
    /// <summary>
    /// xUnit does not run test classes of one collection in parallel, and the TestEnvironment
    /// passed to the constructor is shared across the "ui" collection.
    /// </summary>
    [Collection("ui")]
    public class TrainFormTests : IDisposable
    {
        private readonly TestEnvironment env;
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own main window, which
        /// Dispose closes.
        /// </summary>
        private TrainForm form;

        public TrainFormTests(TestEnvironment env)
        {
            this.env = env;
            // Opening the main window is wrapped in Quietly, so every test also fails if a message
            // box such as an update prompt appears at startup.
            Quietly(() => form = Ui.OpenMain());
        }

        public void Dispose()
        {
            Ui.Close(form);
        }

        private DataGridView Grid { get { return Ui.Get<DataGridView>(form, "trainScheduleGrid"); } }

        private void Check(string box, bool value)
        {
            Ui.Get<CheckBox>(form, box).Checked = value;
        }

        /// <summary>
        /// 选发站、到站，点查询；返回列出的车次
        /// </summary>
        private List<string> QueryTrains(string start, string end)
        {
            Ui.Type(form, "startStation", start, "station_TextUpdate", start);
            Ui.Type(form, "endStation", end, "station_TextUpdate", end);
            Quietly(() => Ui.Get<Button>(form, "queryBnt").PerformClick());
            return Ui.Column(Grid, "checi");
        }

        /// <summary>
        /// 执行 action 并处理完其后的消息，其间不应弹出任何消息框
        /// </summary>
        private static void Quietly(Action action)
        {
            Assert.Empty(Ui.Modals(() => { action(); Ui.Pump(); }));
        }

        [Fact]
        public void StartListsProvincesWithoutUpdatePrompt()
        {
            // Together with the check in the constructor, this shows the main window comes up
            // directly with no update dialog in between.
            Assert.True(form.Visible);
            Assert.Equal(new[] { "北京", "上海", "江苏" }, Ui.Items(Ui.Get<ComboBox>(form, "provinceComboBox")));
        }

        [Fact]
        public void StationLookupMatchesPinyinInitialsAndName()
        {
            Ui.Type(form, "startStation", "bj", "station_TextUpdate");
            // "bj" matches by pinyin initials and "上海" by name; each also brings up the larger
            // station whose name starts with the same city.
            Assert.Equal(new[] { "北京南", "北京" }, Ui.Items(Ui.Get<ComboBox>(form, "startStation")));
            Ui.Type(form, "middleStation", "上海", "station_TextUpdate");
            Assert.Equal(new[] { "上海虹桥", "上海" }, Ui.Items(Ui.Get<ComboBox>(form, "middleStation")));
        }

        [Fact]
        public void QueryListsTrainsBetweenStationsByLeaveTime()
        {
            // Rows follow the leave time, as times elsewhere in these tests show: G1 at 09:00,
            // K101 at 18:00, D301 at 19:30. Querying 北京 also lists trains from 北京南, such as G1 and
            // D301.
            Assert.Equal(new[] { "G1", "K101", "D301", "T109" }, QueryTrains("北京", "上海"));
            // Row 1 is K101, the second train by leave time.
            DataGridViewCellCollection k101 = Grid.Rows[1].Cells;
            Assert.Equal(new object[] { "哈尔滨-上海", "北京", "18:00", "上海", "12:20", "18:40" },
                new[] { "sfzd", "fz", "fs", "dz", "ds", "ls" }.Select(c => k101[c].Value));
            // 席别为两站累计数之差，没有的为 -
            Assert.Equal(new object[] { "-", "-", "-/-", "-/-", "50/75/15", "-", "-", "40", "65" },
                new[] { "swz", "tdz", "gjrw", "rw", "yw", "ydz", "edz", "rz", "yz" }.Select(c => k101[c].Value));
        }

        /// <summary>
        /// 依次勾选（前有 - 的取消勾选）各筛选项后查询 北京 到 上海
        /// </summary>
        [Theory]
        [InlineData("queryGtCheck,-queryDcCheck,-queryTkCheck,-queryOtherCheck", "G1")]
        [InlineData("queryDcCheck,-queryGtCheck,-queryTkCheck,-queryOtherCheck", "D301")]
        [InlineData("queryTkCheck,-queryGtCheck,-queryDcCheck,-queryOtherCheck", "T109")]
        [InlineData("queryOtherCheck,-queryGtCheck,-queryDcCheck,-queryTkCheck", "K101")]
        [InlineData("queryStartCheck", "G1,D301,T109")]
        [InlineData("queryEndCheck", "G1,K101,D301")]
        [InlineData("queryBackCheck", "G2")]
        public void FiltersNarrowTheQuery(string filters, string trains)
        {
            foreach (string f in filters.Split(','))
            {
                // A leading "-" means uncheck: "-queryDcCheck" becomes Check("queryDcCheck",
                // false), while "queryGtCheck" is checked. The other three type boxes are listed
                // with "-" so that only the named type stays checked.
                Check(f.TrimStart('-'), !f.StartsWith("-"));
            }
            // K101 runs 哈尔滨-上海, so it is the train dropped by queryStartCheck. queryBackCheck
            // yields G2, which is absent from the forward list.
            Assert.Equal(trains, string.Join(",", QueryTrains("北京", "上海")));
        }

        [Fact]
        public void TypeFiltersAndAllUncheckEachOther()
        {
            Check("queryGtCheck", true);
            // Checking any single type clears 全部, and checking 全部 clears the types. Unchecking 全部
            // then leaves all four type boxes checked.
            Assert.False(Ui.Get<CheckBox>(form, "queryAllCheck").Checked);
            Check("queryAllCheck", true);
            Assert.False(Ui.Get<CheckBox>(form, "queryGtCheck").Checked);
            Check("queryAllCheck", false);
            Assert.True(new[] { "queryGtCheck", "queryDcCheck", "queryTkCheck", "queryOtherCheck" }.All(c => Ui.Get<CheckBox>(form, c).Checked));
        }

        [Fact]
        public void DateFilterTakesEachTrainsLatestStatusOfThatDay()
        {
            Check("queryDateCheck", true);
            Ui.Get<DateTimePicker>(form, "queryDate").Value = new DateTime(2030, 10, 2);
            // On this day D301 and T109 drop out; the test below relies on the same stop status
            // for D301.
            Assert.Equal(new[] { "G1", "K101" }, QueryTrains("北京", "上海"));
        }

        [Fact]
        public void TransferListsBothLegsInOneList()
        {
            Check("middleCheck", true);
            Ui.Type(form, "middleStation", "南京", "station_TextUpdate", "南京");
            QueryTrains("北京", "苏州");
            // The second leg (南京 to 苏州) is expected before the first leg. K101 appears in both
            // legs, and each leg reports its own stations, such as 南京南 for G1.
            Assert.Equal(new[] { "G7011:南京南-苏州", "K101:南京-苏州", "G1:北京南-南京南", "K101:北京-南京", "D301:北京南-南京南", "T109:北京-南京" },
                Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["checi"].Value + ":" + r.Cells["fz"].Value + "-" + r.Cells["dz"].Value));
        }

        [Fact]
        public void QueryWithoutStationsAsksForThem()
        {
            // Both buttons refuse to query when their station or train number box is empty, and
            // each shows its own prompt.
            Assert.Equal(new[] { "请选择发到站信息" }, Ui.Modals(() => Ui.Get<Button>(form, "queryBnt").PerformClick(), Ui.Accept));
            Assert.Equal(new[] { "请选择车次" }, Ui.Modals(() => Ui.Get<Button>(form, "trainNumberQuery").PerformClick(), Ui.Accept));
        }

        [Fact]
        public void TrainNumberLookupAndQuery()
        {
            Ui.Type(form, "trainNumberCombo", "g", "trainNumberCombo_TextUpdate");
            // Lowercase "g" matches the uppercase train numbers G1, G2 and G7011.
            Assert.Equal(new[] { "G1", "G2", "G7011" }, Ui.Items(Ui.Get<ComboBox>(form, "trainNumberCombo")));
            // "301" matches D301 by a part of its number, not by its start.
            Ui.Type(form, "trainNumberCombo", "301", "trainNumberCombo_TextUpdate", "D301");
            Quietly(() => Ui.Get<Button>(form, "trainNumberQuery").PerformClick());
            // 历时 wraps past midnight: leaving at 19:30 and taking 12:00 arrives at 07:30 the next
            // day.
            Assert.Equal(new[] { "D301|北京南|19:30|上海虹桥|07:30|12:00" },
                Grid.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", new[] { "checi", "fz", "fs", "dz", "ds", "ls" }.Select(c => r.Cells[c].Value))));
        }

        [Fact]
        public void TrainNumberQueryOnAStoppedDayFindsNothing()
        {
            Ui.Type(form, "trainNumberCombo", "D", "trainNumberCombo_TextUpdate", "D301");
            Ui.Get<CheckBox>(form, "trainNumberDateCheck").Checked = true;
            Ui.Get<DateTimePicker>(form, "trainNumberDate").Value = new DateTime(2030, 10, 2);
            // The query finds nothing, shows a prompt, and leaves the grid empty rather than
            // keeping old rows.
            Assert.Equal(new[] { "没有匹配的数据" }, Ui.Modals(() => Ui.Get<Button>(form, "trainNumberQuery").PerformClick(), Ui.Accept));
            Assert.Equal(0, Grid.Rows.Count);
        }

        [Fact]
        public void DoubleClickShowsTheTrainsStops()
        {
            QueryTrains("北京", "上海");
            // Rows 0 and 1 are G1 and K101, in the leave-time order checked earlier.
            foreach (int row in new[] { 0, 1 })
            {
                List<string> stops = null;
                // A double click (clicks = 2) with the left button on column 1 of the given row;
                // the callback reads the detail dialog's grid and then closes the dialog.
                List<string> titles = Ui.Modals(() => Ui.Call(form, "trainScheduleGrid_CellMouseDoubleClick", Grid,
                    new DataGridViewCellMouseEventArgs(1, row, 0, 0, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0))),
                    f =>
                    {
                        // The ScheduleDetail dialog holds exactly one grid, so Single picks it
                        // out.
                        DataGridView g = Ui.Controls(f).OfType<DataGridView>().Single();
                        stops = g.Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", new[] { "zx", "zm", "ds", "fs", "ls" }.Select(c => r.Cells[c].Value))).ToList();
                        f.Close();
                    });
                if (row == 0)
                {
                    Assert.Equal(new[] { "G1(北京南-上海虹桥)" }, titles);
                    // Each stop's 历时 is its arrival minus the 09:00 departure, for example 10:32 −
                    // 09:00 = 01:32. Missing arrive or leave times show as ----.
                    Assert.Equal(new[] { "1|北京南|----|09:00|00:00", "2|济南西|10:32|10:34|01:32", "3|南京南|12:24|12:26|03:24", "4|上海虹桥|13:28|----|04:28" }, stops);
                }
                else
                {
                    Assert.Equal(new[] { "K101(哈尔滨-上海)" }, titles);
                    // The title uses the train's own 始发-终到, and the stop list covers the whole
                    // route, from 哈尔滨 to 上海, not just the queried section.
                    Assert.Equal(new[] { "哈尔滨", "北京", "天津", "徐州", "南京", "苏州", "上海" }, stops.Select(s => s.Split('|')[1]));
                }
            }
        }

        [Fact]
        public void ExportWritesTheListedTrainsTabSeparated()
        {
            // The first item of the grid's context menu is the export command.
            ToolStripItem export = Grid.ContextMenuStrip.Items[0];
            Assert.Equal(new[] { "请先查询数据，然后再导出" }, Ui.Modals(() => Ui.Click(export), Ui.Accept));

            // With exact station names, only G1 and D301 match; K101 and T109 use 北京 and 上海
            // instead.
            QueryTrains("北京南", "上海虹桥");
            string file = Path.Combine(env.Dir, "trains.txt");
            // The second text collected is the confirmation shown after the save dialog is
            // accepted.
            Assert.Equal("数据已导出", Ui.Modals(() => Ui.Click(export), f => SaveAs(f, file), Ui.Accept)[1]);
            string[] lines = File.ReadAllText(file).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // The train number is the second field of each line, since field 0 holds something
            // else.
            Assert.Equal(new[] { "G1", "D301" }, lines.Select(l => l.Split('\t')[1]));
            // Each line has one field more than the grid has columns, which is consistent with a
            // tab after the last value, as in the agent export below.
            Assert.Equal(Grid.Columns.Count, lines[0].Split('\t').Length - 1);
        }

        /// <summary>
        /// 在保存文件对话框中给出文件名并保存；返回对话框给出的默认文件名
        /// </summary>
        private static string SaveAs(Form dialog, string file)
        {
            // The file name box is found as the combo box whose text already ends in ".txt", which
            // is the suggested name.
            ComboBox name = Ui.Controls(dialog).OfType<ComboBox>().First(c => c.Text.EndsWith(".txt"));
            string suggested = name.Text;
            name.Text = file;
            dialog.AcceptButton.PerformClick();
            return suggested;
        }

        /// <summary>
        /// Each lower combo is set only after the one above, because its items follow that choice:
        /// 北京 gives 北京市, and 江苏 gives 南京市 and 苏州市. A null city or area leaves that level as the
        /// form set it.
        /// </summary>
        private void ChooseArea(string province, string city, string area)
        {
            // Tab 1 holds the agent controls.
            Ui.Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
            ComboBox pb = Ui.Get<ComboBox>(form, "provinceComboBox");
            pb.SelectedIndex = Ui.Items(pb).IndexOf(province);
            Ui.Pump();
            ComboBox cb = Ui.Get<ComboBox>(form, "cityComboBox");
            if (city != null)
            {
                cb.SelectedIndex = Ui.Items(cb).IndexOf(city);
                Ui.Pump();
            }
            if (area != null)
            {
                ComboBox ab = Ui.Get<ComboBox>(form, "areaComboBox");
                ab.SelectedIndex = Ui.Items(ab).IndexOf(area);
            }
        }

        private List<string> Agents { get { return Ui.Column(Ui.Get<DataGridView>(form, "saleStationData"), "name"); } }

        [Fact]
        public void AgentsOfAnAreaOrOfTheWholeCity()
        {
            ChooseArea("北京", null, null);
            // A province with a single city gets that city selected without any further choice.
            Assert.Equal("北京市", Ui.Get<ComboBox>(form, "cityComboBox").Text);
            Assert.Equal(new[] { "东城区", "朝阳区", "海淀区" }, Ui.Items(Ui.Get<ComboBox>(form, "areaComboBox")));
            Quietly(() => Ui.Get<Button>(form, "agentButton").PerformClick());
            // With no area chosen, the query covers the whole city: 4 agents, two of them in 东城区.
            Assert.Equal(4, Agents.Count);

            Ui.Get<ComboBox>(form, "areaComboBox").SelectedIndex = 0;
            Quietly(() => Ui.Get<Button>(form, "agentButton").PerformClick());
            Assert.Equal(new[] { "东城区东单代售点", "东城区王府井代售点" }, Agents);
            Assert.Equal("北京市东城区东单北大街120号", Ui.Get<DataGridView>(form, "saleStationData").Rows[0].Cells["address"].Value);
        }

        [Fact]
        public void ProvinceWithSeveralCitiesWaitsForTheCity()
        {
            ChooseArea("江苏", null, null);
            ComboBox cb = Ui.Get<ComboBox>(form, "cityComboBox");
            Assert.Equal(new[] { "南京市", "苏州市" }, Ui.Items(cb));
            // With two cities, none is preselected, so the agent query prompts and the area list
            // stays empty.
            Assert.Equal(-1, cb.SelectedIndex);
            Assert.Equal(new[] { "请选择省和城市" }, Ui.Modals(() => Ui.Get<Button>(form, "agentButton").PerformClick(), Ui.Accept));
            Assert.Empty(Ui.Items(Ui.Get<ComboBox>(form, "areaComboBox")));
        }

        [Fact]
        public void AgentExportNamesTheFileAfterTheArea()
        {
            ChooseArea("北京", null, null);
            Button export = Ui.Get<Button>(form, "agentExportBnt");
            Assert.Equal(new[] { "请先查询出内容再导出" }, Ui.Modals(() => export.PerformClick(), Ui.Accept));
            // 查询之后换了省份，城市还没有选
            Quietly(() => Ui.Get<Button>(form, "agentButton").PerformClick());
            ChooseArea("江苏", null, null);
            // Results from 北京 no longer count once the province changes, so export refuses again.
            Assert.Equal(new[] { "请先查询出内容再导出" }, Ui.Modals(() => export.PerformClick(), Ui.Accept));

            ChooseArea("江苏", "南京市", "玄武区");
            Quietly(() => Ui.Get<Button>(form, "agentButton").PerformClick());
            string file = Path.Combine(env.Dir, "agents.txt");
            string suggested = null;
            Ui.Modals(() => export.PerformClick(), f => suggested = SaveAs(f, file), Ui.Accept);
            // The suggested file name joins province, city and area with "-".
            Assert.Equal("江苏-南京市-玄武区.txt", suggested);
            // One line per agent: name, address, hours and a count, each followed by a tab, then
            // CRLF.
            Assert.Equal("玄武区新街口代售点\t南京市玄武区中山路18号\t08:00-20:00\t1\t\r\n", File.ReadAllText(file));
        }

        [Fact]
        public void AddressOpensTheMapTab()
        {
            ChooseArea("上海", null, null);
            Quietly(() => Ui.Get<Button>(form, "agentButton").PerformClick());
            TabControl tabs = Ui.Get<TabControl>(form, "tabControl1");
            DataGridView grid = Ui.Get<DataGridView>(form, "saleStationData");
            Ui.Call(form, "saleStationData_CellDoubleClick", grid, new DataGridViewCellEventArgs(0, 0));
            // A double click on column 0 (the name) leaves the agent tab selected; only the
            // address column, column 1, switches to tab 2.
            Assert.Equal(1, tabs.SelectedIndex);
            Ui.Call(form, "saleStationData_CellDoubleClick", grid, new DataGridViewCellEventArgs(1, 0));
            Assert.Equal(2, tabs.SelectedIndex);

            // The tab is reset to 1 first, so the switch to 2 below comes from the address menu
            // item alone.
            tabs.SelectedIndex = 1;
            Ui.Call(form, "saleStationData_CellMouseEnter", grid, new DataGridViewCellEventArgs(1, 0));
            Ui.Click(grid.Columns[1].ContextMenuStrip.Items[0]);
            Assert.Equal(2, tabs.SelectedIndex);
        }

        [Fact]
        public void AboutShowsNameAndVersionAndCloses()
        {
            string[] labels = null;
            List<string> titles = Ui.Modals(() => Ui.Get<ToolStripMenuItem>(form, "aboutToolStripMenuItem").PerformClick(), f =>
            {
                labels = Ui.Controls(f).OfType<Label>().Select(l => l.Text).ToArray();
                Ui.Controls(f).OfType<Button>().Single().PerformClick();
            });
            Assert.Equal(new[] { "关于" }, titles);
            // Labels come in the order name, then version; the expected version is taken from the
            // assembly holding TrainForm, matching the text aboutSoftForm builds.
            Assert.Equal(new[] { "智慧列车信息查询", "版本 " + typeof(TrainForm).Assembly.GetName().Version }, labels);
        }
    }
}
