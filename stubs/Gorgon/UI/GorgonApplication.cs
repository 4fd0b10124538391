// Part of the stand-in for the graphics library: its application loop. Run shows the form and, while it is
// open, processes pending messages, updates the timing and calls IdleMethod, until IdleMethod returns false,
// Quit is called or the form closes.
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Gorgon.Diagnostics;
using Gorgon.Timing;

namespace Gorgon.UI;

public static class GorgonApplication
{
    private static volatile bool _quit;

    /// <summary>The log, written to "&lt;program&gt;.log" beside the program (new each run) and to stderr.</summary>
    public static IGorgonLog Log { get; } = new GorgonLog(Path.ChangeExtension(Assembly.GetEntryAssembly()?.Location ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Gorgon"), ".log"));

    public static Form MainForm { get; private set; }

    public static Func<bool>? IdleMethod { get; set; }

    public static void Quit() => _quit = true;

    public static void Run(Form mainForm)
    {
        MainForm = mainForm;
        _quit = false;
        // Continuations of async handlers must come back to this thread through the message queue.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        mainForm.Show();

        while (!_quit && !mainForm.IsDisposed)
        {
            Application.DoEvents();

            if (_quit || mainForm.IsDisposed)
            {
                break;
            }

            GorgonTiming.Update();

            Func<bool>? idle = IdleMethod;
            if (idle is null)
            {
                Thread.Sleep(1);
            }
            else if (!idle())
            {
                break;
            }
        }

        if (!mainForm.IsDisposed)
        {
            mainForm.Close();
        }
    }
}
