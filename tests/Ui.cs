using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace FenleVio.Tests
{
    /// <summary>
    /// One thread with a Windows Forms message loop, on which every window of the tests lives.
    /// </summary>
    public static class Ui
    {
        static readonly SynchronizationContext context;

        static Ui()
        {
            var ready = new ManualResetEvent(false);
            SynchronizationContext ctx = null;
            var thread = new Thread(() =>
            {
                ctx = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(ctx);
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            context = ctx;
        }

        public static void Run(Action action)
        {
            Exception error = null;
            context.Send(_ =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            }, null);
            if (error != null)
                throw new Exception(error.Message, error);
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default(T);
            Run(() => { result = func(); });
            return result;
        }

        /// <summary>
        /// Lets queued work on the UI thread run for the given time.
        /// </summary>
        public static void Pump(int milliseconds = 300)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                Run(Application.DoEvents);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Waits, pumping the UI thread, until the condition holds or the time runs out.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int milliseconds = 5000)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                if (Run(condition))
                    return true;
                Pump(50);
            }
            return Run(condition);
        }

        /// <summary>
        /// Runs the action on the UI thread while closing every dialog it opens; returns the texts
        /// of the dialogs, in order.
        /// </summary>
        public static List<string> AnswerDialogs(Action action)
        {
            var texts = new List<string>();
            Run(() =>
            {
                var before = Application.OpenForms.Cast<Form>().ToList();
                var timer = new System.Windows.Forms.Timer() { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !before.Contains(f)).ToList())
                    {
                        texts.Add(form.Text + "|" + string.Join("|", All(form).Select(c => c.Text).Where(t => !string.IsNullOrEmpty(t))));
                        form.DialogResult = DialogResult.OK;
                        form.Close();
                    }
                };
                timer.Start();
                try { action(); }
                finally { timer.Stop(); timer.Dispose(); }
            });
            return texts;
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var d in All(c))
                    yield return d;
            }
        }
    }
}
