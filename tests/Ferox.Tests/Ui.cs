using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using RalneRa;

namespace Ferox.Tests
{
    /// <summary>
    /// Runs the tests' windows on one UI thread that lives as long as the tests (Mono's
    /// WindowsFormsSynchronizationContext posts to the thread that first made one), and reaches
    /// their controls and handlers.
    /// </summary>
    internal static class Ui
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static Ui()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (Action action in Work.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally
                    {
                        foreach (Form form in new System.Collections.ArrayList(Application.OpenForms)) form.Dispose();
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Pumps the window messages until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) throw new TimeoutException("The window did not get there in time.");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public static void Set(object owner, string field, object value)
        {
            owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);
        }

        public static void Click(object form, string button)
        {
            Get<Button>(form, button).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Runs the action and answers each message box it opens with the button named, as a user
        /// would, so the action does not wait; returns the texts of the boxes.
        /// </summary>
        public static List<string> Answering(string button, Action action)
        {
            var texts = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in new System.Collections.ArrayList(Application.OpenForms))
                    {
                        if (box.GetType().Name != "MessageBoxForm" || !box.Visible) continue;
                        texts.Add(Get<string>(box, "msgbox_text"));
                        Get<Button[]>(box, "buttons").First(b => b != null && b.Text.Replace("&", "") == button).PerformClick();
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }

        /// <summary>Opens Ask Ferox through the System menu entry, with the Use right.</summary>
        public static frmAskFerox Open(bool canTeach)
        {
            frmAskFerox.ShowAskFerox(true, canTeach);
            Application.DoEvents();
            return Application.OpenForms.OfType<frmAskFerox>().Single();
        }

        public static bool Busy(frmAskFerox window) { return Get<CancellationTokenSource>(window, "_cancel") != null; }

        /// <summary>Types the question, clicks Ask and waits for the answer.</summary>
        public static void Ask(frmAskFerox window, string question)
        {
            Get<TextBox>(window, "txtQuestion").Text = question;
            Click(window, "btnAsk");
            WaitFor(() => !Busy(window));
        }
    }
}
