/*
 * Checks the engine's rules for expressions, variables, culture-independent number parsing, random
 * ranges, animations, the answer indicator, sound paths, particle emitters, textures, fonts and
 * logging. Most tests build a bare Game, register an FWSystemVariables on it, and drive one
 * component by calling Update with GameTime steps made by Step. Private state is read through
 * GamesTests.Field where no public member exposes it. Sound tests redirect Console output to
 * capture cue lines and restore the console in finally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using CYNORIA.FWAudio;
using CYNORIA.FWTextures;
using CYNORIA;
using Microsoft.Xna.Framework;
using TorvaVel;
using Xunit;

public class RulesTests
{
    public RulesTests()
    {
        // xUnit builds a new instance for each test, so every test here starts with {screenWidth}
        // set to 800.
        new FWSystemVariables(new Game()).SetVar("{screenWidth}", 800);
    }

    [Fact]
    public void AlgebraKeepsPrecedenceBracketsSignsAndVariables()
    {
        // Multiplication binds first: 2*3 is 6, plus 1 is 7, while the brackets on the next line
        // give 3*3 = 9.
        Assert.Equal(7, FWHelper.AlgebraValue("1 + 2 * 3"));
        Assert.Equal(9, FWHelper.AlgebraValue("(1+2)*3"));
        Assert.Equal(2.75, FWHelper.AlgebraValue("(1*2) + (3/4)"));
        // The minus after * is read as the sign of 3, giving -6.
        Assert.Equal(-6, FWHelper.AlgebraValue("2*-3"));
        // 800*0.5 is 400, and 400/2 is 200.
        Assert.Equal(200, FWHelper.AlgebraValue("{screenWidth}*0.5/2"));
        // RND(5,5) can only draw 5, so the sum is always 6.
        Assert.Equal(6, FWHelper.AlgebraValue("RND(5,5)+1"));
        Assert.Equal(0.00002, FWHelper.AlgebraValue("(1/100000)*2"), 10);     // a small bracket is written back without an exponent
        Assert.Contains(Enumerable.Range(0, 5).Select(i => FWHelper.AlgebraValue("RND(0,1000)-RND(0,1000)")), v => v != 0);   // each term draws its own value
    }

    [Fact]
    public void VarTypeTellsConstantsSumsVariablesAndStrings()
    {
        Assert.Equal(6f, new FWVarType("10-4").GetFloat);
        Assert.Equal(800, new FWVarType("{screenWidth}").GetInt);
        Assert.True(new FWVarType("{screenWidth}").IsNumber);
        // Index 1 yields the only parameter inside the brackets, so the first parameter is
        // numbered 1.
        Assert.Equal("5", FWHelper.ParameterFromString(1, "(5)"));
        // GetInt gives 3 for 2.5, so it does not truncate.
        Assert.Equal(3, new FWVarType("2.5").GetInt);
        FWVarType word = new FWVarType("apple");
        // Text that is not a number is kept as written in m_String.
        Assert.False(word.IsNumber);
        Assert.Equal("apple", word.m_String);
    }

    [Fact]
    public void NumbersInTheGameFilesReadAlikeInACommaCulture()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // de-DE uses a comma as its decimal separator, so a culture-bound parse would not read
        // "0.5" as one half; every value below must still come out as in an invariant culture.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Game game = new Game();
            new FWSystemVariables(game).SetVar("{half}", 0.5f);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<frame seconds=\"0.5\" />");
            // Each line parses numbers through a different path: frame seconds inside an
            // animation, a lone frame, the time after the semicolon in a sound path, a plain
            // variable, and an expression that uses a variable.
            Assert.Equal(0.2f, new FWAnimation(game, SoundAndEffectRulesTests.Xml("<animation name=\"a\"><frame id=\"0\" x=\"0\" y=\"0\" width=\"8\" height=\"8\" seconds=\"0.2\" /></animation>")).AnimationTime);
            Assert.Equal(0.5f, new AnimationFrame(new GcGameType1(game, doc, "x"), doc.DocumentElement).DisplaySeconds);
            Assert.Equal(0.5f, new GCSound(game, "Baby/Sounds/Pop;0.5").Time);
            Assert.Equal(2.5f, new FWVarType("2.5").GetFloat);
            // With {half} at 0.5, (0.5+1)*0.5 = 0.75.
            Assert.Equal(0.75, FWHelper.AlgebraValue("({half}+1)*0.5"));
        }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }

    [Fact]
    public void RandomStaysBetweenItsBoundsEvenWhenGivenBackwards()
    {
        // The bounds are given high then low, yet every recalculated value must lie from 2 to 8.
        FWVarType rnd = new FWVarType("RND(8,2)");
        for (int i = 0; i < 50; i++)
        {
            // ReCalculate draws a fresh value on each pass.
            rnd.ReCalculate();
            Assert.InRange(rnd.GetFloat, 2f, 8f);
        }
        // Among 50 draws from -5 to 5 at least one must be negative, so a negative lower bound is
        // honoured.
        Assert.Contains(Enumerable.Range(0, 50).Select(i => FWHelper.IntRandom(-5, 5)), v => v < 0);
    }

    [Fact]
    public void AFrameOfNoSecondsStandsAtItsTarget()
    {
        Game game = new Game();
        new FWSystemVariables(game).SetVar("{screenWidth}", 800);
        XmlDocument doc = new XmlDocument();
        // With zero seconds there is no time to move from start to target, so one Update must put
        // the frame at the target rectangle (100, 50, 10, 10).
        doc.LoadXml("<frame seconds=\"0\"><startPosition x=\"0\" y=\"0\" width=\"10\" height=\"10\" /><targetPosition x=\"100\" y=\"50\" width=\"10\" height=\"10\" /></frame>");
        AnimationFrame frame = new AnimationFrame(new GcGameType1(game, doc, "x"), doc.DocumentElement);
        frame.Update(SoundAndEffectRulesTests.Step(0.1));
        Assert.Equal(new Rectangle(100, 50, 10, 10), frame.Position);
    }

    [Fact]
    public void AnIndicatorBouncesWithoutAJumpAndItsPointsFadeOverTheLastSecond()
    {
        string installPath = FWSettings.Path;
        Game game = new Game();
        new FWSystemVariables(game);
        FWTextureStorage textures = new FWTextureStorage(game);
        typeof(FWTextureStorage).GetMethod("LoadContent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(textures, null);   // as the game's graphics load
        GCAnswerIndicator indicator = new GCAnswerIndicator(game, SoundAndEffectRulesTests.Xml("<answerIndicator emptyImg=\"Textures/Shape\" startPos=\"(40,570)\" />"), 0);
        // The starting bounce angle is read before the update so that the expected Y can be
        // computed from it.
        float bounce = (float)GamesTests.Field(indicator, "m_fBounce");
        indicator.Update(SoundAndEffectRulesTests.Step(60));      // the bounce angle passes 360
        // The Y must be 570 + 2 × sin(start + 360), the value reached by the angle after 360 has
        // been added, checked to two decimals.
        Assert.Equal(570 + 2 * Math.Sin(bounce + 360f), ((Vector2)GamesTests.Field(indicator, "m_v2ActualPos")).Y, 2);

        indicator.ShowPoints(null, Vector2.Zero, 1, Microsoft.Xna.Framework.Graphics.Color.White, "10");
        // 2.5 s plus 0.25 s is 2.75 s, so alpha should be near 255 × 0.25 ≈ 64; the test accepts
        // 60 to 66.
        indicator.Update(SoundAndEffectRulesTests.Step(2.5));
        indicator.Update(SoundAndEffectRulesTests.Step(0.25));
        Assert.InRange(((Microsoft.Xna.Framework.Graphics.Color)GamesTests.Field(indicator, "m_cPointsColor")).A, 60, 66);   // a quarter of the last second left
    }
}

public class SoundAndEffectRulesTests
{
    /// <summary>
    /// Parses a fragment and returns its root element for constructors that take an XmlElement.
    /// </summary>
    internal static XmlElement Xml(string xml)
    {
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    /// <summary>
    /// Only the elapsed time is set; every other GameTime field keeps its default.
    /// </summary>
    internal static GameTime Step(double seconds) { return new GameTime { ElapsedGameTime = TimeSpan.FromSeconds(seconds) }; }

    /// <summary>A game with the audio storage and the shipped sound banks, as GcBaseGame loads them; cues are written to the writer.</summary>
    static FWAudioStorage Audio(Game game, StringWriter cues)
    {
        string installPath = FWSettings.Path;
        // Output is redirected before the engine loads, so the cue lines land in the writer that
        // the caller inspects.
        Console.SetOut(cues);
        new FWSystemVariables(game);
        FWAudioStorage audio = new FWAudioStorage(game);
        audio.LoadAudioEngine(Xml("<audio engine=\"Baby\" file=\"Audio/Baby.xgs\" default=\"Baby/Sounds/Pop\"><wave bank=\"Waves\" file=\"Audio/Baby.xwb\" /><sound bank=\"Sounds\" file=\"Audio/Baby.xsb\" /></audio>"));
        audio.Update(Step(0));
        return audio;
    }

    [Fact]
    public void SoundPathsNameEngineBankAndCueOrFallBackToTheDefault()
    {
        TextWriter console = Console.Out;
        StringWriter cues = new StringWriter();
        try
        {
            FWAudioStorage audio = Audio(new Game(), cues);
            audio.PlaySound("Baby/Sounds/Pop");
            audio.PlaySound("Giggle");
            audio.PlaySound("Baby/Sounds/Pop/Extra");
            audio.StopSound("Baby/Sounds/Pop");
            audio.UnloadAudioEngine("Baby");
            audio.PlaySound("Baby/Sounds/Pop");
        }
        finally { Console.SetOut(console); }
        // A full path plays its cue, and a bare cue name still plays, using the engine and bank of
        // the default path. A path with an extra part plays nothing, and once the engine is
        // unloaded its path plays nothing too, which leaves three lines.
        Assert.Equal("Cue played: Pop|Cue played: Giggle|Cue stopped: Pop|", cues.ToString().Replace(Environment.NewLine, "|"));
    }

    [Theory]
    [InlineData(FWTextureSounds.REPEAT, 3)]
    [InlineData(FWTextureSounds.MUTE, 0)]
    public void AnimationFramesLoopAndPlayTheirSounds(FWTextureSounds sounds, int ticks)
    {
        TextWriter console = Console.Out;
        StringWriter cues = new StringWriter();
        List<int> frames = new List<int>();
        try
        {
            Game game = new Game();
            Audio(game, cues);
            // Frame 0 carries the Tick sound, and loop="0" on frame 1 sends playback back to frame
            // 0.
            FWAnimation anim = new FWAnimation(game, Xml("<animation name=\"a\">"
                + "<frame id=\"0\" x=\"0\" y=\"0\" width=\"8\" height=\"8\" seconds=\"0.1\" sound=\"Baby/Sounds/Tick\" />"
                + "<frame id=\"1\" x=\"8\" y=\"0\" width=\"8\" height=\"8\" seconds=\"0.1\" loop=\"0\" /></animation>"));
            anim.PlaySounds = sounds;
            float seconds = 0;
            int frame = 0;
            for (int i = 0; i < 4; i++)
            {
                // Each 0.15-second step is longer than one 0.1-second frame, so every update moves
                // on by one frame and the loop wraps it, giving 1, 0, 1, 0.
                anim.Update(Step(0.15), ref seconds, ref frame);
                frames.Add(frame);
            }
            // SourceRect returns the x, y, width and height given in that frame's XML.
            Assert.Equal(new Rectangle(8, 0, 8, 8), anim.SourceRect(1));
        }
        finally { Console.SetOut(console); }
        Assert.Equal(new[] { 1, 0, 1, 0 }, frames);
        // Only lines that begin with the Tick cue are counted.
        Assert.Equal(ticks, cues.ToString().Split('\n').Count(l => l.StartsWith("Cue played: Tick")));
    }

    /// <summary>A particle system in a game with its variables and textures, as GcBaseGame has it.</summary>
    static FWParticleSystem Particles()
    {
        string installPath = FWSettings.Path;
        Game game = new Game();
        new FWSystemVariables(game);
        new FWTextureStorage(game);
        // The game stays reachable through the system's Game property, which a later test uses to
        // list its components.
        return new FWParticleSystem(game);
    }

    [Fact]
    public void AnEmitterReEmitsItsParticlesAndTurnsThemOnTime()
    {
        // At 100 per second, a 0.1-second step allows 10 particles, more than maxParticles, so the
        // cap of five fills at once. Each particle lives one second, and its rotation fades toward
        // 90 up to the 0.2-second event.
        FWParticleEmitter emitter = Particles().AddEmitter(Xml("<particleEmitter name=\"e\"><script name=\"s\" texture=\"Textures/Mouse.xml\" particleEmitRate=\"100\" particleLife=\"1\" maxParticles=\"5\">"
            + "<property name=\"rotation\"><event time=\"0.0\" type=\"set\" rotation=\"0\" /><event time=\"0.2\" type=\"fade\" rotation=\"90\" /></property></script></particleEmitter>"));
        emitter.Enable();
        emitter.Update(Step(0.1));                                           // all five are born in one frame
        // The scripts and their particles are private and are read by reflection; the list is kept
        // so that later counts see re-emission.
        System.Collections.IList particles = (System.Collections.IList)GamesTests.Field(((System.Collections.IList)GamesTests.Field(emitter, "m_lScripts"))[0], "m_Particles");
        // Three more steps take each particle well past the 0.2-second event, so the rotation read
        // next should already be held.
        for (int i = 0; i < 3; i++) emitter.Update(Step(0.1));
        float turned = ((FWParticle)particles[0]).m_Rotation;
        for (int i = 0; i < 2; i++) emitter.Update(Step(0.1));
        Assert.True(turned > 0);
        Assert.Equal(turned, ((FWParticle)particles[0]).m_Rotation);   // turns until its event's time, then holds
        // The 0.5-second step brings the particles to the end of their one-second life, and the
        // next step kills them together. The emitter has no emitterLife, so it stays enabled and
        // fills back to five.
        emitter.Update(Step(0.5));
        emitter.Update(Step(0.1));                                           // all die in one frame and are emitted again
        Assert.True(emitter.Enabled);
        Assert.Equal(5, particles.Count);
    }

    [Fact]
    public void AnimTexturesFromAPlainImageTellVisiblePixelsByAlphaAndDispose()
    {
        string file = Path.GetTempFileName();
        using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(2, 1))
        {
            // The left pixel has alpha 100 and the right has alpha 255, so against a threshold of
            // 128 only the right one counts as visible.
            b.SetPixel(0, 0, System.Drawing.Color.FromArgb(100, 255, 255, 255));
            b.SetPixel(1, 0, System.Drawing.Color.FromArgb(255, 0, 0, 0));
            b.Save(file, System.Drawing.Imaging.ImageFormat.Png);
        }
        FWAnimTexture texture = new FWAnimTexture(new Game(), file);
        texture.Texture = Microsoft.Xna.Framework.Graphics.Texture2D.FromFile(null, file);
        Assert.False(texture.IsPointVisible(0, 0, 128));
        Assert.True(texture.IsPointVisible(1, 0, 128));
        texture.Dispose();
    }

    [Fact]
    public void AFontFileThatCannotBeReadFailsToLoad()
    {
        // Any exception type passes, as long as the constructor throws.
        Assert.ThrowsAny<Exception>(() => new CYNORIA.FWText.FWFont(new Game(), "XmlFiles/Missing.xml"));
    }

    [Fact]
    public void AnEmitterStopsAndResetsAtTheEndOfItsLife()
    {
        FWParticleSystem particles = Particles();
        FWParticleEmitter emitter = particles.AddEmitter(Xml("<particleEmitter name=\"e\" emitterLife=\"0.5\"><script name=\"s\" texture=\"Textures/Mouse.xml\" position=\"(100,100)\" particleEmitRate=\"10\" particleLife=\"5\" maxParticles=\"5\" /></particleEmitter>"));
        // The emitter is enabled by its name through the system rather than directly.
        particles.EnableEmitter("e");
        // With emitterLife 0.5, the emitter still runs after 0.3 s. After 0.6 s it has stopped
        // itself, and its age is back to 0.
        emitter.Update(Step(0.3));
        Assert.True(emitter.Enabled);
        emitter.Update(Step(0.3));
        Assert.False(emitter.Enabled);
        Assert.Equal(0f, emitter.EmitterAge);
    }

    [Fact]
    public void ASizeEventChangesOnlyTheSidesItNamesAndANameIsTakenOnce()
    {
        FWParticleSystem particles = Particles();
        // The first event sets both sides to 10. At 0.2 s only X becomes 30, and from 0.4 s Y
        // fades toward 20, so after four 0.1-second steps Y lies between 10 and 20.
        XmlElement xml = Xml("<particleEmitter name=\"e\"><script name=\"s\" texture=\"Textures/Mouse.xml\" particleEmitRate=\"100\" particleLife=\"5\" maxParticles=\"1\">"
            + "<property name=\"size\"><event time=\"0.0\" type=\"set\" size=\"10\" /><event time=\"0.2\" type=\"set\" sizeX=\"30\" /><event time=\"0.4\" type=\"fade\" sizeY=\"20\" /></property></script></particleEmitter>");
        FWParticleEmitter emitter = particles.AddEmitter(xml);
        emitter.Enable();
        for (int i = 0; i < 4; i++) emitter.Update(Step(0.1));
        FWParticle particle = (FWParticle)((System.Collections.IList)GamesTests.Field(((System.Collections.IList)GamesTests.Field(emitter, "m_lScripts"))[0], "m_Particles"))[0];
        Assert.Equal(30f, particle.m_xSize);
        Assert.InRange(particle.m_ySize, 10f, 20f);

        // A second emitter with a name already in use is refused with null and adds no component
        // to the game.
        Assert.Null(particles.AddEmitter(xml));
        Assert.Single(GamesTests.Components(particles.Game).OfType<FWParticleEmitter>());
    }

    [Fact]
    public void LogLinesOutsideAnyFunctionAreWritten()
    {
        int id = 0;
        Exception error = null;
        // Logging runs on its own thread, outside any test frame. An exception is recorded and
        // checked after Join rather than escaping that thread.
        Thread thread = new Thread(() =>
        {
            id = FWDebug.ProcessID;
            try
            {
                FWDebug.WriteLine("first line");
                FWDebug.Write("second");
                FWDebug.WriteEndLine();
                FWDebug.WriteLine(true, "third line");
            }
            catch (Exception e) { error = e; }
        });
        thread.Start();
        thread.Join();
        Assert.Null(error);
        // The log file name ends with the id read on the logging thread, and Single requires
        // exactly one such file.
        string log = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/Selnenia Entertainment/My Ivy League Baby/Logs", "Log_*_" + id + ".rtf").Single();
        string text;
        // FileShare.ReadWrite lets the file open even while another handle still has it open for
        // writing.
        using (FileStream f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            text = new StreamReader(f).ReadToEnd();
        // Lines ended by WriteLine or WriteEndLine must carry the RTF paragraph mark \par, while
        // the Write part is checked only for its text.
        Assert.Contains("first line\\par", text);
        Assert.Contains("second", text);
        Assert.Contains("third line\\par", text);
    }
}
