/*
 * Sets up a shared test environment and helpers that drive the WinForms windows from the test
 * thread. TestEnvironment makes a fresh temp directory and builds two data files there from
 * data/ejourney.sql with sqlite3: one for the program and one for the stub server. It then makes
 * that directory the current directory and starts a Python stub server on the port taken from
 * UpdateForm.checkUrl; Dispose kills the server. All tests in the "ui" collection share one
 * instance, and parallel runs are off because the current directory and open forms belong to the
 * whole process. Ui reaches private members by reflection, runs the message loop with DoEvents,
 * and answers modal windows from a timer that fires inside their modal loops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrainInfo.Tests
{
    /// <summary>
    /// 测试环境：临时工作目录中由 data/ejourney.sql 生成的数据文件，
    /// 以及在 App.config 所指端口上服务同一数据的更新服务器替身
    /// </summary>
    public class TestEnvironment : IDisposable
    {
        /// <summary>
        /// Computed once, when the type is first used; every data build reads the script under this
        /// root.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// A GUID makes a new directory for each instance, so runs never share files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "traininfo-test-" + Guid.NewGuid().ToString("N"));
        public string ServerDir { get { return Path.Combine(Dir, "srv"); } }
        private readonly Process server;

        public TestEnvironment()
        {
            // ServerDir lies under Dir, so this call also creates Dir.
            Directory.CreateDirectory(ServerDir);
            MakeData(Path.Combine(ServerDir, "ejourney.dll"));
            // The served copy and the local copy come from the same script, so by default the data
            // the program reads matches the data the stub serves.
            MakeData(Path.Combine(Dir, TrainForm.dbDir + "\\ejourney.dll"));
            // AdFile and the relative paths the tests check, such as train_update.txt, resolve
            // against this directory.
            Environment.CurrentDirectory = Dir;
            // The port comes from the configured check URL, so the stub listens where the program
            // checks. StartServer returns only after /version answers.
            server = StartServer(ServerDir, new Uri(UpdateForm.checkUrl).Port);
        }

        public void Dispose()
        {
            server.Kill();
        }

        private static string FindRoot()
        {
            // Walks up from the test binaries until it finds a directory that contains
            // data/ejourney.sql.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "data", "ejourney.sql")))
            {
                // TrimEnd drops a trailing slash, so GetDirectoryName moves to the parent instead
                // of only removing the slash.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }

        /// <summary>
        /// 如 README 所说，用 sqlite3 由 data/ejourney.sql 生成数据文件，再执行 extraSql
        /// </summary>
        public static void MakeData(string file, string extraSql = "")
        {
            // Deleting first makes sqlite3 build a new database instead of running the script on
            // top of an existing one.
            File.Delete(file);
            // The script plus extraSql goes to sqlite3 on standard input. The path is quoted
            // because it may contain spaces.
            Run("sqlite3", "\"" + file + "\"", File.ReadAllText(Path.Combine(Root, "data", "ejourney.sql")) + extraSql);
        }

        public static Process StartServer(string folder, int port)
        {
            Process p = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", "update_server.py") + "\" \"" + folder + "\" " + port) { UseShellExecute = false });
            // Polls /version until the stub answers, so callers don't race its startup. A
            // WebException counts as not ready yet; after WaitFor's default 20 seconds a
            // TimeoutException is thrown.
            Ui.WaitFor(() => { try { new System.Net.WebClient().DownloadString("http://127.0.0.1:" + port + "/version"); return true; } catch (System.Net.WebException) { return false; } });
            return p;
        }

        /// <summary>
        /// 运行命令，返回其输出（没有结果的 xdotool search 以 1 退出，所以不查退出码）
        /// </summary>
        public static string Run(string file, string args, string input = null)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                // All input is written and stdin is closed before stdout is read, so a tool that
                // reads until end of input, like sqlite3, can finish.
                p.StandardInput.Write(input ?? "");
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // Trimmed so that a one-line result, such as a window name, compares equal to a
                // plain string.
                return output.Trim();
            }
        }
    }

    /// <summary>
    /// Every class marked Collection("ui") shares one TestEnvironment, created before the first of
    /// them runs and disposed after the last.
    /// </summary>
    [CollectionDefinition("ui")]
    public class UiCollection : ICollectionFixture<TestEnvironment>
    {
    }

    /// <summary>
    /// 在测试线程上驱动窗体：私有成员、消息循环和模态窗口
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Lets the reflection helpers reach private and static members as well as public ones.
        /// </summary>
        private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object o, string name)
        {
            // Looks up the field on the object's runtime type. If the name is not found, GetField
            // returns null and the call throws.
            return (T)o.GetType().GetField(name, All).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            // Finds the method by name only, so overloads are not told apart; args are passed
            // through unchanged.
            return o.GetType().GetMethod(name, All).Invoke(o, args);
        }

        /// <summary>
        /// Checks done every 20 ms and processes pending messages in between, so conditions that
        /// depend on form events or posted callbacks can become true; throws TimeoutException once
        /// the limit in seconds passes.
        /// </summary>
        public static void WaitFor(Func<bool> done, int seconds = 20)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException();
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// 处理完已投递的 BeginInvoke
        /// </summary>
        public static void Pump()
        {
            // Ten rounds of DoEvents, 10 ms apart, give queued messages and callbacks time to run.
            for (int i = 0; i < 10; i++)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// 像 Program.Main 那样打开主窗口
        /// </summary>
        public static TrainForm OpenMain()
        {
            TrainForm f = new TrainForm();
            f.Show();
            // Lets work that the form posted while loading run before the test looks at it.
            Pump();
            return f;
        }

        /// <summary>
        /// 关闭窗口，并处理完其后续消息（否则下一个窗口在 Mono 下会被一并销毁）
        /// </summary>
        public static void Close(Form f)
        {
            f.Dispose();
            Pump();
        }

        /// <summary>
        /// 执行 action，并依次把其间弹出的模态窗口交给 handlers 处理（没有给出的按第一个按钮回答），
        /// 直到至少 handlers.Length 个模态窗口处理完。返回各窗口的文字（消息框为其消息）。
        /// 处理方法只记录，不断言：模态循环中的异常会弹出另一个窗口。
        /// </summary>
        public static List<string> Modals(Action action, params Action<Form>[] handlers)
        {
            List<string> texts = new List<string>();
            List<Form> seen = new List<Form>();
            // A WinForms timer ticks on this thread's message loop, including the nested loop of a
            // modal dialog, so it fires while action is still blocked inside ShowDialog.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                // Takes a snapshot with ToList, because handlers may close forms and change
                // OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // seen keeps a window that stays open from being handled again on later ticks.
                    if (f.Modal && f.Visible && !seen.Contains(f))
                    {
                        seen.Add(f);
                        FieldInfo text = f.GetType().GetField("msgbox_text", All);
                        // Message boxes keep their message in the private msgbox_text field; other
                        // windows report their title. The nth window goes to handlers[n-1] and any
                        // window after that to Accept: with one handler, the first window goes to
                        // it and the second to Accept.
                        texts.Add(text != null ? (string)text.GetValue(f) : f.Text);
                        (texts.Count <= handlers.Length ? handlers[texts.Count - 1] : Accept)(f);
                    }
                }
            };
            timer.Start();
            try
            {
                action();
                // Returns once at least handlers.Length windows were seen and no modal window is
                // still visible; with no handlers, it returns as soon as no modal window is open.
                WaitFor(() => texts.Count >= handlers.Length && !Application.OpenForms.Cast<Form>().Any(f => f.Modal && f.Visible));
            }
            finally
            {
                // Disposed even on a timeout, so it stops answering windows during later tests.
                timer.Dispose();
            }
            return texts;
        }

        /// <summary>
        /// 按窗口的确认按钮：消息框的第一个按钮，文件对话框的保存按钮，其他窗口关闭
        /// </summary>
        public static void Accept(Form f)
        {
            // A form with a buttons field gets its first button clicked; otherwise its
            // AcceptButton is clicked; otherwise it is closed.
            Button[] buttons = f.GetType().GetField("buttons", All) != null ? Get<Button[]>(f, "buttons") : null;
            if (buttons != null)
            {
                buttons[0].PerformClick();
            }
            else if (f.AcceptButton != null)
            {
                f.AcceptButton.PerformClick();
            }
            else
            {
                f.Close();
            }
        }

        /// <summary>
        /// 点击右键菜单项（Mono 的 PerformClick 不引发菜单的 ItemClicked）
        /// </summary>
        public static void Click(ToolStripItem item)
        {
            // Calls the owning strip's OnItemClicked with this item, which raises ItemClicked
            // directly.
            Call(item.Owner, "OnItemClicked", new ToolStripItemClickedEventArgs(item));
        }

        /// <summary>
        /// 控件树中的全部控件
        /// </summary>
        public static IEnumerable<Control> Controls(Control c)
        {
            // Returns each control followed by all of its descendants, depth first; c itself is
            // not included.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));
        }

        /// <summary>
        /// 在下拉框中输入文字（触发 TextUpdate 的处理），再选中显示为 choice 的一项
        /// </summary>
        public static void Type(TrainForm form, string box, string text, string handler, string choice = null)
        {
            ComboBox cb = Get<ComboBox>(form, box);
            cb.Text = text;
            // Setting Text from code does not raise TextUpdate, so the named handler is called
            // directly with the combo box as sender.
            Call(form, handler, cb, EventArgs.Empty);
            Pump();
            // Closes the drop-down list so it does not stay open over later steps.
            cb.DroppedDown = false;
            if (choice != null)
            {
                // If choice is not in the list, IndexOf returns -1, which clears the selection.
                cb.SelectedIndex = Items(cb).IndexOf(choice);
            }
        }

        public static List<string> Items(ComboBox cb)
        {
            return cb.Items.Cast<object>().Select(o => o.ToString()).ToList();
        }

        /// <summary>
        /// 表格中某列的全部值
        /// </summary>
        public static List<string> Column(DataGridView grid, string column)
        {
            // Convert.ToString turns a null cell value into an empty string.
            return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToList();
        }
    }
}
