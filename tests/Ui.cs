using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ZalroNo;
using ZalroNo.KControls;

namespace Tests
{
    /// <summary>
    /// Works the program's forms as a user does: clicks, typing, leaving a field, and answering
    /// the modal dialogs that come up.
    /// </summary>
    public static class Ui
    {
        private static readonly System.Collections.Concurrent.BlockingCollection<Action> work = new System.Collections.Concurrent.BlockingCollection<Action>();

        /// <summary>
        /// Runs a test's body on the one thread that all the tests' forms live on, as a program's
        /// forms live on its main thread, and passes on what it throws.
        /// </summary>
        public static void Run(Action body)
        {
            lock (work)
            {
                if (uiThread == null)
                {
                    uiThread = new Thread(() =>
                    {
                        foreach (Action action in work.GetConsumingEnumerable())
                            action();
                    });
                    uiThread.IsBackground = true;
                    uiThread.SetApartmentState(ApartmentState.STA);
                    uiThread.Start();
                }
            }
            Exception failure = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        body();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                    }
                    done.Set();
                });
                if (!done.Wait(TimeSpan.FromSeconds(40)))
                    throw new TimeoutException("The test's forms did not finish within a minute.");
            }
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        private static Thread uiThread;

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in All(c))
                    yield return inner;
            }
        }

        /// <summary>
        /// Raises an event of a control as the control itself does, through its protected On... method.
        /// </summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
            Application.DoEvents();
        }

        public static void Click(Control control)
        {
            Raise(control, "OnClick", EventArgs.Empty);
        }

        public static KButton Button(Control parent, string text)
        {
            return All(parent).OfType<KButton>().First(b => b.ButtonText == text);
        }

        /// <summary>
        /// Types text into a K edit, then leaves it.
        /// </summary>
        public static void Type(KEdit edit, string text)
        {
            TextBox box = All(edit).OfType<TextBox>().First();
            box.Text = text;
            Raise(box, "OnLeave", EventArgs.Empty);
        }

        public static void WaitFor(Func<bool> condition, int milliseconds = 8000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// Answers each modal dialog as it opens: first through the test's own answer, else a message
    /// or error dialog is closed with OK (or the given result) and its text kept.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        public readonly List<string> Texts = new List<string>();
        private readonly List<Form> answered = new List<Form>();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public Dialogs(Func<Form, bool> answer = null, DialogResult result = DialogResult.OK)
        {
            timer.Interval = 50;
            timer.Tick += (o, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Modal || !form.Visible || answered.Contains(form))
                        continue;
                    // Answered from the form's message loop, not inside this tick, so that a
                    // dialog the answer opens is answered too.
                    answered.Add(form);
                    form.BeginInvoke(new Action(() =>
                    {
                        if (answer != null && answer(form))
                            return;
                        if (form is MessageDialog)
                        {
                            Texts.Add(Ui.All(form).OfType<Label>().First().Text);
                            form.DialogResult = result;
                        }
                        else
                            answered.Remove(form);
                    }));
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Stop();
            timer.Dispose();
        }
    }
}
