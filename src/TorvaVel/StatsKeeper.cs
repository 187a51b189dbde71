/*
 * Keeps learning-game statistics in three levels (a game holds named groups, a group holds plays,
 * a play holds named tests) and draws them on screen as a debug overlay. Initialize loads the game
 * record from an XML file, and Dispose writes it back as XML plus a plain-text summary. During
 * play the caller picks a group, starts a play record, opens tests and reports right/wrong counts;
 * each call updates the play and its group together. Update adds frame time to the current play,
 * and Draw shows one to three blocks of figures depending on a display level that Ctrl+F10 cycles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using System.Xml;
using System.IO;

namespace TorvaVel
{
    /// <summary>
    /// Holds the current game, group and play records in its own fields, and forwards gameplay
    /// calls to them. The calls must come in order: Initialize, then SetCurrentGroupRecord, then
    /// CreateNewPlayRecord, and only then SetTest, AddToTest, Score or Level.
    /// </summary>
    public class StatsKeeper : DrawableGameComponent
    {
        #region Subclass GameRecord
        /// <summary>
        /// Top of the hierarchy, holding every group of one game keyed by group name, plus the
        /// group that was selected last.
        /// </summary>
        public class GameRecord
        {
            #region Variables
            public string Name;
            public int NumberOfPlays;
            public DateTime LastPlayed;
            /// <summary>
            /// The group most recently chosen by CreateGroup; PrintToFile reads the "last game"
            /// from it.
            /// </summary>
            public GroupRecord m_GroupRecord;
            public SortedList<string, GroupRecord> m_slGroupRecords;
            #endregion

            #region Constructors
            public GameRecord()
            {
                m_slGroupRecords = new SortedList<string, GroupRecord>();
            }
            #endregion

            #region Methods
            /// <summary>
            /// Reads the root element's name and lastPlayed attributes, then builds one GroupRecord
            /// per child "group" element. The game's play count and last-played date are rebuilt
            /// from the groups, not read from the file: NumberOfPlays adds up each group's kept
            /// plays, and LastPlayed keeps whichever is later, the root attribute or any group
            /// date.
            /// </summary>
            public void LoadXml(string sFileName)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(sFileName);

                XmlElement xmlGame = xmlDoc.DocumentElement;

                if (xmlGame.HasAttribute("name"))
                {
                    Name = xmlGame.GetAttribute("name");
                }
                // An empty lastPlayed means the date was never set (SaveXml writes it that way),
                // so parsing is skipped and LastPlayed stays at its default.
                if (xmlGame.GetAttribute("lastPlayed") != String.Empty)
                {
                    LastPlayed = DateTime.Parse(xmlGame.GetAttribute("lastPlayed"));
                }

                XmlNodeList xmlGroups = xmlGame.SelectNodes("group");

                foreach (XmlNode xmlGroup in xmlGroups)
                {
                    XmlElement root = (XmlElement)xmlGroup;
                    GroupRecord group = new GroupRecord(root);

                    NumberOfPlays += group.NumberOfPlays;
                    if (group.LastPlayed > LastPlayed)
                    {
                        LastPlayed = group.LastPlayed;
                    }
                    // SortedList.Add throws on a duplicate key, so two group elements with the
                    // same name make loading fail.
                    m_slGroupRecords.Add(root.GetAttribute("name"), group);
                }
            }

            /// <summary>
            /// Writes a UTF-8 XML declaration and a "game" root holding the name, play count and
            /// last-played date, followed by each group's element in sorted key order. It replaces
            /// the file that LoadXml reads back.
            /// </summary>
            public void SaveXml(string sFileName)
            {
                XmlDocument xmlDoc = new XmlDocument();

                XmlDeclaration xmldecl = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", String.Empty);
                xmlDoc.AppendChild(xmldecl);

                XmlElement xmlGame = xmlDoc.CreateElement("game");
                xmlGame.SetAttribute("name", Name);
                xmlGame.SetAttribute("numberOfPlays", NumberOfPlays.ToString());
                // A DateTime still at its default has Year 1. That case is written as an empty
                // attribute, which LoadXml then skips.
                if (LastPlayed.Year != 1)
                {
                    xmlGame.SetAttribute("lastPlayed", LastPlayed.ToString("yyyy/MM/dd HH:mm:ss"));
                }
                else
                {
                    xmlGame.SetAttribute("lastPlayed", String.Empty);
                }

                foreach (string s in m_slGroupRecords.Keys)
                {
                    XmlElement xmlGroup = m_slGroupRecords[s].GetXml(xmlDoc);
                    xmlGame.AppendChild(xmlGroup);
                }

                xmlDoc.AppendChild(xmlGame);

                xmlDoc.Save(sFileName);
            }

            /// <summary>
            /// Writes a text report: the current play under "Last Game", then a block of totals for
            /// each group. Nothing is written, and no file is created, unless a current group with
            /// a current play exists.
            /// </summary>
            public void PrintToFile(string sFileName)
            {
                if (m_GroupRecord != null && m_GroupRecord.m_PlayRecord != null)
                {
                    StreamWriter sw = new StreamWriter(sFileName);
                    sw.WriteLine("Last Game");
                    sw.WriteLine("-----------------------------------------");
                    m_GroupRecord.m_PlayRecord.PrintToFile(sw);

                    foreach (GroupRecord group in m_slGroupRecords.Values)
                    {
                        sw.WriteLine();
                        sw.WriteLine(group.Name);
                        sw.WriteLine("-----------------------------------------");
                        group.PrintToFile(sw);
                    }

                    sw.Close();
                }
            }

            /// <summary>
            /// Returns the group with this name, creating and storing an empty one if needed, and
            /// in both cases makes it the current group (m_GroupRecord). Calling it twice with the
            /// same name returns the same instance.
            /// </summary>
            public GroupRecord CreateGroup(string name)
            {
                if (!m_slGroupRecords.ContainsKey(name))
                {
                    m_GroupRecord = new GroupRecord();
                    m_GroupRecord.Name = name;
                    m_slGroupRecords.Add(name, m_GroupRecord);
                }
                else
                {
                    m_GroupRecord = m_slGroupRecords[name];
                }

                return m_GroupRecord;
            }
            #endregion
        }
        #endregion

        #region Subclass GroupRecord
        /// <summary>
        /// Totals for one named group: right and wrong counts, summed answer time, best score and
        /// level, and its play records. The ratio and average strings are cached, and only the
        /// constructor and UpdateTest recompute them.
        /// </summary>
        public class GroupRecord
        {
            #region Variables
            /// <summary>
            /// The field initialisers run before either constructor, so counts start at zero and
            /// the strings read "0/0" and "0.00".
            /// </summary>
            public TimeSpan GameTime = TimeSpan.Zero;
            public TimeSpan AnswerTime;
            public bool InTest = false;
            public int Right = 0;
            public int Wrong = 0;
            public string Name;
            public DateTime LastPlayed;
            public PlayRecord m_PlayRecord;
            /// <summary>
            /// Kept protected, so callers add plays only through AddPlayRecord, which keeps
            /// NumberOfPlays and the current play in step.
            /// </summary>
            protected List<PlayRecord> m_lPlayRecords;
            public int NumberOfPlays;
            public int HighestScore;
            public int HighestLevel;

            public string RightWrongRatio
            {
                get { return m_sRightWrongRatio; }
            }



            public string AvgAnswerTime
            {
                get { return m_sAvgAnswerTime; }
            }
            protected string m_sRightWrongRatio = "0/0";
            protected string m_sAvgAnswerTime = "0.00";

            #endregion

            #region Constructors
            public GroupRecord()
            {
                m_lPlayRecords = new List<PlayRecord>();
            }

            /// <summary>
            /// Rebuilds a group from its XML element by reloading each "play" child. Plays with a
            /// score of zero or less are dropped completely, so they add nothing to the totals and
            /// are not kept or saved again. The last kept play becomes the current play.
            /// </summary>
            public GroupRecord(XmlElement xml)
            {
                m_lPlayRecords = new List<PlayRecord>();

                if (xml.HasAttribute("name"))
                {
                    Name = xml.GetAttribute("name");
                }

                XmlNodeList xmlPlays = xml.SelectNodes("play");

                foreach (XmlNode xmlPlay in xmlPlays)
                {
                    XmlElement root = (XmlElement)xmlPlay;
                    PlayRecord play = new PlayRecord(root);

                    // Example: plays scoring 0, 120 and 80 leave two stored plays, HighestScore
                    // 120, and NumberOfPlays 2 once the loop ends.
                    if (play.Score > 0)
                    {
                        if (play.PlayDate > LastPlayed)
                        {
                            LastPlayed = play.PlayDate;
                        }
                        Right += play.Right;
                        Wrong += play.Wrong;
                        AnswerTime += play.AnswerTime;
                        if (play.Score > HighestScore)
                        {
                            HighestScore = play.Score;
                        }
                        if (play.Level > HighestLevel)
                        {
                            HighestLevel = play.Level;
                        }
                        m_lPlayRecords.Add(play);
                        m_PlayRecord = play;
                    }

                }

                {
                    float f;
                    if (Wrong > 0)
                    {
                        f = (float)Right / (float)Wrong;
                        m_sRightWrongRatio = f.ToString() + "/1";
                    }
                    else
                    {
                        m_sRightWrongRatio = Right.ToString() + "/0";
                    }
                    if (Right > 0)
                    {
                        f = (float)AnswerTime.TotalSeconds / (float)Right;
                        m_sAvgAnswerTime = f.ToString("0.00");
                    }
                    // NumberOfPlays is taken from the kept plays, not from the saved numberOfPlays
                    // attribute.
                    NumberOfPlays = m_lPlayRecords.Count;
                }
            }
            #endregion

            /// <summary>
            /// Builds the "group" element inside the caller's document, so it can be appended
            /// there. Like the loader, it leaves out plays whose score is not above zero.
            /// </summary>
            public XmlElement GetXml(XmlDocument xmlDoc)
            {
                XmlElement xmlGroup = xmlDoc.CreateElement("group");

                xmlGroup.SetAttribute("name", Name);
                xmlGroup.SetAttribute("numberOfPlays", NumberOfPlays.ToString());
                xmlGroup.SetAttribute("highestScore", HighestScore.ToString());
                xmlGroup.SetAttribute("highestLevel", HighestLevel.ToString());
                if (LastPlayed.Year != 1)
                {
                    xmlGroup.SetAttribute("lastPlayed", LastPlayed.ToString("yyyy/MM/dd HH:mm:ss"));
                }
                else
                {
                    xmlGroup.SetAttribute("lastPlayed", String.Empty);
                }

                foreach (PlayRecord p in m_lPlayRecords)
                {
                    if (p.Score > 0)
                    {
                        XmlElement xmlPlay = p.GetXml(xmlDoc);
                        xmlGroup.AppendChild(xmlPlay);
                    }
                }

                return xmlGroup;
            }

            /// <summary>
            /// Writes the group block of the text report. It uses the cached ratio and average
            /// strings, so it shows the values from the last recompute.
            /// </summary>
            public void PrintToFile(StreamWriter sw)
            {
                sw.WriteLine("   Last Play Date : " + LastPlayed.ToString("yyyy/MM/dd HH:mm:ss"));
                sw.WriteLine("  Number of Plays : " + NumberOfPlays.ToString("#,0"));
                sw.WriteLine("    Highest Level : " + HighestLevel.ToString("#,0"));
                sw.WriteLine("    Highest Score : " + HighestScore.ToString("#,0"));
                sw.WriteLine("Right/Wrong Ratio : " + m_sRightWrongRatio);
                sw.WriteLine("  Avg Answer Time : " + m_sAvgAnswerTime);
            }

            /// <summary>
            /// Starts a new play in this group. It counts the play, stamps LastPlayed with the
            /// current time, makes the play current and tags it with the group name. UpdateTest and
            /// StatsKeeper's Score and Level setters need this to have been called first.
            /// </summary>
            public PlayRecord AddPlayRecord()
            {
                NumberOfPlays++;
                LastPlayed = DateTime.Now;
                m_PlayRecord = new PlayRecord();
                m_PlayRecord.Group = Name;
                m_lPlayRecords.Add(m_PlayRecord);

                return m_PlayRecord;
            }

            /// <summary>
            /// Adds one answer result to both the group and its current play. The play must already
            /// have an open test from SetTest. The group's ratio is recomputed right away.
            /// </summary>
            public void UpdateTest(int right, int wrong)
            {
                this.Right += right;
                this.Wrong += wrong;

                if (Wrong > 0)
                {
                    float f = (float)Right / (float)Wrong;
                    m_sRightWrongRatio = f.ToString() + "/1";
                }
                else
                {
                    m_sRightWrongRatio = Right.ToString() + "/0";
                }

                // This must come before the answer-time step below: a right answer is what closes
                // the play's timed test, and the time then read from LastAnswerTime is the one
                // that play just added to its own total.
                m_PlayRecord.UpdateTest(right, wrong);

                // Answer time is only added on a right answer, so the average is seconds per right
                // answer. Time spent on wrong tries stays in the same running interval until a
                // right answer closes it.
                if (right > 0)
                {
                    AnswerTime += m_PlayRecord.LastAnswerTime;
                    float f = (float)AnswerTime.TotalSeconds / (float)Right;
                    m_sAvgAnswerTime = f.ToString("0.00");
                }
            }

        }
        #endregion

        #region Subclass PlayRecord
        /// <summary>
        /// A single play session. It holds total game time, answer time, score, level, per-test
        /// right/wrong counts keyed by test name, and free-form name/value pairs shown in the
        /// overlay.
        /// </summary>
        public class PlayRecord
        {
            #region Variables
            public TimeSpan GameTime;
            public TimeSpan AnswerTime;
            public DateTime PlayDate = DateTime.Now;
            public bool InTest = false;
            public int Right = 0;
            public int Wrong = 0;
            public string Group;
            public int Score;
            /// <summary>
            /// Not used anywhere in this class.
            /// </summary>
            public string MissedOn;
            /// <summary>
            /// The time spent on the test that is currently open. SetTest resets it to zero, and
            /// UpdateGameTime adds to it only while InTest is true.
            /// </summary>
            public TimeSpan LastAnswerTime;
            public int Level;
            public SortedList<string, TestClass> m_slTests;
            public SortedList<string, string> m_slOther;
            /// <summary>
            /// The open test, set by SetTest; UpdateTest changes its counts and TestName shows its
            /// name.
            /// </summary>
            protected TestClass m_Test;

            public int TestsCount
            {
                get { return m_slTests.Count; }
            }
            
            /// <summary>
            /// Shows "None" whenever no test is open, including right after a right answer has
            /// closed the test.
            /// </summary>
            public string TestName
            {
                get
                {
                    if (InTest && m_Test != null)
                    {
                        return m_Test.Name;
                    }
                    else
                    {
                        return "None";
                    }
                }
            }

            public string RightWrongRatio
            {
                get { return m_sRightWrongRatio; }
            }



            public string AvgAnswerTime
            {
                get { return m_sAvgAnswerTime; }
            }
            protected string m_sRightWrongRatio = "0/0";
            protected string m_sAvgAnswerTime = "0.00";
            #endregion

            #region Constructors
            public PlayRecord()
            {
                m_slTests = new SortedList<string, TestClass>();
                m_slOther = new SortedList<string, string>();
            }

            /// <summary>
            /// Rebuilds a play from its element's attributes. Known attribute names fill the
            /// matching fields, and every other attribute becomes a test entry keyed by that
            /// attribute name. Each test's two counts are also added to the play's Right and Wrong
            /// totals.
            /// </summary>
            public PlayRecord(XmlElement xml)
            {
                m_slTests = new SortedList<string, TestClass>();
                m_slOther = new SortedList<string, string>();

                // Any attribute that is missing keeps its default: PlayDate stays at the creation
                // time and Score at zero, which makes the group loader drop the play.
                for (int i = 0; i < xml.Attributes.Count; i++)
                {
                    switch (xml.Attributes[i].Name)
                    {
                        case "score":
                            {
                                Score = Convert.ToInt32(xml.GetAttribute("score"));
                                break;
                            }
                        case "dateTime":
                            {
                                PlayDate = DateTime.Parse(xml.GetAttribute("dateTime"));
                                break;
                            }
                        case "gameTime":
                            {
                                GameTime = TimeSpan.Parse(xml.GetAttribute("gameTime"));
                                break;
                            }
                        case "thinkTime":
                            {
                                AnswerTime = TimeSpan.Parse(xml.GetAttribute("thinkTime"));
                                break;
                            }
                        case "level":
                            {
                                Level = Convert.ToInt32(xml.GetAttribute("level"));
                                break;
                            }
                        default:
                            {
                                TestClass t = new TestClass();
                                // The value is in the "(right,wrong)" form written by
                                // TestClass.Output. The helper pulls out the first and second
                                // parameter. Tests loaded this way keep no Name.
                                t.Right = Convert.ToInt32(CYNORIA.FWHelper.ParameterFromString(1, xml.Attributes[i].Value));
                                t.Wrong = Convert.ToInt32(CYNORIA.FWHelper.ParameterFromString(2, xml.Attributes[i].Value));
                                Right += t.Right;
                                Wrong += t.Wrong;

                                m_slTests.Add(xml.Attributes[i].Name, t);
                                break;
                            }
                    }
                }

                // Each "customValue" child becomes a name/value pair; a repeated name makes Add
                // throw.
                XmlNodeList xmList = xml.SelectNodes("customValue");

                foreach (XmlNode xm in xmList)
                {
                    XmlElement e = (XmlElement)xm;
                    m_slOther.Add(e.GetAttribute("name"), e.GetAttribute("value"));
                }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Adds a value or overwrites an existing one, so repeated calls with the same name
            /// keep one entry holding the latest value.
            /// </summary>
            public void SetCustomSetting(string sName, string sValue)
            {
                if (!m_slOther.ContainsKey(sName))
                {
                    m_slOther.Add(sName, sValue);
                }
                else
                {
                    m_slOther[sName] = sValue;
                }
            }

            /// <summary>
            /// Called once per frame from StatsKeeper.Update. Elapsed frame time always goes into
            /// GameTime, but into LastAnswerTime only while a test is open.
            /// </summary>
            public void UpdateGameTime(GameTime gameTime)
            {
                GameTime += new TimeSpan(gameTime.ElapsedGameTime.Ticks);

                if (InTest)
                {
                    LastAnswerTime += new TimeSpan(gameTime.ElapsedGameTime.Ticks);
                }
            }

            /// <summary>
            /// Writes the play as a "play" element. Times are written as hh:mm:ss, so fractions of
            /// a second are not saved. Each test becomes an attribute named after the test, and
            /// each custom value becomes a child element; the constructor above reads both back.
            /// </summary>
            public XmlElement GetXml(XmlDocument xmlDoc)
            {
                XmlElement xmlRoot = xmlDoc.CreateElement("play");
                xmlRoot.SetAttribute("dateTime", PlayDate.ToString("yyyy/MM/dd HH:mm:ss"));
                xmlRoot.SetAttribute("gameTime", GameTime.Hours.ToString("00") + ":" +
                                                    GameTime.Minutes.ToString("00") + ":" +
                                                    GameTime.Seconds.ToString("00"));
                xmlRoot.SetAttribute("thinkTime", AnswerTime.Hours.ToString("00") + ":" +
                                                   AnswerTime.Minutes.ToString("00") + ":" +
                                                   AnswerTime.Seconds.ToString("00"));
                xmlRoot.SetAttribute("score", Score.ToString());
                xmlRoot.SetAttribute("level", Level.ToString());

                foreach (string s in m_slTests.Keys)
                {
                    xmlRoot.SetAttribute(s, m_slTests[s].Output());
                }

                foreach (string s in m_slOther.Keys)
                {
                    XmlElement xmlOther = xmlDoc.CreateElement("customValue");
                    xmlOther.SetAttribute("name", s);
                    xmlOther.SetAttribute("value", m_slOther[s]);
                    xmlRoot.AppendChild(xmlOther);
                }

                return xmlRoot;
            }

            public void PrintToFile(StreamWriter sw)
            {
                sw.WriteLine("        Play Date : " + PlayDate.ToString("yyyy/MM/dd HH:mm:ss"));
                sw.WriteLine("            Group : " + Group);
                sw.WriteLine("            Level : " + Level.ToString("#,0"));
                sw.WriteLine("            Score : " + Score.ToString("#,0"));
                sw.WriteLine("Right/Wrong Ratio : " + m_sRightWrongRatio);
                sw.WriteLine("  Avg Answer Time : " + m_sAvgAnswerTime);
            }

            /// <summary>
            /// Opens the named test, creating it on first use, and starts answer timing from zero.
            /// Calling it again with the same name reuses the counts already gathered for that
            /// test.
            /// </summary>
            public void SetTest(string sName)
            {
                if (!m_slTests.ContainsKey(sName))
                {
                    m_slTests.Add(sName, new TestClass());
                    m_slTests[sName].Name = sName;
                }

                m_Test = m_slTests[sName];
                InTest = true;
                LastAnswerTime = TimeSpan.Zero;
            }

            /// <summary>
            /// Adds a result to the open test and to the play totals. It throws if SetTest was
            /// never called, because m_Test is then null.
            /// </summary>
            public void UpdateTest(int right, int wrong)
            {
                m_Test.Right += right;
                m_Test.Wrong += wrong;
                this.Right += right;
                this.Wrong += wrong;

                // Same ratio format as the group: for example, Right 3 and Wrong 4 give "0.75/1".
                if (Wrong > 0)
                {
                    float f = (float)Right / (float)Wrong;
                    m_sRightWrongRatio = f.ToString() + "/1";
                }
                else
                {
                    m_sRightWrongRatio = Right.ToString() + "/0";
                }


                // A right answer closes the test: timing stops and the interval is added to
                // AnswerTime. Example: a wrong answer at 2 s and a right one 3 s later add 5 s.
                if (right > 0)
                {
                    InTest = false;
                    AnswerTime += LastAnswerTime;
                    float f = (float)AnswerTime.TotalSeconds / (float)Right;
                    m_sAvgAnswerTime = f.ToString("0.00");
                }
            }
            #endregion
        }
        #endregion
                
        #region Subclass TestClass
        /// <summary>
        /// Per-test right and wrong counts; Output gives the "(right,wrong)" text that is saved as
        /// an attribute value.
        /// </summary>
        public class TestClass
        {
            #region Variables
            public string Name;
            public int Right;
            public int Wrong;
            #endregion

            #region Methods
            public string Output()
            {
                return "(" + Right.ToString() + "," + Wrong.ToString() + ")";
            }
            #endregion
        }
        #endregion
        #region Variables
        /// <summary>
        /// Asset name passed to LoadFont in LoadContent and used in every DrawText call, so the
        /// font must be loaded under this same name.
        /// </summary>
        protected const string FONT = "Fonts/CourierNew10";
        /// <summary>
        /// Overlay detail from 0 to 3: 0 draws nothing, 1 shows the current play, 2 adds its
        /// totals, and 3 adds the group block.
        /// </summary>
        protected int iDisplayLevel = 0;
        protected string m_sName;
        protected CYNORIA.FWText.IFWText m_Text;
        protected CYNORIA.FWInput.IFWInput m_Input;
        protected SpriteBatch m_SpriteBatch;

        /// <summary>
        /// Only Y changes; Draw resets it to m_fStartLine each frame and then moves down one line
        /// per row.
        /// </summary>
        protected Vector2 m_v2StartPos = new Vector2(0, 20);
        protected float m_fLineHeight = 12;
        protected float m_fStartLine = 20;
        protected Color m_Color = Color.Yellow;


        /// <summary>
        /// Label width used by TitleString. It grows to fit the longest custom-setting name so the
        /// values line up, and it never shrinks.
        /// </summary>
        protected int m_iStringLength = 12;

        protected GameRecord m_GameRecord;
        protected GroupRecord m_GroupRecord;
        protected PlayRecord m_PlayRecord;
        protected string m_sFileName;

        #endregion

        #region Properties
        public int DisplayLevel
        {
            get { return iDisplayLevel; }
            set { iDisplayLevel = value; }
        }



        public string Name
        {
            get { return m_sName; }
        }



        /// <summary>
        /// The getter returns 0 when no play has started. The setter needs both a current play and
        /// a current group, and it raises the group's HighestScore as a running maximum without
        /// ever lowering it.
        /// </summary>
        public int Score
        {
            get
            {
                if (m_PlayRecord != null)
                {
                    return m_PlayRecord.Score;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                m_PlayRecord.Score = value;

                if (m_PlayRecord.Score > m_GroupRecord.HighestScore)
                {
                    m_GroupRecord.HighestScore = m_PlayRecord.Score;
                }

            }
        }



        /// <summary>
        /// Works like Score: reading is safe before a play starts, and setting raises the group's
        /// HighestLevel when it is exceeded.
        /// </summary>
        public int Level
        {
            get
            {
                if (m_PlayRecord != null)
                {
                    return m_PlayRecord.Level;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                m_PlayRecord.Level = value;

                if (m_PlayRecord.Level > m_GroupRecord.HighestLevel)
                {
                    m_GroupRecord.HighestLevel = m_PlayRecord.Level;
                }
            }
        }



        public float StartLine
        {
            get { return m_fStartLine; }
            set { m_fStartLine = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Looks up the text and input services, so they must be registered in Game.Services before
        /// this is built. The component adds itself to Game.Components, so the game runs
        /// Initialize, Update and Draw on it. Visible starts false, so the game skips Draw until a
        /// caller makes it visible.
        /// </summary>
        public StatsKeeper(Game game, string name)
            : base(game)
        {
            m_sName = name;
            m_Text = (CYNORIA.FWText.IFWText)base.Game.Services.GetService(typeof(CYNORIA.FWText.IFWText));
            m_Input = (CYNORIA.FWInput.IFWInput)base.Game.Services.GetService(typeof(CYNORIA.FWInput.IFWInput));

            Visible = false;

            Game.Components.Add(this);

        }
        #endregion

        #region Methods
        /// <summary>
        /// Chooses the group that later play records and test results go to; the group is created
        /// if it is new. Initialize must have run, so that the game record exists.
        /// </summary>
        public void SetCurrentGroupRecord(string sGroup)
        {
            m_GroupRecord = m_GameRecord.CreateGroup(sGroup);
        }

        public void SetTest(string sName)
        {
            m_PlayRecord.SetTest(sName);
        }

        /// <summary>
        /// Also widens the overlay labels when the name is longer than the current width, so the
        /// Draw column stays aligned.
        /// </summary>
        public void SetCustomSetting(string sName, string sValue)
        {
            m_PlayRecord.SetCustomSetting(sName, sValue);
            if (sName.Length > m_iStringLength) { m_iStringLength = sName.Length; }
        }

        /// <summary>
        /// Goes through the group rather than the play, so the group totals and the current play
        /// both get the result.
        /// </summary>
        public void AddToTest(int right, int wrong)
        {
            m_GroupRecord.UpdateTest(right, wrong);
        }

        /// <summary>
        /// Starts a play in the current group and also updates the game-level date and count. The
        /// play count is tracked at game level and in the group as well, through AddPlayRecord.
        /// </summary>
        public PlayRecord CreateNewPlayRecord()
        {
            m_PlayRecord = m_GroupRecord.AddPlayRecord();
            m_GameRecord.LastPlayed = DateTime.Now;
            m_GameRecord.NumberOfPlays++;

            return m_PlayRecord;
        }

        /// <summary>
        /// Registers a group without changing which group is current. CreateGroup would switch the
        /// game record's current group, so the previous one is put back afterwards. StatsKeeper's
        /// own m_GroupRecord is not touched.
        /// </summary>
        public void AddGroup(string sGroup)
        {
            GroupRecord current = m_GameRecord.m_GroupRecord;
            m_GameRecord.CreateGroup(sGroup);
            m_GameRecord.m_GroupRecord = current;
        }

        /// <summary>
        /// Builds a base path in the user's local application-data folder from a fixed subfolder
        /// and the component name, ending in a dot. Load and save add "xml", and the report adds
        /// "txt". With no saved file, the record starts empty and takes the component's name.
        /// </summary>
        public override void Initialize()
        {
            m_sFileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            m_sFileName += "/Selnenia Entertainment/My Ivy League Baby/"+Name+" StatsFile.";

            m_GameRecord = new GameRecord();

            if (File.Exists(m_sFileName + "xml"))
            {
                m_GameRecord.LoadXml(m_sFileName + "xml");
            }
            else
            {
                m_GameRecord.Name = Name;
            }



            base.Initialize();

        }

        /// <summary>
        /// Saving runs only on an explicit dispose, not from a finalizer. The XML is written first,
        /// then the text report; the report is only written when a current group and play exist.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_GameRecord.SaveXml(m_sFileName + "xml");
                m_GameRecord.PrintToFile(m_sFileName + "txt");
            }

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            m_SpriteBatch = new SpriteBatch(GraphicsDevice);
            m_Text.LoadFont(FONT);
            base.LoadContent();
        }

        /// <summary>
        /// Game time accrues only after CreateNewPlayRecord has set a play. Each Ctrl+F10 press
        /// steps the display level 0, 1, 2, 3 and then back to 0.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (m_PlayRecord != null)
            {
                m_PlayRecord.UpdateGameTime(gameTime);
            }

            if (m_Input.KeyPressed(Keys.F10) && CYNORIA.FWInput.FWInput.IsCtrlDown)
            {
                iDisplayLevel++;
                if (iDisplayLevel > 3)
                {
                    iDisplayLevel = 0;
                }
            }


            base.Update(gameTime);
        }

        /// <summary>
        /// Right-aligns the label to m_iStringLength. For example, with width 12, "Test" becomes
        /// eight spaces followed by "Test : ".
        /// </summary>
        protected string TitleString(string sValue)
        {
            return string.Format("{0," + m_iStringLength.ToString() + "} : ", sValue);
        }

        /// <summary>
        /// Fixed 20-character label column for the level 2 and 3 blocks, so it does not depend on
        /// custom-setting names.
        /// </summary>
        protected string TitleString2(string sValue)
        {
            return string.Format("{0,20} : ", sValue);
        }

        /// <summary>
        /// Draws nothing at display level 0. Each row first moves Y down one line, so with the
        /// defaults the first row sits at 32. Levels 1 and 2 need a current play. The group block
        /// at level 3 needs only a current group, so it can appear before any play starts.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (iDisplayLevel >= 1)
            {
                m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                m_v2StartPos.Y = m_fStartLine;

                if (m_PlayRecord != null)
                {
                    #region level 1
                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, TitleString("Game Time") +
                        string.Format(
                        "{0:00}:{1:00}:{2:00}",
                        m_PlayRecord.GameTime.Hours,
                        m_PlayRecord.GameTime.Minutes,
                        m_PlayRecord.GameTime.Seconds),
                        m_v2StartPos, m_Color);

                    // Custom values are listed in sorted name order, one row each, between the
                    // game time and the test name.
                    if (m_PlayRecord.m_slOther.Count > 0)
                    {
                        foreach (string s in m_PlayRecord.m_slOther.Keys)
                        {
                            m_v2StartPos.Y += m_fLineHeight;
                            m_Text.DrawText(m_SpriteBatch, FONT, TitleString(s) + m_PlayRecord.m_slOther[s],
                                m_v2StartPos, m_Color);
                        }
                    }

                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, TitleString("Test") + m_PlayRecord.TestName, m_v2StartPos, m_Color);

                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, TitleString("Answer Time") + m_PlayRecord.LastAnswerTime.TotalSeconds.ToString("0.00"), m_v2StartPos, m_Color);
                    #endregion
                    #region level 2
                    if (iDisplayLevel >= 2)
                    {
                        // The double step leaves a blank row before the heading; the level 3 block
                        // does the same.
                        m_v2StartPos.Y += m_fLineHeight;
                        m_v2StartPos.Y += m_fLineHeight;
                        m_Text.DrawText(m_SpriteBatch, FONT, "Current Game", m_v2StartPos, m_Color);
                        m_v2StartPos.Y += m_fLineHeight;
                        m_Text.DrawText(m_SpriteBatch, FONT, "-----------------------------------------", m_v2StartPos, m_Color);
                        m_v2StartPos.Y += m_fLineHeight;
                        m_Text.DrawText(m_SpriteBatch, FONT, TitleString2("Level") + m_PlayRecord.Level.ToString("#,0"), m_v2StartPos, m_Color);
                        m_v2StartPos.Y += m_fLineHeight;
                        m_Text.DrawText(m_SpriteBatch, FONT, TitleString2("Score") + m_PlayRecord.Score.ToString("#,0"), m_v2StartPos, m_Color);
                        m_v2StartPos.Y += m_fLineHeight;
                        m_Text.DrawText(m_SpriteBatch, FONT, TitleString2("Right/Wrong Ratio") + m_PlayRecord.RightWrongRatio, m_v2StartPos, m_Color);
                        m_v2StartPos.Y += m_fLineHeight;
                        m_Text.DrawText(m_SpriteBatch, FONT, TitleString2("Avg Answer Time") + m_PlayRecord.AvgAnswerTime, m_v2StartPos, m_Color);

                    }
                    #endregion
                }

                #region Level 3

                if (iDisplayLevel >= 3 && m_GroupRecord != null)
                {
                    m_v2StartPos.Y += m_fLineHeight;
                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, m_GroupRecord.Name, m_v2StartPos, m_Color);
                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, "-----------------------------------------", m_v2StartPos, m_Color);
                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, TitleString2("Total Games") + m_GroupRecord.NumberOfPlays.ToString("#,0"), m_v2StartPos, m_Color);
                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, TitleString2("Highest Level") + m_GroupRecord.HighestLevel.ToString("#,0"), m_v2StartPos, m_Color);
                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, TitleString2("Highest Score") + m_GroupRecord.HighestScore.ToString("#,0"), m_v2StartPos, m_Color);
                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, TitleString2("Right/Wrong Ratio") + m_GroupRecord.RightWrongRatio, m_v2StartPos, m_Color);
                    m_v2StartPos.Y += m_fLineHeight;
                    m_Text.DrawText(m_SpriteBatch, FONT, TitleString2("Avg Answer Time") + m_GroupRecord.AvgAnswerTime, m_v2StartPos, m_Color);
                }
                #endregion

                m_SpriteBatch.End();
            }

            base.Draw(gameTime);
        }

        #endregion
    }
}
