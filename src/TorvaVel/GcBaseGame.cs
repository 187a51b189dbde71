/*
 * Base class for XML-driven game screens that gathers the framework services, reads a game
 * description document and runs the shared per-frame behaviour. The constructor looks up the
 * framework services and adds the component to the game disabled and hidden. LoadXml then reads
 * the root attributes, derives the scale matrix through CheckScale, and loads the background,
 * font, audio engines, particle emitters and funny-object groups. LoadContent creates
 * m_SpriteBatch and hands it to every funny object already loaded, so objects added later do not
 * get it from here. Update starts the music, handles the Ctrl key combos, fires random funny
 * objects and cycles the help text colour. A derived Draw must put its drawing between PreDraw and
 * PostDraw, which begin and end m_SpriteBatch between them.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using CYNORIA;
using CYNORIA.FWAudio;
using CYNORIA.FWGui;
using CYNORIA.FWText;
using CYNORIA.FWTextures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using CYNORIA.FWInput;

namespace TorvaVel
{
    public class GcBaseGame : DrawableGameComponent
    {
        #region Members

        /// <summary>
        /// Seconds each colour-cycling phase lasts; m_fColorTime counts down from this value.
        /// </summary>
        protected const float   COLORTIME  = 5.0f;

        // graphics helpers
        protected IFWAudioStorage       m_AudioStorage = null;
        protected IFWText               m_Text = null;
        protected IFWInput              m_FWInput = null;
        protected IFWSystemVariables    m_SystemVariables = null;
        protected IFWGui                m_Gui = null;
        protected string                m_sAudioEngine = null;

        // funny objects
        protected SortedList<string, FunnyObjectGroup>  m_slFunny = null;
        /// <summary>
        /// Update reads this flag and then sets it back to true every frame, so setting it to false
        /// suppresses funny-object activation for one frame only.
        /// </summary>
        protected bool m_bFunnyShow = true;
        /// <summary>
        /// PostDraw indexes m_slFunny with this key directly, so it must name a group that exists;
        /// "default" is the group LoadXml always adds.
        /// </summary>
        protected string m_sFunnyGroup = "default";
        protected int   m_iFunnyCurrent = 0;

        // background
        protected FWTexture m_Background = null;
        protected SpriteBatch   m_BackgroundSprite = null;
        protected Color m_BackGroundColor = Color.White;

        // scale
        protected int m_ScreenWidth = 0;
        /// <summary>
        /// m_ScreenWidth and m_ScreenHeight hold the design resolution from the XML, or the
        /// viewport size if the XML gives none; the True pair holds the actual viewport size.
        /// </summary>
        protected int m_ScreenHeight = 0;
        protected int m_ScreenWidthTrue= 0;
        protected int m_ScreenHeightTrue = 0;
        public int ScreenWidth
        {
            get { return m_ScreenWidth; }
        }
        public int ScreenHeight
        {
            get { return m_ScreenHeight; }
        }

        // help messages
        protected SortedList<string, string>    m_slHelpMessages = null;
        /// <summary>
        /// X stays at zero; PostDraw recomputes Y every frame.
        /// </summary>
        protected Vector2   m_v2HelpMessages = Vector2.Zero;
        protected float     m_fHelpLine = 0.0f;
        protected Color     m_cHelpColor = Color.White;

        // colour cycling
        protected enum  eColorState { WHITE, BLACK, RED, ORANGE, GREEN, YELLOW, BLUE }
        /// <summary>
        /// Working colour that the colour-cycling switch in Update edits channel by channel before
        /// it is copied back into m_cHelpColor.
        /// </summary>
        protected Vector4   m_v4Col = Vector4.Zero;
        protected eColorState   m_eColorState = eColorState.WHITE;
        protected float m_fColorTime = COLORTIME;
        protected float m_fColorChange = 0.0f;

        // textures
        protected IFWTextureStorage m_TextureStorage = null;

        // xml
        protected XmlDocument   m_xmlDoc = null;
        protected string m_sXmlFileName = null;

        // particle engine
        protected IFWParticleSystem m_Particle = null;

        // description
        protected string m_sDescription = "";
        protected WinGameDescription    m_winDesc = null;
        protected FWGuiWindow m_winOptions = null;

        // font
        protected FWFont    m_fwFont = null;
        protected Color     m_cFontColor = Color.White;
        protected float     m_fFontScale = 1.0f;

        // stats
        protected string    m_sGameName = null;
        protected string    m_sXmlGameName = null;
        protected StatsKeeper   m_Stats = null;

        // scale
        protected float m_fXScale = 1.0f;
        /// <summary>
        /// Ratios of viewport size to design size, set by CheckScale.
        /// </summary>
        protected float m_fYScale = 1.0f;
        public float XScale
        {
            get { return m_fXScale; }
        }
        public float YScale
        {
            get { return m_fYScale; }
        }

        // music
        protected string    m_Music = null;
        /// <summary>
        /// Set the first time Update starts the music, so the music is only started once.
        /// </summary>
        protected bool      m_bMusicStarted = false;

        protected SpriteBatch   m_SpriteBatch = null;
        /// <summary>
        /// Scale transform that PreDraw applies to m_SpriteBatch; CheckScale builds it.
        /// </summary>
        protected Matrix m_Matrix = Matrix.Identity;

        protected ContentManager    m_Content = null;

        protected int   m_iStage = 0;

        #endregion

        #region Properties

        public Game GetGame
        {
            get { return base.Game; }
        }

        public SpriteBatch  SpriteBatch
        {
            get { return m_SpriteBatch; }
        }
        public Matrix   SpriteMatrix
        {
            get { return m_Matrix; }
            set { m_Matrix = value; }
        }
        public int  Stage
        {
            get { return m_iStage; }
        }

        #endregion

        /// <summary>
        /// Each service is fetched from Game.Services and cast, so a service that is not registered
        /// is stored as null. The component adds itself to Game.Components, but with Enabled and
        /// Visible false XNA calls neither Update nor Draw until a caller turns them on.
        /// </summary>
        public GcBaseGame(Game game, XmlDocument xmlDoc, string sFileName)
            : base(game)
        {
            FWDebug.Info("Starting base game.");

            m_xmlDoc = xmlDoc;
            m_sXmlFileName = sFileName;

            m_slHelpMessages = new SortedList<string, string>();
            // SortedList orders entries by key, so the help lines are drawn in key order.
            m_slHelpMessages.Add("F01", "<CTRL>+<F1> To EXIT game and show game options.");
            m_v2HelpMessages = Vector2.Zero;

            m_TextureStorage = (IFWTextureStorage)base.Game.Services.GetService(typeof(IFWTextureStorage));
            m_AudioStorage = (IFWAudioStorage)base.Game.Services.GetService(typeof(IFWAudioStorage));
            m_Text = (IFWText)base.Game.Services.GetService(typeof(IFWText));
            m_FWInput = (IFWInput)base.Game.Services.GetService(typeof(IFWInput));
            m_Particle = (IFWParticleSystem)base.Game.Services.GetService(typeof(IFWParticleSystem));
            m_SystemVariables = (IFWSystemVariables)base.Game.Services.GetService(typeof(IFWSystemVariables));
            m_Gui = (IFWGui)base.Game.Services.GetService(typeof(IFWGui));

            // Content loaded through this manager comes from this component's own ContentManager,
            // which uses the game's service container.
            m_Content = new ContentManager(base.Game.Services);

            m_slFunny = new SortedList<string, FunnyObjectGroup>();

            base.Enabled = false;
            base.Visible = false;
            base.Game.Components.Add(this);
        }

        #region Protected helper classes

        /// <summary>
        /// Disposes every group before emptying the list, so no group is still held after the
        /// clear.
        /// </summary>
        protected void ClearFunnyList()
        {
            foreach (FunnyObjectGroup fog in m_slFunny.Values)
            {
                fog.Dispose();
            }
            m_slFunny.Clear();
        }

        /// <summary>
        /// Needs m_sGameName and m_sXmlGameName, which LoadXml sets. The statsDisplay setting
        /// defaults to "0"; Convert.ToInt32 throws on text that is not an integer.
        /// </summary>
        protected void CreateStats()
        {
            m_Stats = new StatsKeeper(base.Game, m_sGameName);
            m_Stats.DisplayLevel = Convert.ToInt32(GameConfig.GetCustomSetting(m_sXmlGameName, "statsDisplay", "0"));
        }

        /// <summary>
        /// Null or empty names are skipped, so callers can pass an unset sound name.
        /// </summary>
        public void PlaySound(string sSound)
        {
            if (sSound != null && sSound != string.Empty)
            {
                m_AudioStorage.PlaySound(sSound);
            }
        }

        /// <summary>
        /// Any group name not in m_slFunny selects "default".
        /// </summary>
        protected void SetFunny(string sGroup)
        {
            if (m_slFunny.ContainsKey(sGroup))
            {
                m_sFunnyGroup = sGroup;
                return;
            }
            m_sFunnyGroup = "default";
        }

        #endregion

        #region DrawableGameComponent overrides

        public override void Initialize()
        {
            FWDebug.Info("Initialize base game.");

            // XMNA draws components with a lower DrawOrder first and updates those with a lower
            // UpdateOrder first, so this component draws early and updates after lower-ordered
            // components.
            base.DrawOrder = 0;
            base.UpdateOrder = 10000;

            base.Initialize();
        }

        /// <summary>
        /// Example: an XML width of 800 on a 1024-wide viewport gives XScale 1024 / 800 = 1.28. A
        /// width of 0 means the viewport width is taken as the design width, with a scale of 1. The
        /// system variables are set in design units, and the translation is zero, so m_Matrix is a
        /// pure scale.
        /// </summary>
        protected void CheckScale()
        {
            // determine scale factor
            m_ScreenWidthTrue = base.Game.GraphicsDevice.Viewport.Width;
            m_ScreenHeightTrue = base.Game.GraphicsDevice.Viewport.Height;

            if (m_ScreenWidth != 0)
            {
                m_fXScale = (float)m_ScreenWidthTrue / (float)m_ScreenWidth;
            }
            else
            {
                m_ScreenWidth = m_ScreenWidthTrue;
                m_fXScale = 1.0f;
            }

            if (m_ScreenHeight != 0)
            {
                m_fYScale = (float)m_ScreenHeightTrue / (float)m_ScreenHeight;
            }
            else
            {
                m_ScreenHeight = m_ScreenHeightTrue;
                m_fYScale = 1.0f;
            }

            m_Particle.SetScale(m_fXScale, m_fYScale);

            m_SystemVariables.SetVar("{screenWidth}", m_ScreenWidth);
            m_SystemVariables.SetVar("{screenHeight}", m_ScreenHeight);
            m_SystemVariables.SetVar("{halfScreenWidth}", m_ScreenWidth / 2.0f);
            m_SystemVariables.SetVar("{halfScreenHeight}", m_ScreenHeight / 2.0f);

            m_Matrix = Matrix.CreateScale(m_fXScale, m_fYScale, 1.0f) * Matrix.CreateTranslation(0.0f, 0.0f, 0.0f);
        }

        protected override void Dispose(bool disposing)
        {
            // Runs on both the disposing and the finalizer path, before any managed cleanup.
            GameConfig.Save();

            if (disposing)
            {
                ClearFunnyList();
                m_slFunny = null;

                if (m_Music != null && m_Music != "")
                {
                    m_AudioStorage.StopSound(m_Music);
                }
                // Only the engine whose name was stored last in LoadXml is unloaded here.
                m_AudioStorage.UnloadAudioEngine(m_sAudioEngine);

                // Removing the component stops the game from calling Update and Draw on it after
                // disposal.
                base.Game.Components.Remove(this);

                if (m_Background != null)
                {
                    m_Background.Dispose();
                }

                if (m_fwFont != null)
                {
                    m_fwFont.Dispose();
                }

                if (m_BackgroundSprite != null)
                {
                    m_BackgroundSprite.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            FWDebug.Info("Load base game graphics.");

            // Shared batch used by PreDraw, PostDraw and the funny objects.
            m_SpriteBatch = new SpriteBatch(base.GraphicsDevice);

            // description
            if (m_sDescription != "")
            {
                // An existing "WinDescription" GUI object is reused; a new one is created only
                // when the GUI has none. It is shown at once, with the options window passed in.
                m_winDesc = (WinGameDescription)m_Gui.GetObject("WinDescription");
                if (m_winDesc == null)
                {
                    m_winDesc = new WinGameDescription(base.Game, "WinDescription", null, "XmlFiles/WinDescription.xml");
                }
                m_winDesc.SetDescription(m_sDescription);
                m_winDesc.ShowWindow(m_winOptions);
            }

            // load common fonts
            m_Text.LoadFont("Fonts/ComicSansMS14");

            // set the sprite batch for each funny object
            foreach (FunnyObjectGroup fog in m_slFunny.Values)
            {
                foreach (FunnyObject fo in fog.m_lList)
                {
                    fo.SpriteBatch = m_SpriteBatch;
                }
            }

            // leave base game to do it's thing
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // The current stats display level is written back to the config before the save, so
            // the next CreateStats reads it.
            m_SpriteBatch.Dispose();

            if (m_Stats != null)
            {
                GameConfig.SetCustomSetting(m_sXmlGameName, "statsDisplay", m_Stats.DisplayLevel.ToString());
            }
            GameConfig.Save();

            // deal with the windows
            if (m_winDesc != null)
            {
                m_winDesc.Dispose();
            }

            if (m_winOptions != null)
            {
                m_winOptions.Dispose();
            }

            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            // play the music, once the audio storage has loaded the engine
            if (!m_bMusicStarted && m_Music != null && m_Music != "")
            {
                m_bMusicStarted = true;
                m_AudioStorage.PlaySound(m_Music);
            }

            // Ctrl+F2 is checked before Ctrl+F1. A funny object is only activated when neither
            // combo fired, so the keys of those combos do not also trigger one.
            if (FWInput.IsCtrlDown && m_FWInput.KeyPressed(Keys.F2))
            {
                if (m_winOptions != null)
                {
                    m_winOptions.ShowWindow();
                }
            }
            else if (FWInput.IsCtrlDown && m_FWInput.KeyPressed(Keys.F1))
            {
                if (m_winDesc != null)
                {
                    m_winDesc.ShowWindow(m_winOptions);
                }
            }
            else if (m_bFunnyShow)
            {
                if (m_FWInput.AnyKeyPressed() || m_FWInput.IsButtonPressed())
                {
                    if (m_slFunny.ContainsKey(m_sFunnyGroup))
                    {
                        if (m_slFunny[m_sFunnyGroup].m_lList.Count > 0)
                        {
                            // Picks an index at random, bounded by the group's object count, and
                            // activates that object.
                            int iNext = FWHelper.IntRandom(0, m_slFunny[m_sFunnyGroup].m_lList.Count);
                            m_slFunny[m_sFunnyGroup].m_lList[iNext].Activate();
                        }
                    }
                }
            }

            // Restores the flag so a suppression set by a derived class lasts one frame only.
            m_bFunnyShow = true;

            // colour cycling
            m_v4Col = m_cHelpColor.ToVector4();

            // Counts down and clamps at zero. For example, 2 s into a phase m_fColorTime is 3, so
            // m_fColorChange is 1 - 3/5 = 0.4. The ramp runs from 0 to 1 over COLORTIME.
            m_fColorTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_fColorTime < 0.0f)
            {
                m_fColorTime = 0.0f;
            }
            m_fColorChange = 1.0f - 1.0f * (m_fColorTime / COLORTIME);
            if (m_fColorChange < 0.0f)
            {
                m_fColorChange = 0.0f;
            }

            // Each phase ramps one colour into the next and moves to the next state when the timer
            // hits zero: WHITE fades white to black, BLACK raises red, RED adds green to reach
            // yellow, ORANGE removes red to reach green, GREEN adds blue to reach cyan, YELLOW
            // removes green to reach blue, and BLUE adds red and green to return to white.
            switch (m_eColorState)
            {
                case eColorState.WHITE:
                    m_v4Col.X = 1.0f - m_fColorChange;
                    m_v4Col.Y = 1.0f - m_fColorChange;
                    m_v4Col.Z = 1.0f - m_fColorChange;
                    if (m_fColorTime <= 0.0f)
                    {
                        m_eColorState = eColorState.BLACK;
                        m_fColorTime = COLORTIME;
                    }
                    break;
                case eColorState.BLACK:
                    m_v4Col.X = m_fColorChange;
                    if (m_fColorTime <= 0.0f)
                    {
                        m_eColorState = eColorState.RED;
                        m_fColorTime = COLORTIME;
                    }
                    break;
                case eColorState.RED:
                    m_v4Col.Y = m_fColorChange;
                    if (m_fColorTime <= 0.0f)
                    {
                        m_eColorState = eColorState.ORANGE;
                        m_fColorTime = COLORTIME;
                    }
                    break;
                case eColorState.ORANGE:
                    m_v4Col.X = 1.0f - m_fColorChange;
                    if (m_fColorTime <= 0.0f)
                    {
                        m_eColorState = eColorState.GREEN;
                        m_fColorTime = COLORTIME;
                    }
                    break;
                case eColorState.GREEN:
                    m_v4Col.Z = m_fColorChange;
                    if (m_fColorTime <= 0.0f)
                    {
                        m_eColorState = eColorState.YELLOW;
                        m_fColorTime = COLORTIME;
                    }
                    break;
                case eColorState.YELLOW:
                    m_v4Col.Y = 1.0f - m_fColorChange;
                    if (m_fColorTime <= 0.0f)
                    {
                        m_eColorState = eColorState.BLUE;
                        m_fColorTime = COLORTIME;
                    }
                    break;
                case eColorState.BLUE:
                    m_v4Col.X = m_fColorChange;
                    m_v4Col.Y = m_fColorChange;
                    if (m_fColorTime <= 0.0f)
                    {
                        m_eColorState = eColorState.WHITE;
                        m_fColorTime = COLORTIME;
                    }
                    break;
            }
            
            m_cHelpColor = new Color(m_v4Col);

            base.Update(gameTime);
        }
        
        #endregion

        #region Baby specific protected functions

        /// <summary>
        /// Call this at the beginning of any derrived draw call
        /// </summary>
        /// <param name="gameTime"></param>
        protected virtual void PreDraw(GameTime gameTime)
        {
            // The background is drawn with its own batch first, so it lies under everything drawn
            // afterwards.
            DrawBackground(gameTime);

            // Immediate sort with m_Matrix scales everything a derived Draw sends to m_SpriteBatch
            // from design to viewport units. The batch stays open until PostDraw ends it.
            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, m_Matrix);
        }

        /// <summary>
        /// Call this at the end of any derrived draw call
        /// </summary>
        /// <param name="gameTime"></param>
        protected virtual void PostDraw(GameTime gameTime)
        {
            // Only enabled objects of the current group are drawn, still inside the scaled batch.
            for (int i = 0; i < m_slFunny[m_sFunnyGroup].m_lList.Count; i++)
            {
                if (m_slFunny[m_sFunnyGroup].m_lList[i].Enabled)
                {
                    m_slFunny[m_sFunnyGroup].m_lList[i].Draw(gameTime);
                }
            }

            // The scaled batch is ended before the stats draw.
            m_SpriteBatch.End();

            // draw the stats
            if (m_Stats != null)
            {
                m_Stats.Draw(gameTime);
            }

            // help messages
            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            m_fHelpLine = m_Text.LineSpacing("Fonts/ComicSansMS14");
            // Example: one message, a line spacing of 20 and a viewport height of 600 give a start
            // of 600 - 2*20 = 560. The loop adds 20 before drawing, so the line is drawn at 580,
            // one line above the bottom edge.
            m_v2HelpMessages.Y = m_ScreenHeightTrue - (m_slHelpMessages.Count + 1) * m_fHelpLine;

            foreach (string s in m_slHelpMessages.Values)
            {
                m_v2HelpMessages.Y += m_fHelpLine;
                m_Text.DrawText(m_SpriteBatch, "Fonts/ComicSansMS14", s, m_v2HelpMessages, m_cHelpColor);
            }
            m_SpriteBatch.End();
        }

        /// <summary>
        /// Load all the xml data from our xml file
        /// </summary>
        protected virtual void LoadXml()
        {
            // start loading the overall node
            XmlElement xmlOverall = m_xmlDoc.DocumentElement;

            // store the game name for easy access
            m_sGameName = xmlOverall.GetAttribute("text");
            // The game name with its spaces removed is used as the GameConfig key for custom
            // settings.
            m_sXmlGameName = m_sGameName.Replace(" ", "");

            // description
            XmlElement xGame = (XmlElement)xmlOverall.SelectSingleNode(@"description");
            if (xGame != null)
            {
                m_sDescription = xGame.InnerText;
                // Carriage returns, line feeds and tabs become spaces, then repeated spaces are
                // collapsed. For example, "a\r\n\tb" becomes "a   b" and then "a b".
                m_sDescription = m_sDescription.Replace('\r', ' ');
                m_sDescription = m_sDescription.Replace('\n', ' ');
                m_sDescription = m_sDescription.Replace('\t', ' ');
                while (m_sDescription.Contains("  "))
                {
                    m_sDescription = m_sDescription.Replace("  ", " ");
                }
            }

            // determine screenwidth from XML if available
            if (xmlOverall.HasAttribute("stage"))
            {
                // Convert.ToInt32 parses with the current culture and throws on text that is not
                // an integer.
                m_iStage = Convert.ToInt32(xmlOverall.GetAttribute("stage"));
            }

            if (xmlOverall.HasAttribute("width"))
            {
                m_ScreenWidth = Convert.ToInt32(xmlOverall.GetAttribute("width"));
            }
            if (xmlOverall.HasAttribute("height"))
            {
                m_ScreenHeight = Convert.ToInt32(xmlOverall.GetAttribute("height"));
            }

            // Runs after width and height are read, so the scale reflects the XML design size.
            CheckScale();

            if (xmlOverall.HasAttribute("music"))
            {
                m_Music = xmlOverall.GetAttribute("music");
            }

            // determine how textures should behave from sound point of view
            if (xmlOverall.HasAttribute("textureSounds"))
            {
                // ToUpper makes the match case-insensitive. An unknown value and a missing
                // attribute both end up as REPEAT.
                switch (xmlOverall.GetAttribute("textureSounds").ToUpper())
                {
                    case "MUTE":
                        m_TextureStorage.SetTextureSounds(FWTextureSounds.MUTE);
                        break;
                    case "PLAYONCE":
                        m_TextureStorage.SetTextureSounds(FWTextureSounds.PLAYONCE);
                        break;
                    default:
                        m_TextureStorage.SetTextureSounds(FWTextureSounds.REPEAT);
                        break;
                }
            }
            else
            {
                m_TextureStorage.SetTextureSounds(FWTextureSounds.REPEAT);
            }

            // load background
            XmlElement xmlBackground = (XmlElement)xmlOverall.SelectSingleNode(@"background");
            if (xmlBackground != null)
            {
                LoadBackground(xmlBackground);
            }

            // load font
            XmlElement xmlFont = (XmlElement)xmlOverall.SelectSingleNode(@"font");
            if (xmlFont != null)
            {
                m_fwFont = new FWFont(base.Game, xmlFont.GetAttribute("texFont"));
                if (xmlFont.HasAttribute("scale"))
                {
                    // Parsed with the invariant culture, so "1.5" reads the same whatever the
                    // system locale.
                    m_fFontScale = (float)Convert.ToDouble(xmlFont.GetAttribute("scale"), CultureInfo.InvariantCulture);
                }
                XmlElement xmlColor = (XmlElement)xmlFont.SelectSingleNode(@"color");
                if (xmlColor != null)
                {
                    m_cFontColor = FWHelper.ColorFromXml(xmlColor);
                }
            }
            else
            {
                m_fwFont = new FWFont(base.Game, "XmlFiles/FontBasic.xml");
            }

            // load audioEngine
            XmlNodeList xmlAudioNodes = xmlOverall.SelectNodes(@"audio");
            // Every audio node loads an engine, but m_sAudioEngine keeps only the last engine's
            // name.
            foreach (XmlNode node in xmlAudioNodes)
            {
                XmlElement nodeAudioEngine = (XmlElement)node;
                m_AudioStorage.LoadAudioEngine(nodeAudioEngine);
                m_sAudioEngine = nodeAudioEngine.GetAttribute("engine");
            }

            // create the particle effects
            XmlNodeList xmlParticleNodes = xmlOverall.SelectNodes(@"particleEmitter");
            foreach (XmlNode node in xmlParticleNodes)
            {
                XmlElement nodeParticle = (XmlElement)node;
                m_Particle.AddEmitter(nodeParticle);
            }

            // load funny objects
            m_slFunny.Add("default", new FunnyObjectGroup("default"));
            XmlNodeList xmlFunnyNodes = xmlOverall.SelectNodes(@"funnyObject");
            foreach (XmlNode node in xmlFunnyNodes)
            {
                XmlElement nodeFunnyObject = (XmlElement)node;
                // Each object is built from its element and filed under its "group" attribute, or
                // under "default" without one; a group is created the first time its name appears.
                FunnyObject fo = new FunnyObject(this, nodeFunnyObject);
                string sGroup;
                if (nodeFunnyObject.HasAttribute("group"))
                {
                    sGroup = nodeFunnyObject.GetAttribute("group");
                }
                else
                {
                    sGroup = "default";
                }
                if (!m_slFunny.ContainsKey(sGroup))
                {
                    m_slFunny.Add(sGroup, new FunnyObjectGroup(sGroup));
                }
                m_slFunny[sGroup].AddObject(fo);
            }
        }

        /// <summary>
        /// Load the preferences from the background xml element
        /// </summary>
        /// <param name="e"></param>
        protected virtual void LoadBackground(XmlElement e)
        {
            // The cast requires the hosting game to be a GameTorvaVel and throws
            // InvalidCastException otherwise.
            GameTorvaVel game = (GameTorvaVel)base.Game;

            if (e.HasAttribute("img"))
            {
                // The texture and its own batch are created only when "img" is present; otherwise
                // DrawBackground returns at once.
                m_Background = new FWTexture(base.Game, e.GetAttribute("img"));
                m_BackgroundSprite = new SpriteBatch(base.Game.GraphicsDevice);
            }

            // clear color
            XmlElement xmlClearColor = (XmlElement)e.SelectSingleNode(@"clearColor");
            if (xmlClearColor != null)
            {
                game.ClearColor = FWHelper.ColorFromXml(xmlClearColor);
            }

            // color
            XmlElement xmlColor = (XmlElement)e.SelectSingleNode("color");
            if (xmlColor != null)
            {
                m_BackGroundColor = FWHelper.ColorFromXml(xmlColor);
            }
        }

        protected virtual void DrawBackground(GameTime gameTime)
        {
            if (m_Background == null)
            {
                return;
            }

            m_BackgroundSprite.Begin(SpriteBlendMode.AlphaBlend);
            // Stretches the texture over the whole real viewport, tinted by m_BackGroundColor,
            // with no scale matrix.
            m_BackgroundSprite.Draw(m_Background.Texture, new Rectangle(0, 0, m_ScreenWidthTrue, m_ScreenHeightTrue), m_BackGroundColor);
            m_BackgroundSprite.End();
        }

        #endregion
    }
}
