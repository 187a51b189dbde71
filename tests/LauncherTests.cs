/*
 * Drives the launcher form and the keyboard hook through real message loops. The form test resets
 * a static configuration class found by reflection, runs the form until a button click or a close
 * ends it, and then reads that class's static flags. The hook test installs the hook and sends key
 * strokes through Xdo while a form runs, then checks what reached the form and the AnyKey event.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CYNORIA.FWInput;
using TorvaVel;
using Xunit;

public class LauncherTests
{
    /// <summary>
    /// Looks up the type by name in the form's assembly and reads one of its public static fields;
    /// the cast throws if the field is not a bool.
    /// </summary>
    static bool Comm(string name)
    {
        return (bool)typeof(ZenlaNix.MainForm).Assembly.GetType("ZenlaNix.ConfigComm").GetField(name).GetValue(null);
    }

    static void RunMainForm(string button)
    {
        // Reset runs before every form, so flags set by an earlier run in the same test cannot
        // carry into the next check.
        typeof(ZenlaNix.MainForm).Assembly.GetType("ZenlaNix.ConfigComm").GetMethod("Reset").Invoke(null, null);
        ZenlaNix.MainForm form = new ZenlaNix.MainForm();
        // The click is made from Shown, once the message loop is running; Application.Run below
        // returns only when the form closes, so each button is expected to close it.
        if (button != null)
            form.Shown += delegate { ((Button)form.Controls[button]).PerformClick(); };
        else
            form.Shown += delegate { form.Close(); };
        Application.Run(form);
    }

    [Fact]
    public void MainFormPlayRunsQuitQuitsAndClosingDoesNeither()
    {
        RunMainForm("Play");
        Assert.True(Comm("Run"));
        Assert.False(Comm("Quit"));

        RunMainForm("Quit");
        Assert.True(Comm("Quit"));
        Assert.False(Comm("Run"));

        // Closing the window on its own must set neither flag.
        RunMainForm(null);
        Assert.False(Comm("Quit") || Comm("Run"));
    }

    [Fact]
    public void HooksTrackCtrlAndSwallowSpecialKeysUntilTurnedOn()
    {
        Hooks hooks = new Hooks(null);
        int anyKeys = 0;
        Hooks.SpecialKeyPress count = delegate { anyKeys++; };
        Hooks.AnyKey += count;
        hooks.EnableHook(null);
        // Special keys start switched off, so the first Escape is sent while they are off.
        hooks.SpecialKeysOff();

        List<Keys> seen = new List<Keys>();
        Form form = new Form { Text = "HooksTest", KeyPreview = true };
        form.KeyDown += delegate(object s, KeyEventArgs e) { seen.Add(e.KeyCode); };
        bool ctrlHeld = false;
        Xdo.Drive(() => Application.Run(form), () =>
        {
            Xdo.Send("HooksTest", "keydown ctrl");
            ctrlHeld = FWInput.IsCtrlDown;
            Xdo.Send("HooksTest", "key Escape keyup ctrl");
            Assert.False(FWInput.IsCtrlDown);
            hooks.SpecialKeysOn();
            Xdo.Send("HooksTest", "key ctrl+Escape");
        });
        hooks.DisableHook();
        Hooks.AnyKey -= count;

        Assert.True(ctrlHeld);
        Assert.Equal(1, anyKeys);
        // The Escape sent while special keys were off never reached the form, while both keys of
        // ctrl+Escape did once they were on.
        Assert.Equal(new[] { Keys.ControlKey, Keys.ControlKey, Keys.Escape }, seen.ToArray());
    }
}
