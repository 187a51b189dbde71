using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives a real window under the X display: input arrives as the window's own key and mouse events.
/// </summary>
static class Xdo
{
    public static void Send(string title, string args)
    {
        // "^" and "$" anchor the pattern so only the exact title matches; "--sync" waits for the
        // window to exist and take focus.
        ProcessStartInfo info = new ProcessStartInfo("xdotool", "search --sync --name \"^" + title + "$\" windowfocus --sync " + args) { UseShellExecute = false };
        using (Process p = Process.Start(info)) p.WaitForExit();
        // Gives the window time to handle the events before the script reads state.
        Thread.Sleep(300);
    }

    /// <summary>Waits until the condition holds, or fails after ten seconds.</summary>
    public static void Until(Func<bool> condition, Func<string> describe = null)
    {
        // 200 tries of 50 ms is ten seconds.
        for (int i = 0; i < 200 && !condition(); i++) Thread.Sleep(50);
        Assert.True(condition(), describe == null ? null : describe());
    }

    /// <summary>Runs the script beside the message loop that run starts, then closes the first open form.</summary>
    public static void Drive(Action run, Action script)
    {
        Exception error = null;
        Thread driver = new Thread(() =>
        {
            while (Application.OpenForms.Count == 0) Thread.Sleep(50);
            Form form = Application.OpenForms[0];
            try { script(); }
            catch (Exception e) { error = e; }
            // The form belongs to run's thread, so Close is posted there.
            try { form.BeginInvoke(new Action(form.Close)); }
            catch (InvalidOperationException) { }   // the script closed it already
        });
        driver.Start();
        run();
        driver.Join();
        // Rethrown after the loop ends so a script's failed assertion fails the test.
        if (error != null) throw error;
    }
}
