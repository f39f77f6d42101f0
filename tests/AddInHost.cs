/*
 * Hosts the add-in against a live Excel application for tests, and answers modal WinForms dialogs
 * from a background thread. Start adds a workbook, initializes the add-in, then loads its ribbons
 * with no synchronization context and keeps the first ETRibbon. Each answer request goes into a
 * static queue that a single worker polls every 50 ms: the oldest request is paired with the first
 * modal form not yet answered and is filled in on that form's own thread. Requests left unmatched
 * for 30 seconds, or still queued when Dispose runs, complete as unanswered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.VisualStudio.Tools.Applications.Runtime;
using Excel = Microsoft.Office.Interop.Excel;

namespace EltaVex.Tests
{
    /// <summary>
    /// 测试宿主（共享夹具），做 example/ExcelHost 所做的事：
    /// <para>AddInHost.Start()：替身 Excel（一个新工作簿），创建 ThisAddIn 并运行启动，创建功能区并引发 Load。
    /// 返回的宿主有 App（Excel 应用）、Ribbon（ETRibbon）；Dispose() 运行外接程序的关闭（Shutdown）。</para>
    /// <para>AddInHost.AnswerMessageBox(结果)：回答下一个 WinForms 消息框，Task 结果为其正文。
    /// AddInHost.AnswerOpenFileDialog(路径)：在下一个打开文件对话框中填入路径并按“打开”，Task 结果为 true。
    /// 在引出对话框的调用之前调用；对话框未在 30 秒内出现时结果为 null / false。</para>
    /// </summary>
    internal sealed class AddInHost : IDisposable
    {
        internal Excel.Application App { get; private set; }
        internal ETRibbon Ribbon { get; private set; }
        private IEntryPoint _addIn;

        internal static AddInHost Start()
        {
            var host = new AddInHost { App = new Excel.Application() };
            host.App.Workbooks.Add();
            host._addIn = new ThisAddIn(new Microsoft.Office.Tools.Excel.ApplicationFactory(), host.App);
            host._addIn.Initialize();
            host._addIn.FinishInitialization();
            // 测试线程没有消息循环：Load 时不提供同步上下文，心跳完成后不投递公告/强制更新检查
            // （CheckAnnouncementsAndForceUpdate 引用 WPF 窗口，Mono 下无法运行）
            var ctx = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            foreach (var ribbon in host._addIn.CreateRibbonObjects())
            {
                ribbon.PerformLoad();
                // Keeps the first ribbon that is an ETRibbon; later ones never overwrite it.
                host.Ribbon = host.Ribbon ?? ribbon as ETRibbon;
            }
            // Restores the caller's context so that only ribbon loading runs without one.
            SynchronizationContext.SetSynchronizationContext(ctx);
            return host;
        }

        public void Dispose()
        {
            _addIn.OnShutdown();
            lock (Pending)
            {
                // Pending is static, so this clears requests from every caller; they complete with
                // null so awaiting tests do not wait for the deadline.
                foreach (var p in Pending) p.Done(null);
                Pending.Clear();
            }
        }

        #region 回答对话框

        /// <summary>
        /// One queued reply; Done receives the matched form, or null on timeout or dispose.
        /// </summary>
        private sealed class Answer
        {
            internal DialogResult Result;
            internal string FileName;
            internal DateTime Deadline;
            internal Action<Form> Done;
        }

        private static readonly List<Answer> Pending = new List<Answer>();
        private static readonly HashSet<Form> Answered = new HashSet<Form>();
        private static Thread _worker;

        internal static Task<string> AnswerMessageBox(DialogResult result)
        {
            var tcs = new TaskCompletionSource<string>();
            Enqueue(new Answer
            {
                Result = result,
                Done = f => tcs.TrySetResult(f?.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as string),
            });
            return tcs.Task;
        }

        internal static Task<bool> AnswerOpenFileDialog(string fileName)
        {
            // Mono 的文件对话框从 ~/.mono/mwf_config 记住的上次目录打开，该目录已删除时先弹错误框：改为文件所在目录
            typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig")?.GetMethod("SetValue")
                ?.Invoke(null, new object[] { "FileDialog", "LastFolder", System.IO.Path.GetDirectoryName(fileName) });
            var tcs = new TaskCompletionSource<bool>();
            // True when a form was matched, false on timeout or dispose.
            Enqueue(new Answer { Result = DialogResult.OK, FileName = fileName, Done = f => tcs.TrySetResult(f != null) });
            return tcs.Task;
        }

        private static void Enqueue(Answer a)
        {
            a.Deadline = DateTime.Now.AddSeconds(30);
            lock (Pending)
            {
                Pending.Add(a);
                // Only one worker is ever started, and its loop never exits.
                if (_worker != null) return;
                _worker = new Thread(Work) { IsBackground = true };
                _worker.Start();
            }
        }

        /// <summary>后台轮询打开的模态窗体，在其线程上填写并关闭（Mono 的 MessageBox / 文件对话框都是托管窗体）</summary>
        private static void Work()
        {
            while (true)
            {
                Thread.Sleep(50);
                Answer next;
                Form form;
                lock (Pending)
                {
                    // Expired requests are completed before matching, so a late dialog is never
                    // paired with them.
                    foreach (var late in Pending.Where(p => p.Deadline < DateTime.Now).ToList()) { Pending.Remove(late); late.Done(null); }
                    if (Pending.Count == 0) continue;
                    // OpenForms can change while it is enumerated from this thread and throw; the
                    // next tick retries.
                    try { form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !Answered.Contains(f)); }
                    catch (InvalidOperationException) { continue; }
                    if (form == null) continue;
                    // Matching is first in, first out and ignores the dialog's kind, so requests
                    // must be queued in the order their dialogs will appear.
                    next = Pending[0];
                    Pending.RemoveAt(0);
                    // Stops the same form from being matched again while it is still closing.
                    Answered.Add(form);
                }
                form.BeginInvoke(new Action(() =>
                {
                    // Only an exact ComboBox with an editable style counts as the file name field;
                    // a message box has none, so it gets Result instead.
                    var name = All(form).OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
                    // Runs before the form is filled in or closed, so the message text is read
                    // while the form is still open.
                    next.Done(form);
                    if (name != null && next.FileName != null)
                    {
                        name.Text = next.FileName;
                        ((Button)form.AcceptButton).PerformClick();
                    }
                    else form.DialogResult = next.Result;
                }));
            }
        }

        /// <summary>
        /// Recursive pre-order walk: each control comes before its descendants.
        /// </summary>
        private static IEnumerable<Control> All(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        #endregion
    }
}
