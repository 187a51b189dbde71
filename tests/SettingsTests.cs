/*
 * Checks that both settings stores keep values in XML files: each test reads defaults through the
 * API, changes some values, then loads the saved file directly and compares its attributes. The
 * constructor runs before every test.
 */
using System.IO;
using System.Xml;
using CYNORIA;
using Xunit;

public class SettingsTests
{
    public SettingsTests()
    {
        string installPath = FWSettings.Path;   // as Program.Main: the exe's folder becomes the working folder
    }

    [Fact]
    public void GameConfigLoadsTheDefaultsIntoTheUsersFolderAndSavesChanges()
    {
        // The file is checked before Save is called, so merely reading GameConfig must already
        // have written the defaults there.
        string file = GameConfig.MyGamesDir + "/Configuration.xml";
        Assert.True(File.Exists(file));
        Assert.Equal(800, GameConfig.Windowed.Width);
        Assert.Equal(768, GameConfig.FullScreen.Height);
        Assert.True(GameConfig.BlockProtectOnlyKey("F4"));

        GameConfig.Volume = 0.25f;
        GameConfig.LastGame = "Games/Shapes.xml";
        GameConfig.SetCustomSetting("GC6", "difficulty", "3");
        System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");   // a comma culture writes the same file
        // Under de-DE, 0.25 would print as "0,25", so the check on "0.25" below only passes if
        // Save formats numbers independent of culture; the finally restores the thread's culture
        // for later tests.
        try { GameConfig.Save(); }
        finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }

        XmlDocument doc = new XmlDocument();
        doc.Load(file);
        Assert.Equal("0.25", doc.DocumentElement.GetAttribute("volume"));
        Assert.Equal("Games/Shapes.xml", doc.DocumentElement.GetAttribute("lastGame"));
        Assert.Equal("3", ((XmlElement)doc.SelectSingleNode("//customSetting[@settingName='GC6']")).GetAttribute("difficulty"));
        Assert.Equal("3", GameConfig.GetCustomSetting("GC6", "difficulty", "1"));
    }

    [Fact]
    public void SettingsGiveTheDefaultOnceAndKeepWhatIsSet()
    {
        // The "N" format gives 32 hex digits with no dashes, so the name is new on each run, never
        // in Settings.xml yet, and needs no quoting in the XPath below.
        string name = "test" + System.Guid.NewGuid().ToString("N");
        Assert.Equal("7", FWSettings.GetSetting(name, "value", "7"));
        FWSettings.SetSetting(name, "value", "9");
        Assert.Equal("9", FWSettings.GetSetting(name, "value", "7"));

        XmlDocument doc = new XmlDocument();
        doc.Load(FWSettings.Path + "/XmlFiles/Settings.xml");
        Assert.Equal("9", ((XmlElement)doc.SelectSingleNode("//setting[@name='" + name + "']")).GetAttribute("value"));
    }
}
