/*
 * Plays the shipped game files through GameTorvaVel and checks what a player would see and hear.
 * Play stores the game file as GameConfig's last game, unlocks the mouse, sends Console output to
 * a synchronized StringWriter and drives game.Run with Xdo while the script runs beside it; Cues
 * reads the "Cue played: " lines back from that writer, which is how sounds are checked. Current,
 * Field and State reach private members by reflection to learn where to aim and what changed, and
 * Shot, Pixel and AssertColor read the back buffer on the form's thread. Facts that need a variant
 * write a zz copy of a shipped file and delete it in finally.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using CYNORIA;
using CYNORIA.FWGui;
using CYNORIA.FWInput;
using CYNORIA.FWText;
using Microsoft.Xna.Framework.Graphics;
using TorvaVel;
using Xunit;
using Color = System.Drawing.Color;

/// <summary>
/// Plays the shipped games through GameTorvaVel as the program starts them, behind the protector check.
/// </summary>
public class GamesTests
{
    const string Title = "GameTorvaVel";
    /// <summary>
    /// Console output of the running game; replaced by each call of Play and read by Cues, so only
    /// one Play may run at a time.
    /// </summary>
    static StringWriter s_Out;

    /// <summary>Runs GameTorvaVel as Program.RunGame does (behind the protector check) on the given last game,
    /// or on the game selection, with the mouse unlocked, and runs the script beside it.</summary>
    internal static void Play(string file, Action<GameTorvaVel> script)
    {
        string installPath = FWSettings.Path;
        // An empty LastGame is what makes a null file start on the game selection.
        GameConfig.LastGame = file ?? "";
        // Unlocked, a position given to mousemove is the game's cursor position, which the click
        // helpers depend on.
        GameConfig.IsLockMouse = false;
        TextWriter console = Console.Out;
        s_Out = new StringWriter();
        // Synchronized because the game writes cues from its own thread while the script reads
        // them.
        Console.SetOut(TextWriter.Synchronized(s_Out));
        try
        {
            // The using disposes the game on the way out, also when the script throws.
            using (GameTorvaVel game = new GameTorvaVel())
                Xdo.Drive(game.Run, () =>
                {
                    // Waits for the GUI service and, when a file is given, for its game to exist
                    // and be enabled; && binds tighter than ||, so a null file skips the game
                    // check.
                    Xdo.Until(() => Gui(game) != null && (file == null || Current() != null && Current().Enabled));
                    Xdo.Send(Title, "windowmove %1 0 0");                  // each new form opens further down the screen
                    // A short pause after moving the window, before the script starts aiming
                    // clicks.
                    Thread.Sleep(100);
                    script(game);
                });
        }
        finally { Console.SetOut(console); }
    }

    static GcBaseGame Current()
    {
        // Reads GameTorvaVel's private static m_CurrentGame, the game being played.
        return (GcBaseGame)typeof(GameTorvaVel).GetField("m_CurrentGame", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }

    internal static IFWGui Gui(GameTorvaVel game) { return (IFWGui)game.Services.GetService(typeof(IFWGui)); }

    /// <summary>The cues played so far, in order.</summary>
    static string[] Cues()
    {
        // Substring(12) drops the twelve characters of "Cue played: ", and Trim removes the
        // carriage return that Split('\n') leaves at the end of a Windows line.
        return s_Out.ToString().Split('\n').Where(l => l.StartsWith("Cue played: ")).Select(l => l.Substring(12).Trim()).ToArray();
    }

    static void Key(string keys) { Xdo.Send(Title, "key --delay 200 " + keys); }
    /// <summary>
    /// Button 1 is the left button and 3 the right one, as the right-click fact uses; the pauses
    /// give the game frames in which to see the press and the release.
    /// </summary>
    internal static void Click(int x, int y, int button = 1) { Xdo.Send(Title, "mousemove --window %1 " + x + " " + y + " sleep 0.1 mousedown " + button + " sleep 0.15 mouseup " + button); }
    /// <summary>
    /// Aims at the centre: a button 100 wide at x 40 is clicked at x 90.
    /// </summary>
    static void ClickOn(FWGuiObject o) { Click(o.XPos + o.Width / 2, o.YPos + o.Height / 2); }

    /// <summary>Closes the description window that opens with each game.</summary>
    static void CloseDescription(GameTorvaVel game)
    {
        Xdo.Until(() => Gui(game).GetObject("WinDescription").Visible);
        // Space closes the description, whose text asks for any key.
        Key("space");
        // Later keys and clicks then reach the game rather than a window.
        Xdo.Until(() => !Gui(game).IsGuiOpen);
    }

    /// <summary>What the window shows: the back buffer between two frames, read on the game's thread.</summary>
    static Bitmap Shot(GameTorvaVel game)
    {
        string file = Path.GetTempFileName();
        // OpenForms[0] is taken to be the game window; Invoke blocks until the image file is
        // saved.
        System.Windows.Forms.Application.OpenForms[0].Invoke(new Action(() =>
        {
            // Fixed at 800 by 600, the window size these facts aim at.
            using (ResolveTexture2D t = new ResolveTexture2D(game.GraphicsDevice, 800, 600, 1, SurfaceFormat.Color))
            {
                game.GraphicsDevice.ResolveBackBuffer(t);
                t.Save(file, ImageFileFormat.Bmp);
            }
        }));
        // Copied into a new Bitmap so that the file is no longer held once the using ends, since a
        // Bitmap loaded from a file keeps that file open.
        using (Bitmap b = new Bitmap(file))
            return new Bitmap(b);
    }

    /// <summary>The colour the window shows at a point.</summary>
    static Color Pixel(GameTorvaVel game, int x, int y)
    {
        using (Bitmap b = Shot(game))
            return b.GetPixel(x, y);
    }

    /// <summary>
    /// Compares full ARGB values, so the pixel must also be fully opaque.
    /// </summary>
    static void AssertColor(int r, int g, int b, Color c) { Assert.Equal(Color.FromArgb(r, g, b).ToArgb(), c.ToArgb()); }

    /// <summary>A protected or private member of a game object, for the test to see where to aim and what followed.</summary>
    internal static object Field(object o, string name)
    {
        // Walks up the base types, because GetField with Instance does not return private fields
        // declared in a base class.
        for (Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            if (f != null) return f.GetValue(o);
        }
        // No type in the chain has the field, so a renamed field fails with its name.
        throw new MissingFieldException(o.GetType().Name, name);
    }

    /// <summary>
    /// The name of the current game's m_eGameState value, such as "PLAYING".
    /// </summary>
    static string State() { return Field(Current(), "m_eGameState").ToString(); }

    /// <summary>The game's components, which the stand-in keeps in a list of its own.</summary>
    internal static System.Collections.IList Components(Microsoft.Xna.Framework.Game game) { return (System.Collections.IList)Field(game.Components, "m_List"); }

    /// <summary>Waits for the next level's single life, then checks that the life it dropped let go of its texture.</summary>
    static void AssertTheDroppedLifeIsReleased(GameTorvaVel game, object life)
    {
        // A count of one means the next level, with its single life, has begun.
        Wait(() => ((System.Collections.IList)Field(Current(), "m_lLivesIndicators")).Count == 1);
        System.Collections.IList components = Components(game);
        // m_tEmpty is the dropped life's texture; it must no longer be among the game components.
        // The list is locked while read, as the game thread may change it.
        lock (components) Assert.DoesNotContain(Field(life, "m_tEmpty"), components.Cast<object>());
    }

    /// <summary>Waits for what should follow, telling the game's state and cues if it does not.</summary>
    static void Wait(Func<bool> condition) { Xdo.Until(condition, () => string.Join(",", Cues())); }

    static StatsKeeper Stats() { return (StatsKeeper)Field(Current(), "m_Stats"); }

    #region What every game shares

    [Fact]
    public void ChoosingAGameLoadsItRemembersItAndDisposesTheOneBefore()
    {
        Play(null, game =>
        {
            FWGuiWindow win = (FWGuiWindow)Gui(game).GetObject("WinSelectGameType");
            Xdo.Until(() => win.Visible);
            // Shapes is expected to load as a GcGameType1.
            ClickOn(win.GetChildren().OfType<FWGuiButton>().First(b => b.Label == "Shapes"));
            Xdo.Until(() => Current() is GcGameType1);
            Assert.False(win.Visible || Gui(game).GetObject("WinLegend").Visible);
            // CurrentGameFile holds the path under Games.
            Assert.Equal("Games/Shapes.xml", game.CurrentGameFile);
            IFWParticleSystem particles = (IFWParticleSystem)game.Services.GetService(typeof(IFWParticleSystem));
            // Shapes brings a MouseEmitter; after the switch to ABC it must be gone.
            Assert.NotNull(particles.GetEmitter("MouseEmitter"));

            FWGuiObject games = Gui(game).GetObject("GameType");
            IFWText text = (IFWText)game.Services.GetService(typeof(IFWText));
            // The box of the help line: from the left edge, as wide as the measured text, starting
            // one line above the bottom of the 600-pixel screen.
            Rectangle help = new Rectangle(0, 600 - text.LineSpacing("Fonts/ComicSansMS14"), (int)text.MeasureString("Fonts/ComicSansMS14", "<CTRL>+<F1> To EXIT game and show game options.").X, 600);
            Assert.False(help.IntersectsWith(new Rectangle(games.XPos, games.YPos, games.Width, games.Height)));     // the help line can be read
            ClickOn(games);
            Xdo.Until(() => win.Visible);
            ClickOn(win.GetChildren().OfType<FWGuiButton>().First(b => b.Label == "ABC"));
            Xdo.Until(() => Current() is GcGameType2);
            Assert.Null(particles.GetEmitter("MouseEmitter"));

            System.Collections.IList components = Components(game);
            foreach (string next in new[] { "Find the Letter", "ABC" })                 // each game leaves none of its animations behind
            {
                ClickOn(games);
                Xdo.Until(() => win.Visible);
                ClickOn(win.GetChildren().OfType<FWGuiButton>().First(b => b.Label == next));
                // Waits until the game chosen is loaded and enabled; its m_sGameName equals the
                // button label.
                Xdo.Until(() => Current() != null && Current().Enabled && (string)Field(Current(), "m_sGameName") == next);
                // Every AnimationObject left must belong to the current game.
                lock (components) Assert.All(components.OfType<AnimationObject>(), a => Assert.Same(Current(), Field(a, "m_Game")));
            }
        });
        // ABC was chosen last, so its file is the one kept.
        Assert.Equal("Games/ABC.xml", GameConfig.LastGame);

        // Starting again on that last game must skip the selection window.
        Play(GameConfig.LastGame, game =>
        {
            Assert.IsType<GcGameType2>(Current());
            Assert.False(Gui(game).GetObject("WinSelectGameType").Visible);
        });
    }

    [Fact]
    public void TheGameIsScaledToTheWindowOverItsBackground()
    {
        Play("Games/Counting.xml", game =>
        {
            // Counting must come out at scale 2 and Shapes at 1; (20, 300) is a point of each
            // game's background colour.
            Assert.Equal(2f, Current().XScale);
            Assert.Equal(2f, Current().YScale);
            AssertColor(255, 250, 205, Pixel(game, 20, 300));
        });
        Play("Games/Shapes.xml", game =>
        {
            Assert.Equal(1f, Current().XScale);
            AssertColor(200, 230, 255, Pixel(game, 20, 300));
        });
    }

    [Fact]
    public void TheDescriptionWindowTellsSetsAndCloses()
    {
        bool exited = false;
        // 0.82 does not fall on a step of the speed slider.
        GameConfig.MouseSpeed = 0.82f;
        Play("Games/Shapes.xml", game =>
        {
            game.Exiting += delegate { exited = true; };
            FWGuiWindow desc = (FWGuiWindow)Gui(game).GetObject("WinDescription");
            Xdo.Until(() => desc.Visible);
            Assert.Equal(0.8f, GameConfig.MouseSpeed);                 // the slider lands on its step
            int x = desc.XPos;
            // Grabs the window 20 pixels in from its right edge and 8 down, on its title, and
            // drags it 250 pixels to the left.
            Xdo.Send(Title, "mousemove --window %1 " + (x + desc.Width - 20) + " " + (desc.YPos + 8) + " sleep 0.2 mousedown 1 sleep 0.2 mousemove_relative -- -250 0 sleep 0.2 mouseup 1");
            Assert.InRange(desc.XPos, -desc.Width, -1);                    // dragged past the left edge, where it stays
            // Puts it back, on the form's thread, so later clicks hit the sliders.
            System.Windows.Forms.Application.OpenForms[0].Invoke(new Action(() => desc.XPos = x));
            FWGuiObject text = desc.GetObject("DescriptionText");
            // The prompt is appended to the description text.
            Assert.Equal("Press any key or click to see the next shape. A right click makes sparkles.<Press Any Key to Close>", text.GetType().GetProperty("Text").GetValue(text));
            Assert.False(desc.GetObject("Options").Visible);

            FWGuiSlider volume = (FWGuiSlider)desc.GetObject("Volume");
            // A quarter of the way along the volume slider gives about 0.25, so 0.2 to 0.3 is
            // accepted.
            Click(volume.GlobalBoundary.X + volume.GlobalBoundary.Width / 4, volume.GlobalBoundary.Y + volume.GlobalBoundary.Height / 2);
            Assert.InRange(GameConfig.Volume, 0.2f, 0.3f);
            FWGuiSlider speed = (FWGuiSlider)desc.GetObject("MouseSpeed");
            // Two pixels from its right end the speed slider gives its maximum, 3, which must also
            // reach the input service.
            Click(speed.GlobalBoundary.X + speed.GlobalBoundary.Width - 2, speed.GlobalBoundary.Y + speed.GlobalBoundary.Height / 2);
            Assert.Equal(3f, GameConfig.MouseSpeed);
            Assert.Equal(GameConfig.MouseSpeed, ((IFWInput)game.Services.GetService(typeof(IFWInput))).MouseSpeed);

            System.Windows.Forms.Application.OpenForms[0].Invoke(new Action(() => ((WinGameDescription)desc).SetDescription("A")));   // a one-letter line
            // A one-letter description still gets the prompt, with no space before it.
            Assert.Equal("A<Press Any Key to Close>", text.GetType().GetProperty("Text").GetValue(text));
            string word = new string('W', 120);                             // wider than the box
            System.Windows.Forms.Application.OpenForms[0].Invoke(new Action(() => ((WinGameDescription)desc).SetDescription("A " + word + " B")));
            // However the lines wrap, joining them with spaces must give back every word whole, so
            // the 120 Ws are not split.
            Assert.Equal("A " + word + " B <Press Any Key to Close>", string.Join(" ", ((System.Collections.IEnumerable)Field(text, "m_lStrings")).Cast<object>().Select(l => Field(l, "m_sText"))));
            // A path naming a window or child that does not exist gives null rather than throwing.
            Assert.Null(Gui(game).GetObject("NoWindow/Text"));
            Assert.Null(desc.GetObject("NoChild/Text"));
            // Any key closes the description and Ctrl+F1 opens it again.
            Key("a");
            Assert.False(desc.Visible);
            Key("ctrl+F1");
            Assert.True(desc.Visible);
            // Exit must end the game, seen through the Exiting event.
            ClickOn(desc.GetObject("Exit"));
            Xdo.Until(() => exited);
        });
    }

    [Fact]
    public void WordsAreDrawnWithTheBitmapFont()
    {
        Play("Games/Shapes.xml", game =>
        {
            CloseDescription(game);
            Key("space");
            // The Circle cue shows the first shape has appeared.
            Wait(() => Cues().Contains("Circle"));
            Thread.Sleep(1200);                                     // the circle has moved to its target
            AssertColor(255, 255, 255, Pixel(game, 340, 300));    // "Circle" in FontBasic's blocks, white
            AssertColor(255, 0, 0, Pixel(game, 310, 210));        // the red circle behind it
        });
    }

    [Fact]
    public void TheMusicStartsWithTheGameAndSoundsPlayThroughTheEngine()
    {
        Play("Games/Shapes.xml", game =>
        {
            CloseDescription(game);
            // The Music cue must come before any key is pressed.
            Xdo.Until(() => Cues().Contains("Music"));
            Key("space");
            Xdo.Until(() => Cues().Contains("Circle"));
        });
    }

    [Fact]
    public void ARightClickRunsTheMouseEmitterForItsLife()
    {
        Play("Games/Shapes.xml", game =>
        {
            CloseDescription(game);
            FWParticleEmitter emitter = ((IFWParticleSystem)game.Services.GetService(typeof(IFWParticleSystem))).GetEmitter("MouseEmitter");
            // The emitter stays off until a right click.
            Assert.False(emitter.Enabled);
            object script = ((System.Collections.IList)Field(emitter, "m_lScripts"))[0];
            foreach (Point at in new[] { new Point(600, 150), new Point(200, 400) })
            {
                // Each right click must turn the emitter on and move its first script to the click
                // point.
                Click(at.X, at.Y, 3);
                Assert.True(emitter.Enabled);
                Assert.Equal(at, new Point((int)((FWVarType)Field(script, "m_xPosition")).GetFloat, (int)((FWVarType)Field(script, "m_yPosition")).GetFloat));
            }
            // Left alone, it turns itself off again.
            Xdo.Until(() => !emitter.Enabled);
        });
    }

    [Fact]
    public void ClicksPopFunnyObjectsTwoAtMostAndTheGroupFollowsTheShape()
    {
        Play("Games/Shapes.xml", game =>
        {
            CloseDescription(game);
            string[] funny = { "Giggle", "Boing", "Whee" };
            // Three clicks at one point within about half a second.
            Xdo.Send(Title, "mousemove --window %1 600 150 mousedown 1 sleep 0.1 mouseup 1 sleep 0.1 mousedown 1 sleep 0.1 mouseup 1 sleep 0.1 mousedown 1 sleep 0.1 mouseup 1");
            Thread.Sleep(800);
            // Three clicks give at least one funny cue but no more than two.
            Assert.InRange(Cues().Count(c => funny.Contains(c)), 1, 2);
            // After the pause, a click on the same point must give the cues Box and Square.
            Thread.Sleep(2500);
            Click(600, 150);
            Xdo.Until(() => Cues().Contains("Box"));
            Xdo.Until(() => Cues().Contains("Square"));
        });
    }

    #endregion

    #region The games

    [Fact]
    public void Type1ShowsTheNextShapeInFileOrderOnceTheLastHasMoved()
    {
        Play("Games/Shapes.xml", game =>
        {
            CloseDescription(game);
            // Two quick presses give a single Circle: the second comes before the circle has
            // moved.
            Key("space");
            Key("space");
            Assert.Equal(new[] { "Circle" }, Cues().Where(c => c == "Circle" || c == "Box").ToArray());
            // With a second between presses, the next shape in file order, Box, follows, and after
            // Box has moved the list starts again at Circle.
            Thread.Sleep(1000);
            Key("space");
            Thread.Sleep(1100);
            Key("space");
            Assert.Equal(new[] { "Circle", "Box", "Circle" }, Cues().Where(c => c == "Circle" || c == "Box").ToArray());
        });
    }

    [Fact]
    public void Type2RevealsEachLetterWithItsWordThenCelebratesAndStartsAgain()
    {
        Play("Games/ABC.xml", game =>
        {
            CloseDescription(game);
            // Each click reveals the next letter; the 2-second pause lets its animation end before
            // the next.
            foreach (string letter in new[] { "A", "B", "C" })
            {
                Click(700, 100);
                Thread.Sleep(2000);
            }
            Xdo.Until(() => Cues().Contains("Hooray"));
            Click(700, 100);
            Click(700, 100);
            // Each letter's cue is followed by its word; after C comes Hooray, and of the two
            // clicks after it only one gives a cue, A.
            Assert.Equal(new[] { "A", "Apple", "B", "Ball", "C", "Cat", "Hooray", "A" }, Cues());
        });

        // A copy of ABC with Apple removed, shown as zz No Word.
        File.WriteAllText("Games/zzNoWord.xml", File.ReadAllText("Games/ABC.xml").Replace(" word=\"Apple\"", "").Replace("text=\"ABC\"", "text=\"zz No Word\""));
        try
        {
            Play("Games/zzNoWord.xml", game =>
            {
                CloseDescription(game);
                Click(700, 100);
                Thread.Sleep(2000);                                   // the word-less letter's animation is drawn
                Click(700, 100);
                // A letter with no word must not stop the game: the next click still reaches B and
                // its word Ball.
                Wait(() => Cues().Contains("Ball"));
            });
        }
        finally { File.Delete("Games/zzNoWord.xml"); }
    }

    [Fact]
    public void Type2aFindsTheTypedLettersOnly()
    {
        Play("Games/FindLetter.xml", game =>
        {
            CloseDescription(game);
            // b gives B and Ball; x and the click in between give nothing, and b can be found
            // again.
            Key("b");
            Thread.Sleep(2000);
            Key("x");
            Click(700, 100);
            Key("b");
            Thread.Sleep(2000);
            Assert.Equal(new[] { "B", "Ball", "B", "Ball" }, Cues());
            Thread.Sleep(1000);
            // Typing a and c completes the set, which plays Hooray.
            Key("a");
            Thread.Sleep(2000);
            Key("c");
            Xdo.Until(() => Cues().Contains("Hooray"));
        });
    }

    [Fact]
    public void Type2aPlaysWithOneColourAndALetterWithoutItsWord()
    {
        // Removes Ball's word and the three listed colour elements from a copy of FindLetter.
        string letters = File.ReadAllText("Games/FindLetter.xml").Replace(" word=\"Ball\"", "").Replace("Find the Letter", "zz One Colour");
        foreach (string colour in new[] { "0\" green=\"160\" blue=\"0", "0\" green=\"0\" blue=\"255", "255\" green=\"140\" blue=\"0" })
            letters = letters.Replace("<color red=\"" + colour + "\" />", "");
        File.WriteAllText("Games/zzOneColour.xml", letters);
        try
        {
            Play("Games/zzOneColour.xml", game =>
            {
                CloseDescription(game);
                Key("b");
                Thread.Sleep(2000);                                   // the word-less letter's animation is drawn
                Key("a");
                Thread.Sleep(2000);
                Key("c");
                Xdo.Until(() => Cues().Contains("Hooray"));
            });
        }
        finally { File.Delete("Games/zzOneColour.xml"); }
    }

    [Fact]
    public void Type3WritesEachKnownKeyInTheNextSlot()
    {
        Play("Games/TypingBoard.xml", game =>
        {
            CloseDescription(game);
            // a and s are known keys, giving the cues A and Star; z is not and gives nothing.
            Key("a");
            Key("z");
            Key("s");
            Assert.Equal(new[] { "A", "Star" }, Cues());
            Thread.Sleep(1200);
            AssertColor(40, 40, 120, Pixel(game, 10, 16));      // "A" in the font's colour, first slot
            AssertColor(255, 255, 255, Pixel(game, 40, 10));    // the star's image in the next
        });

        // Spacing 300 and letters at scale 2 make the rows short enough to wrap after three items.
        File.WriteAllText("Games/zzTall.xml", File.ReadAllText("Games/TypingBoard.xml").Replace("Typing Board", "zz Tall").Replace("spacing=\"4\"", "spacing=\"300\"").Replace("scale=\"0.5\"", "scale=\"2\""));
        try
        {
            Play("Games/zzTall.xml", game =>
            {
                CloseDescription(game);
                Key("a a a s a a a");                                   // the star wraps to the second row, the last "a" to the third
                object star = ((System.Collections.IEnumerable)Field(Current(), "m_lObjects")).Cast<object>().Single(o => (bool)Field(o, "m_bIsImage"));
                // The star, fourth item, lands on the row at y 32, and the seventh item starts the
                // row at 32 + 128 = 160.
                Assert.Equal(32f, ((Microsoft.Xna.Framework.Vector2)Field(star, "m_vTargetPosition")).Y);
                Assert.Equal(32 + 128, Field(Current(), "m_iLine"));
            });
        }
        finally { File.Delete("Games/zzTall.xml"); }

        // Spacing 700 and the font at scale 4 give one letter per row, each row 128 high.
        File.WriteAllText("Games/zzBig.xml", File.ReadAllText("Games/TypingBoard.xml").Replace("Typing Board", "zz Big").Replace("spacing=\"4\"", "spacing=\"700\"").Replace("FontBasic.xml\" scale=\"1\"", "FontBasic.xml\" scale=\"4\""));
        try
        {
            Play("Games/zzBig.xml", game =>
            {
                CloseDescription(game);
                Key("a a a a a");                                       // rows of 128 at 0, 128, 256 and 384; the fifth would end below the screen
                Assert.Equal(0, Field(Current(), "m_iLine"));
            });
        }
        finally { File.Delete("Games/zzBig.xml"); }
    }

    [Fact]
    public void Type4ShowsTheNextCardOnceItsTimeIsOver()
    {
        Play("Games/flashcards_tutorial.xml", game =>
        {
            // This game opens with WinTop and the developer tools; keys reach the game only once
            // both are closed.
            FWGuiWindow top = (FWGuiWindow)Gui(game).GetObject("WinTop"), tools = (FWGuiWindow)Gui(game).GetObject("DevToolsWindow");
            Xdo.Until(() => top.Visible && tools.Visible);
            // A space while the windows are open must give no cue.
            Key("space");
            ClickOn(top.GetObject("WinTop-Close"));
            ClickOn(tools.GetObject("DevToolsWindow-Close"));
            Assert.False(Gui(game).IsGuiOpen);
            Key("space");
            Xdo.Send(Title, "keydown space sleep 2.5 keyup space");   // pressed within the card's time and held past it
            // The held key counts once: only Dog has played.
            Assert.Equal(new[] { "Dog" }, Cues());
            Key("space");
            // A press after the card's time brings the next card, Duck.
            Assert.Equal(new[] { "Dog", "Duck" }, Cues());
        });
    }

    [Fact]
    public void Type5CountsThePicturesAndZoomsTheGroupsText()
    {
        Play("Games/Counting.xml", game =>
        {
            CloseDescription(game);
            Key("space");
            // The colour there before the group's text has zoomed in.
            Color before = Pixel(game, 400, 100);
            Thread.Sleep(2300);
            AssertColor(40, 40, 120, Pixel(game, 400, 100));   // "Two" at endPos, scale 1
            Assert.NotEqual(before.ToArgb(), Pixel(game, 400, 100).ToArgb());
        });
    }

    [Fact]
    public void Type6AsksForAShapeAndScoresTheRightOneOnly()
    {
        Play("Games/FindTheShape.xml", game =>
        {
            CloseDescription(game);
            // The level starts with the text "Level 1", then the shapes are presented.
            Wait(() => State() == "STARTLEVEL");
            Assert.Equal("Level 1", Field(Current(), "m_sText"));
            Wait(() => State() == "PRESENTSHAPES");
            Key("space");                                                   // skips the presentation
            Wait(() => State() == "PLAYING");
            object pick = Field(Current(), "m_PickObject");
            // Any object other than the one asked for.
            object wrong = ((System.Collections.IEnumerable)Field(Current(), "m_lObjects")).Cast<object>().First(o => o != pick);
            Microsoft.Xna.Framework.Vector2 at = (Microsoft.Xna.Framework.Vector2)Field(wrong, "m_v2Position");
            Click((int)at.X, (int)at.Y);
            // A wrong pick plays No followed by that object's type.
            Wait(() => Cues().Contains("No" + Field(wrong, "m_sType")));
            Wait(() => State() == "PLAYING");
            at = (Microsoft.Xna.Framework.Vector2)Field(pick, "m_v2Position");
            Click((int)at.X, (int)at.Y);
            // The right pick plays Correct and must raise the score.
            Wait(() => Cues().Contains("Correct") && Stats().Score > 0);
        });
    }

    [Fact]
    public void Type7PlaysTheSceneTintsWhatIsUnderTheMouseAndTellsWhatIsClicked()
    {
        Play("Games/Scene.xml", game =>
        {
            CloseDescription(game);
            // The scene's opening cues, in any order.
            Wait(() => Cues().OrderBy(c => c).SequenceEqual(new[] { "Sun", "SunSong", "Tree" }));
            Xdo.Send(Title, "mousemove --window %1 200 350");
            AssertColor(255, 255, 0, Pixel(game, 220, 370));               // hoverColor on the sun
            AssertColor(0, 150, 0, Pixel(game, 620, 370));                 // the tree keeps its colour
            // Clicking the sun plays SunSong a second time.
            Click(200, 350);
            Wait(() => Cues().Count(c => c == "SunSong") == 2);
            // Scans the 800 by 100 pixels of rows 40 to 139 for the font colour.
            using (Bitmap shot = Shot(game))                                 // "Sun" written in the text area
                Assert.Contains(Color.FromArgb(40, 40, 120).ToArgb(), Enumerable.Range(0, 800 * 100).Select(i => shot.GetPixel(i % 800, 40 + i / 800).ToArgb()));
        });
    }

    [Fact]
    public void Type8CountsThenTakesATypedAnswerAndCostsALifeWhenWrong()
    {
        Play("Games/HowMany.xml", game =>
        {
            CloseDescription(game);
            Wait(() => State() == "PLAYING");
            // The full order of the level's opening cues, counting from one to three.
            Assert.Equal(new[] { "Level1", "NewObjects", "LastTime", "Number1", "Number2", "Number3", "NowYou", "HowMany" }, Cues());
            int count = ((System.Collections.Generic.List<int>)Field(Current(), "m_lObjectCounts"))[0];
            // count % 9 + 1 is never count itself for counts of 1 to 9: 3 gives 4, 9 gives 1, so
            // the answer is wrong.
            Key((count % 9 + 1) + " Return");
            Wait(() => Cues().Contains("TryAgain"));
            Wait(() => State() == "PLAYING");
            Key("9 BackSpace " + count);                                      // the pause sends it
            Wait(() => Cues().Contains("Correct"));
            // A right answer scores 10.
            Wait(() => Stats().Score == 10);
            Wait(() => State() == "PLAYING");
            // The second level-one count, typed with no Return.
            Key(((System.Collections.Generic.List<int>)Field(Current(), "m_lObjectCounts"))[1].ToString());
            Wait(() => Cues().Contains("Level2"));                            // the next level counts its own objects from one
            Wait(() => Cues().SkipWhile(c => c != "Level2").Contains("NowYou"));
            // Skips Level2 and the two cues after it; the count must run from Number1 to Number5.
            Assert.Equal(new[] { "Number1", "Number2", "Number3", "Number4", "Number5", "NowYou" }, Cues().SkipWhile(c => c != "Level2").Skip(3).Take(6));
        });

        // Changes the HowMany sound entry, makes level 1 move on after one answer and gives level
        // 2 a single life.
        File.WriteAllText("Games/zzHowMany.xml", File.ReadAllText("Games/HowMany.xml").Replace("How Many", "zz How Many").Replace("Sounds/HowMany", "Sounds/HowMany;2")
            .Replace("objects=\"3\" moveNextLevelIn=\"2\"", "objects=\"3\" moveNextLevelIn=\"1\"").Replace("objects=\"5\" moveNextLevelIn=\"2\" lives=\"2\"", "objects=\"5\" moveNextLevelIn=\"2\" lives=\"1\""));
        try
        {
            Play("Games/zzHowMany.xml", game =>
            {
                CloseDescription(game);
                Wait(() => State() == "GO");
                int count = ((System.Collections.Generic.List<int>)Field(Current(), "m_lObjectCounts"))[0];
                // The answer object for the right count, from m_slAnswerObjects, clicked at the
                // centre of its hover box.
                Microsoft.Xna.Framework.Rectangle at = (Microsoft.Xna.Framework.Rectangle)Field(((System.Collections.IDictionary)Field(Current(), "m_slAnswerObjects"))[count], "m_MouseHover");
                Click(at.X + at.Width / 2, at.Y + at.Height / 2);           // before the question is open
                Wait(() => State() == "PLAYING");
                // A click before the question opens is not scored.
                Assert.DoesNotContain("Correct", Cues());
                // Level one's second life indicator, held so that its release can be checked.
                object life = ((System.Collections.IList)Field(Current(), "m_lLivesIndicators"))[1];
                Key(count.ToString());
                AssertTheDroppedLifeIsReleased(game, life);                    // the next level has one life
            });
        }
        finally { File.Delete("Games/zzHowMany.xml"); }
    }

    [Fact]
    public void Type9ChecksEachTypedLetterAgainstTheWord()
    {
        // Hints on, stored before the game reads its settings.
        GameConfig.SetCustomSetting("Spelling", "hints", "1");
        Play("Games/Spelling.xml", game =>
        {
            CloseDescription(game);
            Wait(() => State() == "PLAYING");
            string word = (string)Field(Field(Current(), "m_SpellObject"), "m_sText");
            // The right first letter, then q.
            Key(word.Substring(0, 1).ToLower() + " q");
            Wait(() => Cues().Contains("TryAgain"));
            Wait(() => State() == "PLAYING");
            Key(string.Join(" ", word.ToLower().ToCharArray()));
            Wait(() => Cues().Contains("Correct"));
            Wait(() => Stats().Score == 10);
            // Only the single-letter cues: the first letter, Q for the wrong key, then every
            // letter of the word.
            Assert.Equal(new[] { word.Substring(0, 1), "Q" }.Concat(word.Select(c => c.ToString())), Cues().Where(c => c.Length == 1));
        });

        string spelling = File.ReadAllText("Games/Spelling.xml").Replace("\"Spelling\"", "\"zz Two Levels\"");
        // Cuts the first level element, from its two-space indent to the end of "</level>", whose
        // eight characters are added.
        string level = spelling.Substring(spelling.IndexOf("  <level"), spelling.IndexOf("</level>") + 8 - spelling.IndexOf("  <level"));
        // Writes it twice: level 1 moving on after one word, then a copy as level 2 with one life.
        File.WriteAllText("Games/zzTwoLevels.xml", spelling.Replace(level, level.Replace("moveNextLevelIn=\"2\"", "moveNextLevelIn=\"1\"") + level.Replace("level=\"1\" lives=\"2\"", "level=\"2\" lives=\"1\"")));
        try
        {
            Play("Games/zzTwoLevels.xml", game =>
            {
                CloseDescription(game);
                Wait(() => State() == "PLAYING");
                string word = ((string)Field(Field(Current(), "m_SpellObject"), "m_sText")).ToLower();
                // All letters but the last, then q and x held down together, which must still give
                // TryAgain.
                Xdo.Send(Title, "key --delay 200 " + string.Join(" ", word.Substring(0, word.Length - 1).ToCharArray()) + " keydown q keydown x sleep 0.2 keyup q keyup x");   // two wrong letters at once
                Wait(() => Cues().Contains("TryAgain"));
                Wait(() => State() == "PLAYING");
                object life = ((System.Collections.IList)Field(Current(), "m_lLivesIndicators"))[1];
                Key(string.Join(" ", word.ToCharArray()));
                AssertTheDroppedLifeIsReleased(game, life);                    // the next level has one life
            });
        }
        finally { File.Delete("Games/zzTwoLevels.xml"); }
    }

    #endregion

    #region Options and stats

    [Fact]
    public void Type6DifficultySetsTheRoundTimeRestartsAndIsKept()
    {
        Play("Games/FindTheShape.xml", game =>
        {
            CloseDescription(game);
            Key("ctrl+F2");
            FWGuiWindow options = (FWGuiWindow)Gui(game).GetObject("Options");
            Assert.True(options.Visible);
            FWGuiSlider slider = (FWGuiSlider)options.GetObject("Difficulty");
            // Clicking at the slider's right end sets the highest difficulty, 5.
            Click(slider.GlobalBoundary.X + slider.GlobalBoundary.Width - 1, slider.GlobalBoundary.Y + slider.GlobalBoundary.Height / 2);
            Assert.Equal(5f, Field(Current(), "m_fDifficulty"));
            Assert.Equal(5f, Field(Current(), "m_fTimerTime"));           // (5 - 1 + 1) * 5 - 5 * (5 - 1)
            // Kept under FindtheShape, with 3 as the default when nothing is stored.
            Assert.Equal("5", GameConfig.GetCustomSetting("FindtheShape", "difficulty", "3"));
            // Ctrl alone leaves the options open; a letter closes them and the level starts again.
            Key("ctrl");
            Assert.True(options.Visible);
            Key("a");
            Assert.False(options.Visible);
            Wait(() => State() == "STARTLEVEL");
        });
        // A new run must read the kept difficulty back.
        Play("Games/FindTheShape.xml", game => Assert.Equal(5f, Field(Current(), "m_fDifficulty")));
    }

    [Fact]
    public void Type9HintsSwitchTheStatsGroupAndAreKept()
    {
        GameConfig.SetCustomSetting("Spelling", "hints", "1");
        Play("Games/Spelling.xml", game =>
        {
            CloseDescription(game);
            Key("ctrl+F2");
            FWGuiWindow options = (FWGuiWindow)Gui(game).GetObject("Options");
            Assert.True(options.Visible);
            ClickOn(options.GetObject("showHint"));
            AssertColor(255, 255, 160, Pixel(game, options.GetObject("showHint").XPos + 4, options.GetObject("showHint").YPos + 4));   // the hover colour
            Key("a");
            Assert.False(options.Visible);
            // The click on showHint turned hints off, so the stats switched to the HintsOff group.
            Assert.Equal(false, Field(Current(), "m_bShowCheat"));
            Assert.Equal("HintsOff", ((StatsKeeper.GroupRecord)Field(Stats(), "m_GroupRecord")).Name);
        });
        Play("Games/Spelling.xml", game => Assert.Equal(false, Field(Current(), "m_bShowCheat")));
    }

    [Fact]
    public void CtrlF10CyclesTheStatsOverlayAndLeavingWritesTheStatsFiles()
    {
        // The stats files are named after the game, ending in txt or xml.
        string file = GameConfig.MyGamesDir + "/How Many StatsFile.";
        File.Delete(file + "xml");
        Play("Games/HowMany.xml", game =>
        {
            CloseDescription(game);
            int level = Stats().DisplayLevel;
            // Four presses run the display level through four values back to its start: from 2 it
            // goes 3, 0, 1, 2.
            foreach (int next in new[] { 1, 2, 3, 0 }.Select(i => (level + i) % 4))
            {
                Key("ctrl+F10");
                Assert.Equal(next, Stats().DisplayLevel);
            }
        });
        // Both files are written when the game is left.
        Assert.Contains("Group-01", File.ReadAllText(file + "txt"));
        XmlDocument doc = new XmlDocument();
        doc.Load(file + "xml");
        Assert.Equal("How Many", doc.DocumentElement.GetAttribute("name"));
        Assert.Equal("1", ((XmlElement)doc.SelectSingleNode("/game/group[@name='Group-01']")).GetAttribute("numberOfPlays"));
    }

    [Fact]
    public void StatsKeepScoredPlaysAndReadThemBack()
    {
        // A fresh name, so no earlier stats file is read back.
        string name = "Rules" + Guid.NewGuid().ToString("N");
        StatsKeeper stats = new StatsKeeper(new Microsoft.Xna.Framework.Game(), name);
        stats.Initialize();
        stats.AddGroup("G");
        stats.SetCurrentGroupRecord("G");
        StatsKeeper.PlayRecord play = stats.CreateNewPlayRecord();
        stats.Level = 2;
        stats.SetTest("CAT");
        // The 50 seconds of this play come back as the average answer time, 50.00.
        play.UpdateGameTime(new Microsoft.Xna.Framework.GameTime { ElapsedGameTime = TimeSpan.FromSeconds(50) });
        // Counted as the one right answer read back below.
        stats.AddToTest(1, 0);
        stats.Score = 30;
        stats.CreateNewPlayRecord();                                         // a play without points is not kept
        stats.AddGroup("H");                                                 // adding a group keeps the chosen one
        // Dispose writes the stats file.
        stats.Dispose();
        Assert.StartsWith("Last Game", File.ReadAllText(GameConfig.MyGamesDir + "/" + name + " StatsFile.txt"));
        StatsKeeper unused = new StatsKeeper(new Microsoft.Xna.Framework.Game(), name + "Unused");
        unused.Initialize();
        unused.Dispose();                                                    // closed before any group was chosen

        StatsKeeper again = new StatsKeeper(new Microsoft.Xna.Framework.Game(), name);
        again.Initialize();
        // The G group as read back from that file.
        StatsKeeper.GroupRecord group = ((StatsKeeper.GameRecord)Field(again, "m_GameRecord")).m_slGroupRecords["G"];
        Assert.Equal(1, group.NumberOfPlays);
        Assert.Equal(30, group.HighestScore);
        Assert.Equal(1, group.Right);
        Assert.Equal(2, group.HighestLevel);
        Assert.Equal("50.00", group.AvgAnswerTime);
    }

    #endregion
}
