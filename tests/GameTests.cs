using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using CYNORIA;
using CYNORIA.FWGui;
using CYNORIA.FWInput;
using TorvaVel;
using Xunit;
using Keys = Microsoft.Xna.Framework.Input.Keys;

public class GameTests
{
    /// <summary>
    /// Window title given as the first argument of every Xdo.Send here.
    /// </summary>
    const string Title = "GameTorvaVel";

    /// <summary>Runs GameTorvaVel from its game selection, with the script beside it.</summary>
    static void Play(Action<GameTorvaVel> script)
    {
        // A null file makes GamesTests.Play store an empty LastGame, so the game opens on its
        // selection window rather than on a game.
        GamesTests.Play(null, game =>
        {
            // The script runs only once the selection window is visible, so its buttons can be
            // read and clicked.
            Xdo.Until(() => GamesTests.Gui(game).GetObject("WinSelectGameType").Visible);
            script(game);
        });
    }

    static IFWGui Gui(GameTorvaVel game) { return GamesTests.Gui(game); }
    static IFWInput Input(GameTorvaVel game) { return (IFWInput)game.Services.GetService(typeof(IFWInput)); }
    static void Click(int x, int y) { GamesTests.Click(x, y); }

    [Fact]
    public void GameTypeButtonTogglesOneButtonPerValidGameSortedByStageAndText()
    {
        string installPath = FWSettings.Path;
        File.WriteAllText("Games/zzB.xml", "<game type=\"1\" text=\"zz Beta\" stage=\"2\" />");
        File.WriteAllText("Games/zzA.xml", "<game type=\"1\" text=\"zz Alpha\" stage=\"2\" />");
        // Has no text attribute, so it is expected to give no button.
        File.WriteAllText("Games/zzBad.xml", "<game type=\"1\" stage=\"2\" />");
        File.WriteAllText("Games/zzA2.xml", "<game type=\"1\" text=\"zz Alpha\" stage=\"2\" />");   // the same stage and text
        File.WriteAllText("Games/zzOdd.xml", "<game type=\"10\" text=\"zz Odd\" stage=\"2\" />");
        try
        {
            Play(game =>
            {
                Assert.Equal(GameConfig.Windowed.Width, game.GraphicsDevice.Viewport.Width);
                Assert.Equal(GameConfig.Windowed.Height, game.GraphicsDevice.Viewport.Height);
                FWGuiWindow win = (FWGuiWindow)Gui(game).GetObject("WinSelectGameType");
                // Orders the buttons by column, then row: XPos times 10000 outweighs any YPos, so
                // a button at (100, 500) comes before one at (200, 10).
                string[] labels = win.GetChildren().OfType<FWGuiButton>().OrderBy(b => b.XPos * 10000 + b.YPos).Select(b => b.Label).ToArray();
                // Only the zz labels are compared, so the shipped games may sit anywhere; Alpha
                // and Beta share stage 2 and so follow their text.
                Assert.Equal(new[] { "zz Alpha", "zz Beta", "zz Odd" }, labels.Where(l => l.StartsWith("zz")).ToArray());
                // Five zz files were written but the assertion above expects three zz buttons:
                // zzBad has no text and zzA2 repeats zzA's stage and text, so two files give no
                // button.
                Assert.Equal(Directory.GetFiles("Games", "*.xml").Length - 2, labels.Length);
                Assert.True(Gui(game).GetObject("WinLegend").Visible);

                // (740, 580) is where the game-type toggle is expected; the first click hides the
                // selection and the legend, the second shows both again.
                Click(740, 580);
                Assert.False(win.Visible || Gui(game).GetObject("WinLegend").Visible);
                Click(740, 580);
                Assert.True(win.Visible && Gui(game).GetObject("WinLegend").Visible);

                FWGuiButton odd = win.GetChildren().OfType<FWGuiButton>().Single(b => b.Label == "zz Odd");   // a game of no known type
                // Loading a game of an unknown type must finish, with m_bGameLoading back to
                // false, and the toggle must still bring the selection back.
                Click(odd.XPos + odd.Width / 2, odd.YPos + odd.Height / 2);
                Xdo.Until(() => !(bool)GamesTests.Field(game, "m_bGameLoading"));
                Click(740, 580);
                Xdo.Until(() => win.Visible);
            });
        }
        finally
        {
            // Removes every zz file written above, also when an assertion failed.
            foreach (string f in Directory.GetFiles("Games", "zz*.xml")) File.Delete(f);
        }
    }

    [Fact]
    public void CursorFollowsTheMouseLockedOrNotAndCtrlF11TogglesTheLock()
    {
        // With speed 2, each relative move made while the mouse is locked moves the game cursor
        // twice as far, as the numbers below expect.
        GameConfig.MouseSpeed = 2f;
        Play(game =>
        {
            // Unlocked, the cursor stands exactly where the mouse was moved inside the window.
            Xdo.Send(Title, "mousemove --window %1 123 234");
            Assert.Equal(123, Input(game).MouseX);
            Assert.Equal(234, Input(game).MouseY);
            // With corner (100, 200) and size (30, 40) the box reaches x 130, which holds the
            // cursor's x of 123; with width 20 it ends at 120 and does not.
            Assert.True(Input(game).MouseInRect(new Microsoft.Xna.Framework.Vector2(100, 200), new Microsoft.Xna.Framework.Vector2(30, 40)));
            Assert.False(Input(game).MouseInRect(new Microsoft.Xna.Framework.Vector2(100, 200), new Microsoft.Xna.Framework.Vector2(20, 40)));

            // Ctrl+F11 turns the lock on.
            Xdo.Send(Title, "key --delay 200 ctrl+F11");
            Assert.True(GameConfig.IsLockMouse);
            int x = Input(game).MouseX, y = Input(game).MouseY;
            // A move of (30, -20) doubled by MouseSpeed gives (60, -40).
            Xdo.Send(Title, "mousemove_relative -- 30 -20");
            Assert.Equal(x + 60, Input(game).MouseX);
            Assert.Equal(y - 40, Input(game).MouseY);
            // A move of (-380, -380) doubled is -760 on each axis, more than the cursor has left,
            // so both coordinates stop at 0.
            Xdo.Send(Title, "mousemove_relative -- -380 -380");
            Assert.Equal(0, Input(game).MouseX);
            Assert.Equal(0, Input(game).MouseY);

            FWGuiObject legend = Gui(game).GetObject("WinLegend");             // dragged by its title while locked
            int left = legend.XPos, top = legend.YPos;
            // From (0, 0), half the distance to (left + 40, top + 4) doubles back to that point on
            // the legend's title; with an odd sum the halving rounds down and lands one pixel
            // short.
            Xdo.Send(Title, "mousemove_relative -- " + (left + 40) / 2 + " " + (top + 4) / 2);
            Xdo.Send(Title, "mousedown 1 sleep 0.2 mousemove_relative -- 20 10 sleep 0.2 mouseup 1");
            // A drag of (20, 10), doubled, moves the legend by (40, 20).
            Assert.Equal(new Point(left + 40, top + 20), new Point(legend.XPos, legend.YPos));
        });
    }

    [Fact]
    public void CtrlF12SavesWhatTheWindowShows()
    {
        Play(game =>
        {
            // Counts the shots already there, since the folder may hold some from earlier runs.
            int before = Directory.Exists("ScreenShots") ? Directory.GetFiles("ScreenShots", "ScreenShot_*.bmp").Length : 0;
            Xdo.Send(Title, "key --delay 200 ctrl+F12");
            string[] shots = Directory.GetFiles("ScreenShots", "ScreenShot_*.bmp");
            Assert.Equal(before + 1, shots.Length);
            // The newest file by write time is the one just saved.
            using (Bitmap shot = new Bitmap(shots.OrderBy(File.GetLastWriteTime).Last()))
            {
                Assert.Equal(new Size(GameConfig.Windowed.Width, GameConfig.Windowed.Height), shot.Size);
                // The background colour at (400, 200) and a different colour where the toggle sits
                // show that the file holds the drawn window.
                Assert.Equal(Color.DeepSkyBlue.ToArgb(), shot.GetPixel(400, 200).ToArgb());
                Assert.NotEqual(Color.DeepSkyBlue.ToArgb(), shot.GetPixel(740, 580).ToArgb());
            }
        });
    }

    [Fact]
    public void HooksGuardTheWholeGameAndLetGoWhenItEnds()
    {
        Play(game =>
        {
            Input(game).AnyKeyPressed();
            // Ctrl+Esc is one of the special keys Hooks swallows: Ctrl still reaches the game,
            // Escape must not, yet AnyKeyPressed must report a key, which AnyKey provides for a
            // swallowed key.
            Xdo.Send(Title, "keydown ctrl sleep 0.2 keydown Escape");
            Assert.True(FWInput.IsCtrlDown);
            Assert.True(Input(game).IsKeyDown(Keys.LeftControl));
            Assert.False(Input(game).IsKeyDown(Keys.Escape));
            Assert.True(Input(game).AnyKeyPressed());
            Xdo.Send(Title, "keyup Escape keyup ctrl");
        });
        // After the game ends, the Ctrl flag must be false again; DisableHook is what resets it.
        Assert.False(FWInput.IsCtrlDown);

        bool escape = false;
        Form form = new Form { Text = "AfterGame", KeyPreview = true };
        form.KeyDown += delegate(object s, KeyEventArgs e) { escape |= e.KeyCode == System.Windows.Forms.Keys.Escape; };
        // A plain form opened after the game must receive Ctrl+Esc, so no filter may still swallow
        // it.
        Xdo.Drive(() => Application.Run(form), () => Xdo.Send("AfterGame", "key --delay 200 ctrl+Escape"));
        Assert.True(escape);
    }

    [Fact]
    public void ClosingTheWindowSavesTheConfigurationAndWritesTheLog()
    {
        GameConfig.Volume = 0.3f;
        GameConfig.MouseSpeed = 1.5f;
        Exception error = null;
        System.Threading.Thread run = new System.Threading.Thread(() =>   // a new thread starts its own log
        {
            try { Play(game => { }); }
            catch (Exception e) { error = e; }
        });
        run.Start();
        // Join waits until the game has closed; an exception on that thread is carried out in
        // error and checked here rather than lost.
        run.Join();
        Assert.Null(error);

        XmlDocument doc = new XmlDocument();
        doc.Load(GameConfig.MyGamesDir + "/Configuration.xml");
        // Both values are written with two decimals.
        Assert.Equal("0.30", doc.DocumentElement.GetAttribute("volume"));
        Assert.Equal("1.50", doc.DocumentElement.GetAttribute("mouseSpeed"));
        // The log file name ends in the managed thread id, which is why the game ran on a thread
        // of its own; the newest such file is taken.
        string log = Directory.GetFiles(GameConfig.MyGamesDir + "/Logs", "Log_*_" + run.ManagedThreadId + ".rtf").OrderBy(File.GetLastWriteTime).Last();
        // FileShare.ReadWrite lets the file be read while it may still be held open for writing.
        using (StreamReader r = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            Assert.Contains("OnExiting game.", r.ReadToEnd());
    }
}
