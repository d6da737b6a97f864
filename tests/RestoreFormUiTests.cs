/*
 * Runs every form test on one STA thread that keeps a Windows Forms message loop alive. Test
 * threads marshal work onto that loop with Run and Post, and poll it with WaitFor. Answer uses
 * these together to read and click the program's message box. Dispose ends the loop, and the
 * collection definition lets all tests in "RestoreForm" share one fixture.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Dalvonia;
using Xunit;

namespace Dalvonia.Tests
{
    // One STA thread runs the message loop for every form test; forms are made and driven there.
    public sealed class RestoreFormUiFixture : IDisposable
    {
        /// <summary>
        /// Its handle is created on the STA thread, so Invoke and BeginInvoke on it run delegates
        /// on that thread.
        /// </summary>
        readonly Control m_oInvoker;

        public RestoreFormUiFixture()
        {
            Control oInvoker = null;
            ManualResetEvent evReady = new ManualResetEvent(false);
            Thread oThread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                oInvoker = new Control();
                // Reading Handle forces window creation here, which binds the control to this
                // thread before the constructor can use it.
                IntPtr hWnd = oInvoker.Handle;
                evReady.Set();
                // Application.Run with no form pumps messages until ExitThread is called on this
                // thread.
                Application.Run();
            });
            oThread.SetApartmentState(ApartmentState.STA);
            // A background thread does not keep the test process alive if Dispose never runs.
            oThread.IsBackground = true;
            oThread.Start();
            // Blocks until the handle exists, so m_oInvoker is never read while it is still null.
            evReady.WaitOne();
            m_oInvoker = oInvoker;
        }

        public T Run<T>(Func<T> f)
        {
            return (T)m_oInvoker.Invoke(f);
        }

        public void Run(Action a)
        {
            m_oInvoker.Invoke(a);
        }

        // for clicks that may open a modal dialog
        public void Post(Action a)
        {
            // BeginInvoke returns at once, so a ShowDialog started by the delegate cannot block
            // the test thread.
            m_oInvoker.BeginInvoke(a);
        }

        /// <summary>
        /// Evaluates cond on the UI thread every 40 ms and throws after 20 s. sWhat names the wait
        /// in the message.
        /// </summary>
        public void WaitFor(Func<bool> cond, string sWhat)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!Run(cond))
            {
                if (sw.ElapsedMilliseconds > 20000)
                    throw new TimeoutException("waiting for " + sWhat);
                Thread.Sleep(40);
            }
        }

        // Answers the program's message box with choice and gives back its text.
        public string Answer(DialogResult choice)
        {
            GMessageBoxForm oBox = null;
            // The condition stores the visible box in oBox as a side effect, so it is set once the
            // wait ends.
            WaitFor(() => (oBox = Application.OpenForms.OfType<GMessageBoxForm>().FirstOrDefault(b => b.Visible)) != null, "message box");
            string sText = Run(() => oBox.lblMessage.Text);
            Post(() => oBox.Controls.OfType<Button>().First(b => b.DialogResult == choice).PerformClick());
            WaitFor(() => oBox.IsDisposed || !oBox.Visible, "message box to close");
            return sText;
        }

        public void Dispose()
        {
            // Posted rather than invoked so the test thread does not wait on the loop it is
            // stopping.
            Post(() => Application.ExitThread());
        }
    }

    [CollectionDefinition("RestoreForm")]
    public class RestoreFormCollection : ICollectionFixture<RestoreFormUiFixture>
    {
    }
}
