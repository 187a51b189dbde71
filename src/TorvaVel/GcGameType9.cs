/*
 * Runs a timed spelling game. LoadXml reads levels from XML, and each level holds words with their
 * own sounds. Update is a state machine that moves through NEWGAME, STARTING, STARTLEVEL, READY,
 * GO and PLAYING, then into CORRECT or WRONG, and then to ENDLEVEL or ENDGAME. It uses m_fTimeLeft
 * as a countdown and m_iSubState to step through multi-part sequences. Typed letters are checked
 * against the target word one prefix at a time; answer indicators fill as words are spelled, lives
 * indicators empty on mistakes, and unused lives become bonus points. Draw cross-fades level
 * backgrounds and shows the word, an optional faint hint, the score and the indicators.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CYNORIA;
using CYNORIA.FWTextures;
using FWText = CYNORIA.FWText;

namespace TorvaVel
{
    class GcGameType9 : GcBaseGame
    {
        /// <summary>
        /// Update moves through these states; the timed states count m_fTimeLeft down to zero
        /// before acting.
        /// </summary>
        public enum GC9GameState { NEWGAME, STARTING, STARTLEVEL, READY, GO, PLAYING, ENDTIME, WRONG, CORRECT, ENDGAME, ENDLEVEL };
        /// <summary>
        /// A word to be spelled, read from a &lt;word&gt; element. It is an animation object plus
        /// the sound named by its "sound" attribute, which plays when the word is presented and
        /// again after a correct spelling.
        /// </summary>
        protected class GC9SpellObject : AnimationObject
        {
            public GCSound m_Sound;
            public GC9SpellObject(GcBaseGame game, XmlElement xml)
                : base(game, xml)
            {
                m_Sound = new GCSound(game.Game, xml.GetAttribute("sound"));
            } 
        }
        /// <summary>
        /// One &lt;level&gt; element: its number, lives, optional background, words, level sound,
        /// how many correct words finish it, and the points each word earns.
        /// </summary>
        protected class GC9Level
        {
            protected int m_iLevel;
            public int iLevel { get { return m_iLevel; } }
            public string sLevel { get { return m_iLevel.ToString(); } }

            /// <summary>
            /// Stays 1 when the element has no "lives" attribute; it sets both the number of lives
            /// indicators and how many mistakes are tolerated.
            /// </summary>
            protected int m_iLives = 1;
            public int Lives { get { return m_iLives; } }

            protected FWTexture m_fwBackground;
            public FWTexture Background { get { return m_fwBackground; } }

            /// <summary>
            /// Keyed by the upper-cased word text, so the words sit in alphabetical order. Two
            /// &lt;word&gt; elements whose text differs only by case make Add throw
            /// ArgumentException.
            /// </summary>
            public SortedList<string, GC9SpellObject> m_slSpellObjects;
            /// <summary>
            /// The level owns its word objects, so it disposes each one before clearing; the game's
            /// shuffled list only holds references to them.
            /// </summary>
            protected void ClearSpellObjectsList()
            {
                foreach (GC9SpellObject oSpellObject in m_slSpellObjects.Values)
                {
                    oSpellObject.Dispose();
                }
                m_slSpellObjects.Clear();
            }

            protected GCSound m_SoundLevel;
            public GCSound SoundLevel { get { return m_SoundLevel; } }

            /// <summary>
            /// Number of correct words needed to finish the level. It also sets the count of answer
            /// indicators and the length of the shuffled word list.
            /// </summary>
            protected int m_iMoveNextLevelIn = 1;
            public int MoveNextLevelIn { get { return m_iMoveNextLevelIn; } }

            protected int m_iBasePoints = 1;
            public int BasePoints { get { return m_iBasePoints; } }

            /// <summary>
            /// Throws when "level" is missing; Convert.ToInt32 throws FormatException on
            /// non-numeric level, lives, moveNextLevelIn or basePoints values.
            /// </summary>
            public GC9Level(GcBaseGame game, XmlElement xml)
            {
                m_slSpellObjects = new SortedList<string, GC9SpellObject>();

                if ( !xml.HasAttribute("level") )
                {
                    Exception ex = new Exception("Missing \"level\" attribute from <level>.");
                    FWDebug.Error(ex.Message);
                    throw ex;
                }
                m_iLevel = Convert.ToInt32(xml.GetAttribute("level"));

                if ( xml.HasAttribute("background") )
                {
                    m_fwBackground = new FWTexture(game.Game, xml.GetAttribute("background"));
                }
						
	            if ( xml.HasAttribute("lives") )
	            {
                    m_iLives = Convert.ToInt32(xml.GetAttribute("lives"));
	            }

                XmlNodeList xmlNodeList = xml.SelectNodes("word");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
			        XmlElement xmlNodeObject = (XmlElement)xmlNode;
                    GC9SpellObject oSpellObject = new GC9SpellObject(game, xmlNodeObject);
                    // Upper-cased so it matches the typed letters, which PLAYING also upper-cases
                    // before comparing.
                    oSpellObject.Text = oSpellObject.Text.ToUpper();
                    m_slSpellObjects.Add(oSpellObject.Text, oSpellObject);
                }

                m_SoundLevel = new GCSound(game.Game, xml.GetAttribute("levelSound"));

	            if ( xml.HasAttribute("moveNextLevelIn") )
	            {
                    m_iMoveNextLevelIn = Convert.ToInt32(xml.GetAttribute("moveNextLevelIn"));
                }
                // Caps the target at the number of words, e.g. moveNextLevelIn 5 with 3 words
                // becomes 3, so CreateSpellList can always supply enough words.
                if (m_iMoveNextLevelIn > m_slSpellObjects.Count)
                {
                    FWDebug.Error("Game Type 9: \"moveNextLevelIn\" is greater than the number of objects listed. Setting it to the number of objects listed.");
                    m_iMoveNextLevelIn = m_slSpellObjects.Count;
                }

                if (xml.HasAttribute("basePoints"))
	            {
                    m_iBasePoints = Convert.ToInt32(xml.GetAttribute("basePoints"));
	            }
                                    
            }

            /// <summary>
            /// Disposes the owned words and drops the list, so the level must not be used
            /// afterwards.
            /// </summary>
            public void Dispose()
            {
                ClearSpellObjectsList();
                m_slSpellObjects = null;
            }
        }

        /// <summary>
        /// Used both as the length of the background cross-fade and as the pause after a word's
        /// points are shown.
        /// </summary>
        protected const float STARTINGLEVELTIME = 2.0f;
        /// <summary>
        /// Vertical speed handed to ShowPoints; it is negative so the floating points text moves up
        /// the screen.
        /// </summary>
        protected const float POINSTSPEED = -30.0f;

        protected GC9GameState m_eGameState = GC9GameState.NEWGAME;
        /// <summary>
        /// Step within a multi-step state (CORRECT, WRONG, ENDLEVEL); SetGameState resets it to 0.
        /// </summary>
        protected int m_iSubState = 0;

        protected string m_sText = String.Empty;
        /// <summary>
        /// Countdown in seconds for the current state or sub-step; Update subtracts elapsed time
        /// each frame.
        /// </summary>
        protected float m_fTimeLeft;
        protected Vector2 m_v2TextPosition = Vector2.Zero;

        protected int m_iLevel = 0;
        protected GC9Level m_GameLevel = null;

        protected bool m_bShowCheat = false;

        /// <summary>
        /// The current background fades in with m_cTransition1 while the previous one
        /// (m_BackgroundOld) fades out with m_cTransition2 over m_fBackgroundTrans seconds.
        /// </summary>
        protected FWTexture m_BackgroundCurrent = null;
        protected float m_fBackgroundTrans = 0.0f;
        protected Color m_cTransition1 = Color.White;
        protected Color m_cTransition2 = Color.White;
        protected FWTexture m_BackgroundOld = null;

        /// <summary>
        /// Word being spelled; it is chosen in READY by the index m_iCorrect.
        /// </summary>
        protected GC9SpellObject m_SpellObject = null;
        protected string m_sAnswer = "";
        protected Vector2 m_v2AnswerPosition = Vector2.Zero;
        /// <summary>
        /// Box for the answer text, centred on m_v2AnswerPosition and sized in READY from the
        /// measured width of the word.
        /// </summary>
        protected Rectangle m_rectAnswer = Rectangle.Empty;
        protected float m_fAnswerScale = 1.0f;
        /// <summary>
        /// Faint hint colour with alpha 25 of 255; &lt;font&gt;&lt;cheatColor&gt; in the XML can
        /// replace it.
        /// </summary>
        protected Color m_cAnswerCheat = new Color(255, 255, 255, 25);

        protected XmlElement m_xmlAnswerIndicators = null;
        protected XmlElement m_xmlLivesIndicators = null;

        /// <summary>
        /// Each level owns its words, so disposing the levels also releases every word object.
        /// </summary>
        protected void ClearLevelsList()
        {
            foreach (GC9Level oLevel in m_slLevels.Values)
            {
                oLevel.Dispose();
            }
            m_slLevels.Clear();
        }

        protected Vector2 m_v2ScorePosition = Vector2.Zero;
        protected float m_fScoreScale = 1.0f;

        /// <summary>
        /// m_iCorrect counts words spelled in this level and picks the next word; m_iWrong counts
        /// mistakes; m_iBonusCount counts lives turned into bonus points at level end.
        /// </summary>
        protected int m_iCorrect = 0;
        protected int m_iWrong = 0;
        protected int m_iBonusCount = 0;

        protected GCSound m_sndCanYouSpell;
        protected GCSound m_sndCorrect;
        protected GCSound m_sndWrong1;
        protected GCSound m_sndWrong2;

        protected SortedList<int, GC9Level> m_slLevels;
        /// <summary>
        /// Shuffled subset of the current level's words; it holds references only.
        /// </summary>
        protected List<GC9SpellObject> m_lSpellObjects;
        protected List<GCAnswerIndicator> m_lAnswerIndicators;
        protected List<GCAnswerIndicator> m_lLivesIndicators;

        /// <summary>
        /// Only clears references, because the words are disposed by their level.
        /// </summary>
        protected void ClearSpellObjectsList()
        {
            m_lSpellObjects.Clear();
        }

        protected void ClearAnswerIndicatorsList()
        {
            foreach (GCAnswerIndicator oGCAnswerIndicator in m_lAnswerIndicators)
            {
                oGCAnswerIndicator.Dispose();
            }
            m_lAnswerIndicators.Clear();
        }

        protected void ClearLivesIndicatorsList()
        {
            foreach (GCAnswerIndicator oGCAnswerIndicator in m_lLivesIndicators)
            {
                oGCAnswerIndicator.Dispose();
            }
            m_lLivesIndicators.Clear();
        }

        /// <summary>
        /// Construction only passes through; collections and content are set up in Initialize.
        /// </summary>
        public GcGameType9(Game game, XmlDocument xmlDoc, string sFileName)
            : base(game, xmlDoc, sFileName)
        {
        }

        /// <summary>
        /// The collections must exist before LoadXml, because LoadXml adds levels to m_slLevels.
        /// The hints setting defaults to "1", and any value other than "0" turns hints on. Stats
        /// keep separate records for hinted and unhinted play. A failure anywhere is logged and
        /// rethrown wrapped, so base.Initialize runs only after a successful load.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                m_slLevels = new SortedList<int, GC9Level>();
                m_lSpellObjects = new List<GC9SpellObject>();
                m_lAnswerIndicators = new List<GCAnswerIndicator>();
                m_lLivesIndicators = new List<GCAnswerIndicator>();

                LoadXml();

                CreateStats();

                m_bShowCheat = ( GameConfig.GetCustomSetting(m_sXmlGameName, "hints", "1") == "0" ? false : true );

                m_Stats.AddGroup("HintsOn");
                m_Stats.AddGroup("HintsOff");
                if (m_bShowCheat)
                {
                    m_Stats.SetCurrentGroupRecord("HintsOn");
                }
                else
                {
                    m_Stats.SetCurrentGroupRecord("HintsOff");
                }

                m_winOptions = new WinOptionsGC9(base.Game, "Options", null, "XmlFiles/WinOptionsGC9.xml");
                WinOptionsGC9 winOpts = (WinOptionsGC9)m_winOptions;
                winOpts.ShowCheat = m_bShowCheat;
                winOpts.CheatChanged += this.CheatChanged;
            }
            catch (Exception e)
            {
                FWDebug.Error(e.Message);
                throw new Exception("Failed to load the GcGameType9 XmlFile.", e);
            }

            base.Initialize();
        }

        /// <summary>
        /// The lists are cleared (disposing levels and indicators) before being nulled, and only
        /// when disposing managed resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearLevelsList();
                ClearSpellObjectsList();
                ClearAnswerIndicatorsList();
                ClearLivesIndicatorsList();

                m_slLevels = null;
                m_lSpellObjects = null;
                m_lAnswerIndicators = null;
                m_lLivesIndicators = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Handler for the options window. It switches the stats group, stores the choice, opens a
        /// new play record and restarts from NEWGAME, so toggling hints abandons the current game.
        /// </summary>
        protected void CheatChanged(bool bValue)
        {
            m_bShowCheat = bValue;
            if (m_bShowCheat)
            {
                m_Stats.SetCurrentGroupRecord("HintsOn");
            }
            else
            {
                m_Stats.SetCurrentGroupRecord("HintsOff");
            }
            GameConfig.SetCustomSetting(m_sXmlGameName, "hints", (m_bShowCheat ? "1" : "0"));
            m_Stats.CreateNewPlayRecord();
            SetGameState(GC9GameState.NEWGAME, "", 0);
        }

        protected override void LoadContent()
        {
            // Centres the status message; the screen size is known only once content loads.
            m_v2TextPosition = new Vector2(m_ScreenWidth / 2, m_ScreenHeight / 2);

            base.LoadContent();
        }

        /// <summary>
        /// Changes state, resets the sub-step and sets the message and countdown together.
        /// </summary>
        protected void SetGameState(GC9GameState eGameState, string text, float fTimeLeft)
        {
            m_eGameState = eGameState;
            m_iSubState = 0;
            SetTextTime(text, fTimeLeft);
        }

        /// <summary>
        /// Changes only the message and countdown; the sub-step sequences use it to chain timed
        /// steps without leaving their state.
        /// </summary>
        protected void SetTextTime(string text, float fTimeLeft)
        {
            m_fTimeLeft = fTimeLeft;
            m_sText = text;
        }

        /// <summary>
        /// Builds a random order by inserting each of the level's words at a random position. It
        /// then removes random entries until MoveNextLevelIn remain. For example, 6 words with
        /// MoveNextLevelIn 4 lose 2. After this, m_iCorrect stays a valid index until the level
        /// ends.
        /// </summary>
        protected void CreateSpellList()
        {
            ClearSpellObjectsList();

            foreach (GC9SpellObject oSpellObject in m_GameLevel.m_slSpellObjects.Values)
            {
                if (m_lSpellObjects.Count > 0)
                {
                    int iPos = FWHelper.IntRandom(0, m_lSpellObjects.Count);
                    m_lSpellObjects.Insert(iPos, oSpellObject);
                }
                else
                {
                    m_lSpellObjects.Add(oSpellObject);
                }
            }

            while (m_lSpellObjects.Count > m_GameLevel.MoveNextLevelIn)
            {
                int iPos = FWHelper.IntRandom(0, m_lSpellObjects.Count);
                m_lSpellObjects.RemoveAt(iPos);
            }
        }

        /// <summary>
        /// Resizes the indicator lists to match the level and reuses existing indicators. New ones
        /// get their list position as the index passed to the constructor. Extra ones are taken
        /// from the end, disposed and removed. For example, 5 answer indicators with
        /// MoveNextLevelIn 3 lose the last 2. Answer indicators then start empty and lives
        /// indicators start full.
        /// </summary>
        protected void CreateTurnIndicators()
        {
            int iCountChange;

            iCountChange = m_GameLevel.MoveNextLevelIn - m_lAnswerIndicators.Count;
            if (iCountChange > 0)
            {
                int iCount = m_lAnswerIndicators.Count;
                for (int i = 0; i < iCountChange; i++)
                {
                    GCAnswerIndicator oIndicator = new GCAnswerIndicator(base.Game, m_xmlAnswerIndicators, iCount + i);
                    oIndicator.m_SpriteBatch = m_SpriteBatch;
                    m_lAnswerIndicators.Add(oIndicator);
                }
            }
            else if (iCountChange < 0)
            {
                foreach (GCAnswerIndicator oIndicator in m_lAnswerIndicators.GetRange(m_lAnswerIndicators.Count - Math.Abs(iCountChange), Math.Abs(iCountChange)))
                    oIndicator.Dispose();
                m_lAnswerIndicators.RemoveRange(m_lAnswerIndicators.Count - Math.Abs(iCountChange), Math.Abs(iCountChange));
            }
            foreach (GCAnswerIndicator oIndicator in m_lAnswerIndicators)
            {
                oIndicator.Full = false;
            }

            iCountChange = m_GameLevel.Lives - m_lLivesIndicators.Count;
            if (iCountChange > 0)
            {
                int iCount = m_lLivesIndicators.Count;
                for (int i = 0; i < iCountChange; i++)
                {
                    GCAnswerIndicator oIndicator = new GCAnswerIndicator(base.Game, m_xmlLivesIndicators, iCount + i);
                    oIndicator.m_SpriteBatch = m_SpriteBatch;
                    m_lLivesIndicators.Add(oIndicator);
                }
            }
            else if (iCountChange < 0)
            {
                foreach (GCAnswerIndicator oIndicator in m_lLivesIndicators.GetRange(m_lLivesIndicators.Count - Math.Abs(iCountChange), Math.Abs(iCountChange)))
                    oIndicator.Dispose();
                m_lLivesIndicators.RemoveRange(m_lLivesIndicators.Count - Math.Abs(iCountChange), Math.Abs(iCountChange));
            }
            foreach (GCAnswerIndicator oIndicator in m_lLivesIndicators)
            {
                oIndicator.Full = true;
            }
        }

        /// <summary>
        /// Returns while a GUI window is open, so timers, indicator animations and background fades
        /// pause with it.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (m_Gui.IsGuiOpen)
            {
                return;
            }

            switch (m_eGameState)
            {
                // Restarts at the first level by position and opens a new stats play record; the 1
                // second STARTING delay follows.
                case GC9GameState.NEWGAME:
                    m_iLevel = 0;
                    m_Stats.CreateNewPlayRecord();
                    SetGameState(GC9GameState.STARTING, "", 1.0f);
                    break;
                // When the delay ends, resets the per-level counters and picks the level by its
                // position in the sorted list, not by its number. The level sound then plays while
                // STARTLEVEL waits for that sound's length.
                case GC9GameState.STARTING:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0)
                    {
                        m_iCorrect = 0;
                        m_iWrong = 0;
                        m_iBonusCount = 0;
                        m_GameLevel = m_slLevels.Values[m_iLevel];
                        SetGameState(GC9GameState.STARTLEVEL, "Level " + m_GameLevel.sLevel, m_GameLevel.SoundLevel.Time);
                        m_GameLevel.SoundLevel.Play();
                        CreateSpellList();
                        CreateTurnIndicators();

                        // A cross-fade starts only when the new level has its own background;
                        // otherwise the previous one stays. The sprite batch is created the first
                        // time a background is needed.
                        if (m_GameLevel.Background != null)
                        {
                            m_BackgroundOld = m_BackgroundCurrent;
                            m_BackgroundCurrent = m_GameLevel.Background;
                            if (m_BackgroundSprite == null)
                            {
                                m_BackgroundSprite = new SpriteBatch(base.Game.GraphicsDevice);
                            }
                             m_fBackgroundTrans = STARTINGLEVELTIME;
                        }
                   }
                    break;
                case GC9GameState.STARTLEVEL:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0)
                    {
                        // Stats record the level number from the XML, not the position index.
                        m_Stats.Level = m_GameLevel.iLevel;
                        SetGameState(GC9GameState.READY, "Ready...", 1.0f);
                    }
                    break;
                // Picks the word at m_iCorrect, so the word changes only after a correct answer
                // and a wrong answer keeps the same word. The previous word's animation is reset
                // first. The answer box is centred on the answer position; for example, a
                // 200-pixel-wide word at X 400 gives box X 300.
                case GC9GameState.READY:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0)
                    {
                        m_sndCanYouSpell.Play();
                        SetGameState(GC9GameState.GO, "Can you spell...", m_sndCanYouSpell.Time);
                        if (m_SpellObject != null)
                        {
                            m_SpellObject.Reset(); 
                        }
                        m_SpellObject = m_lSpellObjects[m_iCorrect];
                        FWDebug.Info("Spell Object: " + m_SpellObject.Text);
                        float fTextWidth = m_fwFont.MeasureText(m_SpellObject.Text, m_fAnswerScale);
                        m_rectAnswer.X = (int)(m_v2AnswerPosition.X - (fTextWidth/2f));
                        m_rectAnswer.Y = (int)(m_v2AnswerPosition.Y - (m_fwFont.LineHeight/2f));
                        m_rectAnswer.Width = (int)fTextWidth;
                        m_rectAnswer.Height = m_fwFont.LineHeight;
                        m_sAnswer = "";
                    }
                    break;
                // After the "Can you spell" sound, starts the word animation, plays its sound and
                // opens a stats test for it.
                case GC9GameState.GO:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0)
                    {
                        SetGameState(GC9GameState.PLAYING, "", 0);
                        m_SpellObject.Activate();
                        m_SpellObject.m_Sound.Play();
                        m_Stats.SetTest(m_SpellObject.Text);
                    }
                    break;
                // Only ASCII letters A–Z and a–z count; other characters are ignored. Each letter
                // is upper-cased, appended and voiced through the audio store by its letter name.
                // Then the answer is compared with the same-length prefix of the word: for "CAT",
                // typing "CA" continues, "CB" goes to WRONG, and "CAT" goes to CORRECT.
                case GC9GameState.PLAYING:
                    if (m_FWInput.AnyKeyPressed())
                    {
                        char[] cKeysPressed = m_FWInput.CharsPressed();
                        foreach (char c in cKeysPressed)
                        {
                            Int32 icVal = Convert.ToInt32(c);
                            if ((icVal >= 65 && icVal <= 90) || (icVal >= 97 && icVal <= 122))
                            {
                                m_sAnswer += c.ToString().ToUpper();
                                m_AudioStorage.PlaySound(c.ToString().ToUpper());
                                if (m_sAnswer.CompareTo(m_SpellObject.Text.Substring(0, m_sAnswer.Length)) == 0)
                                {
                                    if (m_sAnswer.Length == m_SpellObject.Text.Length)
                                    {
                                        SetGameState(GC9GameState.CORRECT, "", 0.75f);
                                        // Leaves the character loop, so any further letters typed
                                        // in the same frame are dropped.
                                        break;
                                    }
                                }
                                else
                                {
                                    // Zero countdown, so WRONG's first sub-step runs on the next
                                    // frame.
                                    SetGameState(GC9GameState.WRONG, "", 0);
                                    break;
                                }
                            }
                        }
                    }
                    break;
                // Each sub-step runs when the countdown set by the previous one ends. Step 0
                // records a success and replays the word. Step 1 plays the correct sound with
                // "Correct!". Step 2 fills an indicator, floats the points and adds to the score,
                // then pauses STARTINGLEVELTIME. Step 3 moves to the next word or ends the level.
                case GC9GameState.CORRECT:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0)
                    {
                        switch (m_iSubState)
                        {
                            case 0:
                                m_Stats.AddToTest(1, 0);
                                m_SpellObject.m_Sound.Play();
                                SetTextTime("", m_SpellObject.m_Sound.Time);
                                m_iSubState = 1;
                                break;
                            case 1:
                                m_sndCorrect.Play();
                                SetTextTime("Correct!", m_sndCorrect.Time);
                                m_iSubState = 2;
                                break;
                            case 2:
                                m_iCorrect++;
                                // After the increment, m_iCorrect - 1 is the indicator for the
                                // word just finished; the list has MoveNextLevelIn entries, so the
                                // index is in range.
                                m_lAnswerIndicators[m_iCorrect - 1].Full = true;
                                m_lAnswerIndicators[m_iCorrect - 1].ShowPoints(m_fwFont, new Vector2(0, POINSTSPEED), m_fScoreScale, m_cFontColor, m_GameLevel.BasePoints.ToString());
                                m_iSubState = 3;
                                m_fTimeLeft = STARTINGLEVELTIME;
                                m_Stats.Score += m_GameLevel.BasePoints;
                                break;
                            case 3:
                                // For example, with MoveNextLevelIn 3, m_iCorrect 2 returns to
                                // READY for the next word and m_iCorrect 3 ends the level.
                                if (m_GameLevel.MoveNextLevelIn > m_iCorrect)
                                {
                                    SetGameState(GC9GameState.READY, "Ready!", 2);
                                }
                                else
                                {
                                    SetGameState(GC9GameState.ENDLEVEL, "", 1.0f);
                                }
                                break;
                        }
                    }
                    break;
                // Step 0 records a failure and plays the first wrong sound. Step 1 clears the
                // typed answer and says "Try Again." Step 2 either ends the game or uses up a life
                // and goes back to PLAYING with the same word.
                case GC9GameState.WRONG:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0)
                    {
                        switch (m_iSubState)
                        {
                            case 0:
                                m_Stats.AddToTest(0, 1);
                                m_sndWrong1.Play();
                                SetTextTime("WRONG!", m_sndWrong1.Time);
                                m_iSubState = 1;
                                break;
                            case 1:
                                m_sAnswer = "";
                                m_sndWrong2.Play();
                                SetTextTime("Try Again.", m_sndWrong2.Time);
                                m_iSubState = 2;
                                break;
                            case 2:
                                // The check runs before the increment, so the player survives
                                // Lives mistakes. With Lives 3, the first three mistakes empty
                                // indicators 0, 1 and 2, and the fourth ends the game.
                                if (m_iWrong >= m_GameLevel.Lives)
                                {
                                    SetGameState(GC9GameState.ENDGAME, "Game Over!", 2);
                                }
                                else
                                {
                                    m_lLivesIndicators[m_iWrong].Full = false;
                                    SetGameState(GC9GameState.PLAYING, "", 0);
                                    m_iWrong += 1;
                                }
                                break;
                        }
                    }
                    break;
                // Sub-step 0 repeats, turning one remaining full life into a bonus on each pass
                // and waiting for that indicator's sound. The bonus grows as
                // (m_iBonusCount+1)*BasePoints. With Lives 3, one mistake and BasePoints 10,
                // indicators 1 and 2 give 10 then 20. Once no lives are left it moves to sub-step
                // 1, which runs on the next frame because the countdown is already spent.
                case GC9GameState.ENDLEVEL:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0)
                    {
                        switch (m_iSubState)
                        {
                            case 0:
                                if (m_iWrong <= m_GameLevel.Lives)
                                {
                                    if (m_iWrong + m_iBonusCount >= m_GameLevel.Lives)
                                    {
                                        m_iSubState = 1;
                                    }
                                    else
                                    {
                                        int iBonusPoints = (m_iBonusCount + 1) * m_GameLevel.BasePoints;
                                        m_lLivesIndicators[m_iWrong + m_iBonusCount].Full = false;
                                        m_lLivesIndicators[m_iWrong + m_iBonusCount].ShowPoints(m_fwFont, new Vector2(0, POINSTSPEED), m_fScoreScale, m_cFontColor, iBonusPoints.ToString());
                                        SetTextTime("Bonus!", m_lLivesIndicators[m_iWrong + m_iBonusCount].SoundTime);
                                        m_iBonusCount++;
                                        m_Stats.Score += iBonusPoints;
                                    }
                                }
                                break;
                            // Moves to the next level by position; at the last level, that level
                            // is played again. STARTING then begins with no delay.
                            case 1:
                                if (m_iLevel < m_slLevels.Count - 1)
                                {
                                    m_iLevel++;
                                }
                                SetGameState(GC9GameState.STARTING, "", 0);
                                break;
                        }
                    }
                    break;
                // After the "Game Over!" delay, resets to NEWGAME and opens the description
                // window.
                case GC9GameState.ENDGAME:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0)
                    {
                        SetGameState(GC9GameState.NEWGAME, "", 0);
                        m_winDesc.ShowWindow();
                    }
                    break;
            }

            // m_fBackgroundTrans counts down from STARTINGLEVELTIME to 0, and the old background's
            // alpha follows the remaining fraction. Halfway (1.0 of 2.0 s) the old one has alpha
            // 127 and the new one 128. At 0 the new background is opaque and the old one
            // transparent.
            if (m_fBackgroundTrans >= 0)
            {
                m_fBackgroundTrans -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fBackgroundTrans < 0)
                {
                    m_fBackgroundTrans = 0;
                }
                byte bGrad = (byte)(255 * (m_fBackgroundTrans / STARTINGLEVELTIME));
                m_cTransition2 = new Color(255, 255, 255, bGrad);
                m_cTransition1 = new Color(255, 255, 255, (byte)(255 - bGrad));
            }

            // Indicators update every frame, not only in PLAYING, so their floating points keep
            // moving during the timed states.
            foreach (GCAnswerIndicator oGCAnswerIndicator in m_lAnswerIndicators)
            {
                oGCAnswerIndicator.Update(gameTime);
            }
            foreach (GCAnswerIndicator oGCAnswerIndicator in m_lLivesIndicators)
            {
                oGCAnswerIndicator.Update(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Backgrounds are drawn even while a GUI window is open; the game elements are drawn only
        /// when it is closed. m_BackgroundSprite exists whenever m_BackgroundCurrent is set,
        /// because both are assigned in STARTING.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            PreDraw(gameTime);

            if (m_BackgroundCurrent != null)
            {
                m_BackgroundSprite.Begin(SpriteBlendMode.AlphaBlend);
                // The old background is drawn under the new one only while the cross-fade is still
                // running.
                if (m_BackgroundOld != null && m_fBackgroundTrans > 0)
                {
                    m_BackgroundSprite.Draw(m_BackgroundOld.Texture, new Rectangle(0, 0, m_ScreenWidthTrue, m_ScreenHeightTrue), m_cTransition2);
                }
                m_BackgroundSprite.Draw(m_BackgroundCurrent.Texture, new Rectangle(0, 0, m_ScreenWidthTrue, m_ScreenHeightTrue), m_cTransition1);
                m_BackgroundSprite.End();
            }

            if (!m_Gui.IsGuiOpen)
            {
                switch (m_eGameState)
                {
                    // The hint is drawn first in its faint colour, then the typed answer in the
                    // same left-aligned box, font and scale, so typed letters line up over the
                    // hint letters.
                    case GC9GameState.PLAYING:
                    case GC9GameState.CORRECT:
                        m_SpellObject.Draw(gameTime);
                        if (m_bShowCheat)
                        {
                            m_fwFont.DrawText(m_SpriteBatch, m_SpellObject.Text, m_rectAnswer, FWText.HorizJust.Left, FWText.VertJust.Center, m_cAnswerCheat, m_fAnswerScale);
                        }
                        m_fwFont.DrawText(m_SpriteBatch, m_sAnswer, m_rectAnswer, FWText.HorizJust.Left, FWText.VertJust.Center, m_cFontColor, m_fAnswerScale);
                        break;
                }

                // The status message is drawn every frame; states that set it to "" show nothing.
                m_fwFont.DrawText(m_SpriteBatch, m_sText, m_v2TextPosition, m_cFontColor, m_fFontScale);

                m_fwFont.DrawText(m_SpriteBatch, "Score: " + m_Stats.Score.ToString(), m_v2ScorePosition, m_cFontColor, m_fScoreScale);

                foreach (GCAnswerIndicator oGCAnswerIndicator in m_lAnswerIndicators)
                {
                    oGCAnswerIndicator.Draw(gameTime);
                }
                foreach (GCAnswerIndicator oGCAnswerIndicator in m_lLivesIndicators)
                {
                    oGCAnswerIndicator.Draw(gameTime);
                }
            }

            PostDraw(gameTime);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Base settings load first. Then it reads the optional score and answer placement, the
        /// optional hint colour, and the required sounds, levels and indicator templates. Missing
        /// required elements throw, and Initialize wraps those errors.
        /// </summary>
        protected override void LoadXml()
        {
            base.LoadXml();

		    XmlElement xmlRoot = m_xmlDoc.DocumentElement;

            // score position  
            XmlElement xmlScore = (XmlElement)xmlRoot.SelectSingleNode("score");
            if ( xmlScore != null )
            {    
                // The "position" attribute holds two parameters read by index: 1 gives x and 2
                // gives y.
                FWVarType var_x = new FWVarType(FWHelper.ParameterFromString(1, xmlScore.GetAttribute("position")));
                FWVarType var_y = new FWVarType(FWHelper.ParameterFromString(2, xmlScore.GetAttribute("position")));
                m_v2ScorePosition.X = var_x.GetFloat;
                m_v2ScorePosition.Y = var_y.GetFloat;
                if ( xmlScore.HasAttribute("scale") )
                {
                    // Parsed with the invariant culture, so a scale such as "1.5" reads the same
                    // in every locale.
                    m_fScoreScale = (float)Convert.ToDouble(xmlScore.GetAttribute("scale"), CultureInfo.InvariantCulture);
                }
            }

            XmlElement xmlAnswer = (XmlElement)xmlRoot.SelectSingleNode("answer");
            if ( xmlAnswer != null )
            {    
                FWVarType var_x = new FWVarType(FWHelper.ParameterFromString(1, xmlAnswer.GetAttribute("position")));
                FWVarType var_y = new FWVarType(FWHelper.ParameterFromString(2, xmlAnswer.GetAttribute("position")));
                m_v2AnswerPosition.X = var_x.GetFloat;
                m_v2AnswerPosition.Y = var_y.GetFloat;

                if ( xmlAnswer.HasAttribute("scale") )
                {
                    m_fAnswerScale = (float)Convert.ToDouble(xmlAnswer.GetAttribute("scale"), CultureInfo.InvariantCulture);
                }
            }

            // Font Info tag
            XmlElement xmlFontInfo = (XmlElement)xmlRoot.SelectSingleNode("font");
            XmlElement xmlNode;
            if ( xmlFontInfo != null )
            {
                xmlNode = (XmlElement)xmlFontInfo.SelectSingleNode("cheatColor");
                if ( xmlNode != null )
                {
                    m_cAnswerCheat = FWHelper.ColorFromXml(xmlNode);
                }
            }

            // Sounds tag
            XmlElement xmlSounds = (XmlElement)xmlRoot.SelectSingleNode("generalSounds");
            if ( xmlSounds == null )
            {
                Exception ex = new Exception("Missing <generalSounds> element.");
                FWDebug.Error(ex);
                throw ex;
            }
            else
            {
                m_sndCanYouSpell = new GCSound(base.Game, xmlSounds.GetAttribute("canYouSpell"));
                m_sndCorrect = new GCSound(base.Game, xmlSounds.GetAttribute("correct"));
                m_sndWrong1 = new GCSound(base.Game, xmlSounds.GetAttribute("wrong1"));
                m_sndWrong2 = new GCSound(base.Game, xmlSounds.GetAttribute("wrong2"));
            }

            // Levels are keyed by number, so they sort ascending and a repeated number makes Add
            // throw. m_iLevel is a position in that order, so levels numbered 1, 2, 5 are played
            // at positions 0, 1 and 2.
            XmlNodeList xmlNodeList = xmlRoot.SelectNodes("level");
            foreach (XmlNode xmlNode2 in xmlNodeList)
            {
			    XmlElement xmlNodeLevel = (XmlElement)xmlNode2;
                GC9Level oLevel = new GC9Level(this, xmlNodeLevel);
                m_slLevels.Add(oLevel.iLevel, oLevel);
            }

            m_iLevel = 0;
            // With no <level> elements, indexing Values throws ArgumentOutOfRangeException, which
            // stops Initialize.
            m_GameLevel = m_slLevels.Values[m_iLevel];

            // Kept as templates; CreateTurnIndicators builds indicators from them for each level.
            m_xmlAnswerIndicators = (XmlElement)xmlRoot.SelectSingleNode("answerIndicator");
            if (m_xmlAnswerIndicators == null)
            {
                Exception ex = new Exception("Missing <answerIndicator> element.");
                FWDebug.Error(ex);
                throw ex;
            }

            m_xmlLivesIndicators = (XmlElement)xmlRoot.SelectSingleNode("livesIndicator");
            if (m_xmlLivesIndicators == null)
            {
                Exception ex = new Exception("Missing <livesIndicator> element.");
                FWDebug.Error(ex);
                throw ex;
            }
        }
    }
}
