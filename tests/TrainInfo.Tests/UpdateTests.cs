/*
 * Tests the online update and ad features, both inside the test process and by running the built
 * program. The in-process tests use the collection's shared environment: they put files in its
 * server folder, open the main window through Ui, and check files on disk or the modal messages
 * shown. The end-to-end tests build their own local and served data in a subdirectory and start a
 * second stub server on a fixed port. They then run TrainInfo.exe under mono and answer its
 * prompts by sending keys and clicks with xdotool to windows found by title, killing their server
 * in a finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TrainInfo;
using Xunit;

namespace TrainInfo.Tests
{
    [Collection("ui")]
    public class UpdateTests
    {
        /// <summary>
        /// The shared environment, which xUnit injects through the collection fixture.
        /// </summary>
        private readonly TestEnvironment env;

        public UpdateTests(TestEnvironment env)
        {
            this.env = env;
        }

        private static string AdFile(string name)
        {
            // Ad files live in the data directory, relative to the current directory that
            // TestEnvironment set.
            return Path.Combine(Environment.CurrentDirectory, TrainForm.dbDir, "ad", name);
        }

        /// <summary>
        /// 服务器的广告列表为 ads 时，启动所写的广告页
        /// </summary>
        private string AdPage(string ads)
        {
            // The stub serves ads.json from its folder. The old page is deleted first so that the
            // wait below only succeeds when a new page is written.
            File.WriteAllText(Path.Combine(env.ServerDir, "ads.json"), ads);
            File.Delete(AdFile("last_adcontent.txt"));
            try
            {
                // The window is closed right away, and the page may be written after that, hence
                // the wait.
                Ui.Close(Ui.OpenMain());
                Ui.WaitFor(() => File.Exists(AdFile("last_adcontent.txt")));
            }
            finally
            {
                // Removing ads.json keeps later tests from getting ads.
                File.Delete(Path.Combine(env.ServerDir, "ads.json"));
            }
            return File.ReadAllText(AdFile("last_adcontent.txt"));
        }

        [Fact]
        public void AdsAreDownloadedAndWrittenAsTheAdTable()
        {
            // A text ad and a script ad, used in both cases below.
            string texts = "{\"Id\":8,\"Type\":1,\"Title\":\"订票指南\",\"Url\":\"http://ad.example/8\"},{\"Id\":9,\"Type\":3,\"Script\":\"<script>var ad=9;</script>\"}";
            // 没有图片广告时，文字和脚本广告照样写上
            string html = AdPage("[" + texts + "]");
            Assert.Contains("<a href=\"http://ad.example/8\" target=\"_blank\">订票指南</a>", html);
            Assert.Contains("<script>var ad=9;</script>", html);

            // The image is served next to ads.json; the test checks that it is copied unchanged
            // into the local ad folder and linked through a relative path under dbDir.
            File.WriteAllBytes(Path.Combine(env.ServerDir, "7.png"), new byte[] { 137, 80, 78, 71 });
            html = AdPage("[{\"Id\":7,\"Type\":2,\"Url\":\"http://ad.example/7\",\"Image_type\":\"png\"}," + texts + "]");
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(AdFile("7.png")));
            Assert.Contains("<a href=\"http://ad.example/7\" target=\"_blank\"><img src=\"" + TrainForm.dbDir + "/ad/7.png\"", html);
            // The text link must be followed directly by the script, after the image link.
            Assert.Contains("<a href=\"http://ad.example/8\" target=\"_blank\">订票指南</a><script>var ad=9;</script>", html);
        }

        /// <summary>
        /// Null keeps the configured URL, whose stub serves the same data as the local copy; the
        /// other URL gives the download-failure message.
        /// </summary>
        [Theory]
        [InlineData(null, "当前数据已是最新版本")]
        [InlineData("http://127.0.0.1:9/version", "数据更新下载失败，请稍后再试")]
        public void OnlineUpdateWithoutNewDataReturnsToTheMainWindow(string checkUrl, string message)
        {
            string configured = UpdateForm.checkUrl;
            // checkUrl is static and shared by all tests, so it is restored in finally.
            UpdateForm.checkUrl = checkUrl ?? configured;    // 服务器不可达时照样启动
            TrainForm form = null;
            try
            {
                form = Ui.OpenMain();
                // Exactly one modal window is expected, accepted, and its text must be the given
                // message.
                Assert.Equal(new[] { message }, Ui.Modals(() => Ui.Get<ToolStripMenuItem>(form, "updateSoftMenuItem").PerformClick(), Ui.Accept));
                Assert.True(form.Visible);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is UpdateForm);
                // train_update.txt, which a run that downloads an update writes (see the last
                // test), must not appear.
                Assert.False(File.Exists("train_update.txt"));
            }
            finally
            {
                UpdateForm.checkUrl = configured;
                if (form != null)
                {
                    Ui.Close(form);
                }
            }
        }

        /// <summary>
        /// 像用户那样运行程序：TrainInfo.exe 在 mono 下，更新服务器替身在程序配置的端口上，用 xdotool 回答提示
        /// </summary>
        private static Process StartProgram(string dir, string localExtraSql, string servedExtraSql, out Process server)
        {
            // Each run gets its own directory, with local and served data built from the same
            // script plus different extra SQL.
            Directory.CreateDirectory(Path.Combine(dir, "srv"));
            TestEnvironment.MakeData(Path.Combine(dir, TrainForm.dbDir + "\\ejourney.dll"), localExtraSql);
            TestEnvironment.MakeData(Path.Combine(dir, "srv", "ejourney.dll"), servedExtraSql);
            // A separate server from the fixture's, on the port given here.
            server = TestEnvironment.StartServer(Path.Combine(dir, "srv"), 8731);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TrainInfo.exe");
            // The working directory makes the program use the data files in dir.
            return Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { WorkingDirectory = dir, UseShellExecute = false });
        }

        /// <summary>
        /// 标题为 name 的可见顶层窗口的窗口号，没有时为 null（xdotool 按名字搜索不认中文）
        /// </summary>
        private static string Window(string name)
        {
            // Lists the ids of all visible top-level windows, then compares each window's title
            // exactly.
            foreach (string id in TestEnvironment.Run("xdotool", "search --maxdepth 1 --onlyvisible --name .").Split('\n'))
            {
                // Skips the empty entry that the split gives when the output is empty.
                if (id != "" && TestEnvironment.Run("xdotool", "getwindowname " + id) == name)
                {
                    return id;
                }
            }
            return null;
        }

        private static void PressEnter(string window)
        {
            // Waits up to 20 seconds for a visible window with exactly this title.
            Ui.WaitFor(() => Window(window) != null);
            TestEnvironment.Run("xdotool", "mousemove --window " + Window(window) + " 20 20 key Return");
        }

        /// <summary>
        /// 系统 → 退出
        /// </summary>
        private static void ExitByMenu()
        {
            Ui.WaitFor(() => Window("智慧列车信息查询") != null);
            // The clicks at fixed window coordinates open the System menu and then choose Exit, so
            // they depend on the menu layout.
            string main = Window("智慧列车信息查询");
            // 窗口刚出现时菜单还接不住点击：先等它就绪
            TestEnvironment.Run("xdotool", "mousemove --window " + main + " 400 200 sleep 2 mousemove --window " + main + " 33 16 click 1 sleep 1 mousemove --window " + main + " 68 42 click 1");
            // The main window disappearing confirms that the click sequence worked.
            Ui.WaitFor(() => Window("智慧列车信息查询") == null);
        }

        [Fact]
        public void ExitMenuEndsTheProgram()
        {
            Process server;
            // Empty extra SQL on both sides, so local and served data match and no update prompt
            // is expected before exit.
            Process app = StartProgram(Path.Combine(env.Dir, "exit"), "", "", out server);
            try
            {
                ExitByMenu();
                Assert.True(app.WaitForExit(10000));
                // The program must end within 10 seconds with exit code 0.
                Assert.Equal(0, app.ExitCode);
            }
            finally
            {
                server.Kill();
            }
        }

        [Fact]
        public void NewerDataIsDownloadedAndUnpackedAfterRestart()
        {
            string dir = Path.Combine(env.Dir, "update");
            Process server;
            // 旧数据文件比新的大：解压后不得留下旧文件的尾部
            Process app = StartProgram(dir, "create table old_log(x); insert into old_log values (zeroblob(200000));",
                "update soft_info set value='20261215'; insert into train_station values (14, '苏州北', 'SZB');", out server);
            // The served data has a different DATA_DATE value and an extra station, and the
            // queries below use these to show that the served file replaced the local one.
            try
            {
                PressEnter("提示");    // 有新的数据版本,是否现在更新? 是
                // train_update.txt appears once the download is recorded; update.zip must exist by
                // then.
                Ui.WaitFor(() => File.Exists(Path.Combine(dir, "train_update.txt")));
                Assert.True(File.Exists(Path.Combine(dir, "update.zip")));
                PressEnter("提示");    // 下载完成，程序将重新启动
                // After the second prompt the program exits by itself; the unpacking happens in
                // the run that follows.
                Assert.True(app.WaitForExit(10000));
                // The file's removal shows that the restarted program has finished unpacking.
                Ui.WaitFor(() => !File.Exists(Path.Combine(dir, "train_update.txt")));
                string data = "\"" + Path.Combine(dir, TrainForm.dbDir + "\\ejourney.dll") + "\"";
                // sqlite3 gets the database path and the query as arguments; Run trims its output.
                Assert.Equal("20261215", TestEnvironment.Run("sqlite3", data + " \"select value from soft_info where name='DATA_DATE'\""));
                Assert.Equal("苏州北", TestEnvironment.Run("sqlite3", data + " \"select name from train_station where pinyin='SZB'\""));
                // Comparing whole files, not only query results, is what finds bytes left behind
                // by the larger old file.
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "srv", "ejourney.dll")), File.ReadAllBytes(Path.Combine(dir, TrainForm.dbDir + "\\ejourney.dll")));
                // The restarted program is still running and is closed through its menu.
                ExitByMenu();
            }
            finally
            {
                server.Kill();
            }
        }
    }
}
