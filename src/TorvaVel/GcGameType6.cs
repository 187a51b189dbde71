/*
 * Runs a find-the-shape game. Levels loaded from XML each hold named, typed shape objects, and a
 * per-frame state machine in Update drives play: it introduces a level's new shape types, lays out
 * a grid that mixes one target with distractors from the current and earlier levels, and counts
 * down while the player hovers and clicks. Initialize creates the lists and calls LoadXml, then
 * LoadContent hands the sprite batch to every object. GC6Object does its own hover test, spin and
 * help flashing, while the outer class owns timers, scoring, answer indicators and background
 * fades. Shape instances are shared between their level, the pick list and the on-screen list, so
 * their scale, rotation and position are rewritten every round.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CYNORIA;
using CYNORIA.FWInput;
using CYNORIA.FWText;
using CYNORIA.FWTextures;
using System.Xml;

namespace TorvaVel
{
    /// <summary>
    /// Shape-finding game built on GcBaseGame. It uses base members such as m_Stats, m_FWInput,
    /// m_Gui, m_winOptions and the screen sizes, and gets difficulty changes from the options
    /// window through DifficultyUpdate.
    /// </summary>
    public class GcGameType6 : GcBaseGame
    {
        /// <summary>
        /// Phases of the state machine in Update. A normal round runs STARTING, STARTLEVEL,
        /// optionally PRESENTSHAPES, then READY, GO, LOADING and PLAYING, followed by CORRECT or
        /// WRONG. ENDLEVEL follows after enough correct answers, and ENDTIME follows when the round
        /// timer runs out.
        /// </summary>
        public enum GC6GameState
        {
            NEWGAME,
            STARTING,
            STARTLEVEL,
            PRESENTSHAPES,
            READY,
            GO,
            LOADING,
            PLAYING,
            ENDTIME,
            WRONG,
            CORRECT,
            ENDGAME,
            ENDLEVEL,
        }

        /// <summary>
        /// One selectable shape read from an &lt;object&gt; element. It draws its texture tinted by
        /// the base or help colour, overlays a highlight frame while the mouse is over it, spins at
        /// Rotation degrees per second, and flashes in the help colour at HelpFlash cycles per
        /// second.
        /// </summary>
        protected class GC6Object : DrawableGameComponent
        {
            /// <summary>
            /// Hover result from the previous Update, so the hover sound plays only on the frame
            /// the pointer first enters the shape.
            /// </summary>
            protected bool m_bHighlightOld;

            /// <summary>
            /// Current hover result. It is exposed as MouseHover, and the game reads it to decide
            /// which shape a click landed on.
            /// </summary>
            protected bool m_bHighlight;
            protected string m_sName = "";
            protected string m_sType = "";
            /// <summary>
            /// Set from skipPres. A type whose objects are all skipped stays out of the level's
            /// unique-type list, so it is not introduced and does not seed the pick list.
            /// </summary>
            public bool SkipPresent;
            protected Color m_BaseColor = Color.LightGray;
            protected Color m_HighlightColor = Color.Yellow;
            protected Color m_HelpColor = Color.OrangeRed;

            /// <summary>
            /// Two texture instances of the same image. m_tHighlight has its "highlight" animation
            /// selected in the constructor, so that frame can be drawn over the base frame without
            /// changing m_Texture.
            /// </summary>
            protected FWTexture m_Texture;
            protected FWTexture m_tHighlight;

            protected Vector2 m_v2Velocity = Vector2.Zero;
            /// <summary>
            /// Centre of the shape in sprite coordinates. Draw uses it with the texture centre as
            /// origin, and Update maps it through SpriteMatrix to place the hover box.
            /// </summary>
            public Vector2 m_v2Position;
            /// <summary>
            /// m_fRotation is the spin speed in degrees per second. m_fRotCurrent is the
            /// accumulated angle, wrapped once it reaches 360 and converted to radians in Draw.
            /// </summary>
            protected float m_fRotation;
            protected float m_fRotCurrent;
            /// <summary>
            /// Assigned from outside, by LoadContent for level objects. Draw calls the batch
            /// without Begin or End, so it has to run inside the game's own batch.
            /// </summary>
            public SpriteBatch m_SpriteBatch;

            /// <summary>
            /// Hit box in screen pixels, rebuilt on every Update from the transformed position and
            /// the scaled size.
            /// </summary>
            protected Rectangle m_MouseHover;

            protected float m_fScale = 1f;

            protected GcBaseGame m_Game;

            public string Name
            {
                get { return m_sName; }
            }

            public string Type
            {
                get { return m_sType; }
            }

            /// <summary>
            /// While help flashing runs, the tint alternates between the base colour and the help
            /// colour. With HelpFlash at zero, m_bFlashOn stays false and the base colour is used.
            /// </summary>
            public Color CurrentColor
            {
                get
                {
                    if (m_bFlashOn == false)
                        return m_BaseColor;
                    else
                        return m_HelpColor;
                }
            }

            public bool MouseHover
            {
                get { return m_bHighlight; }
            }

            public float Scale
            {
                get
                {
                    return m_fScale;
                }
                set
                {
                    m_fScale = value;
                }
            }

            public float Rotation
            {
                get
                {
                    return m_fRotation;
                }
                set
                {
                    m_fRotation = value;
                }
            }

            /// <summary>
            /// Width, Height and their halves are in sprite coordinates at the current Scale. The
            /// Transform variants also apply the game's XScale or YScale to give screen pixels for
            /// the hit box. Example: a 100-pixel-wide texture at Scale 0.5 with XScale 1.5 gives
            /// Width 50 and WidthTransform 75.
            /// </summary>
            public int Width
            {
                get
                {
                    return (int)(m_Texture.Width * m_fScale);
                }
            }

            public int WidthTransform
            {
                get
                {
                    return (int)(m_Texture.Width * m_Game.XScale * m_fScale);
                }
            }

            public float HalfWidth
            {
                get
                {
                    return (m_Texture.Width / 2f) * m_fScale;
                }
            }

            public float HalfWidthTransform
            {
                get
                {
                    return (m_Texture.Width / 2f) * m_fScale * m_Game.XScale;
                }
            }

            public int Height
            {
                get
                {
                    return (int)(m_Texture.Height * m_fScale);
                }
            }

            public int HeightTransform
            {
                get
                {
                    return (int)(m_Texture.Height * m_Game.YScale * m_fScale);
                }
            }

            public float HalfHeight
            {
                get
                {
                    return (m_Texture.Height / 2f) * m_fScale;
                }
            }

            public float HalfHeightTransform
            {
                get
                {
                    return (m_Texture.Height / 2f) * m_fScale * m_Game.YScale;
                }
            }

            /// <summary>
            /// m_fHelpFlashTime counts down to the next colour toggle, m_fHelpFlashInterval is the
            /// flash rate in cycles per second, and m_bFlashOn is the current phase.
            /// </summary>
            protected float m_fHelpFlashTime;
            protected float m_fHelpFlashInterval;
            protected bool m_bFlashOn;

            protected GCSound m_sSoundName;
            protected GCSound m_sSoundDescription1;
            protected GCSound m_sSoundDescription2;
            protected GCSound m_sSoundHover;
            protected GCSound m_sSoundWrong;

            /// <summary>
            /// A positive rate starts flashing in the help colour with a half period of 1/(2*rate)
            /// seconds: rate 1 toggles every 0.5 s and rate 2 every 0.25 s. Zero or a negative
            /// value stores zero and turns flashing off.
            /// </summary>
            public float HelpFlash
            {
                get { return m_fHelpFlashInterval; }
                set
                {
                    m_fHelpFlashInterval = value;
                    if( m_fHelpFlashInterval > 0f )
                    {
                        m_fHelpFlashTime = 1f / (m_fHelpFlashInterval * 2f);
                        m_bFlashOn = true;
                    }
                    else
                    {
                        m_fHelpFlashInterval = 0f;
                        m_fHelpFlashTime = 0f;
                        m_bFlashOn = false;
                    }
                }
            }

            public GCSound SoundName
            {
                get { return m_sSoundName; }
            }

            public GCSound SoundDescription1
            {
                get { return m_sSoundDescription1; }
            }

            public GCSound SoundDescription2
            {
                get { return m_sSoundDescription2; }
            }

            public GCSound SoundHover
            {
                get { return m_sSoundHover; }
            }

            public GCSound SoundWrong
            {
                get { return m_sSoundWrong; }
            }

            /// <summary>
            /// name, type and img are required; a missing one is logged and thrown. skipPres, the
            /// five sound attributes and the color, highlightColor and helpColor child elements are
            /// read only when present, otherwise the default colours stay.
            /// </summary>
            public GC6Object(GcBaseGame game, XmlElement xml)
                :
                base(game.Game)
            {
                m_Game = game;

                if (xml.HasAttribute("name") == false)
                {
                    Exception e = new Exception("Missing \"name\" attribute.");
                    CYNORIA.FWDebug.Error(e);
                    throw e;
                }
                m_sName = xml.GetAttribute("name");

                if (xml.HasAttribute("type") == false)
                {
                    Exception e = new Exception("Missing \"type\" attribute.");
                    CYNORIA.FWDebug.Error(e);
                    throw e;
                }
                m_sType = xml.GetAttribute("type");

                if (xml.HasAttribute("img") == false)
                {
                    Exception e = new Exception("Missing \"img\" attribute.");
                    CYNORIA.FWDebug.Error(e);
                    throw e;
                }

                m_Texture = new FWTexture(Game, xml.GetAttribute("img"));
                m_tHighlight = new FWTexture(Game, xml.GetAttribute("img"));
                m_tHighlight.SetAnimation("highlight");

                // Any skipPres value other than "0" counts as true. Without the attribute,
                // SkipPresent stays false.
                if (xml.HasAttribute("skipPres"))
                {
                    if (xml.GetAttribute("skipPres") == "0")
                        SkipPresent = false;
                    else
                        SkipPresent = true;
                }

                m_sSoundHover = new GCSound(Game, xml.GetAttribute("soundHover"));
                m_sSoundDescription1 = new GCSound(Game, xml.GetAttribute("soundDesc1"));
                m_sSoundDescription2 = new GCSound(Game, xml.GetAttribute("soundDesc2"));
                m_sSoundName = new GCSound(Game, xml.GetAttribute("soundName"));
                m_sSoundWrong = new GCSound(Game, xml.GetAttribute("soundWrong"));

                XmlElement xElement1 = (XmlElement)xml.SelectSingleNode("color");
                if (xElement1 != null)
                    m_BaseColor = FWHelper.ColorFromXml(xElement1);

                XmlElement xElement2 = (XmlElement)xml.SelectSingleNode("highlightColor");
                if (xElement2 != null)
                    m_HighlightColor = FWHelper.ColorFromXml(xElement2);

                XmlElement xElement3 = (XmlElement)xml.SelectSingleNode("helpColor");
                if (xElement3 != null)
                    m_HelpColor = FWHelper.ColorFromXml(xElement3);
            }

            /// <summary>
            /// Disposes both texture instances created in the constructor before the base component
            /// is disposed.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_Texture != null)
                        m_Texture.Dispose();

                    if (m_tHighlight != null)
                        m_tHighlight.Dispose();
                }

                base.Dispose(disposing);
            }

            /// <summary>
            /// Advances the spin and the help flash and recomputes hover against the mouse. The
            /// game calls this only for shapes in its on-screen list, so other shapes keep their
            /// last hover and flash state.
            /// </summary>
            public void Update(GameTime gameTime, IFWInput fwi)
            {
                // The angle grows by speed times elapsed seconds. For example, 90 degrees per
                // second over a 1/60 s frame adds 1.5 degrees.
                m_fRotCurrent += ((float)gameTime.ElapsedGameTime.TotalSeconds * m_fRotation);
                if (m_fRotCurrent >= 360f)
                    m_fRotCurrent -= 360f;

                // The box is centred on the position after the sprite matrix is applied, so it
                // matches where the shape appears on screen.
                Vector2 v2 = Vector2.Transform(m_v2Position, m_Game.SpriteMatrix);
                m_MouseHover.X = (int)(v2.X - HalfWidthTransform);
                m_MouseHover.Y = (int)(v2.Y - HalfHeightTransform);
                m_MouseHover.Width = WidthTransform;
                m_MouseHover.Height = HeightTransform;

                // only do pixel check if we have to
                if (fwi.MouseInRect(m_MouseHover) == true)
                {
                    // The per-pixel test runs only while the accumulated angle is exactly zero,
                    // which holds throughout when the level rotation is zero. A spinning shape
                    // counts as hovered anywhere inside its box.
                    if (m_fRotCurrent == 0)
                    {
                        // These factors map a screen offset inside the box back to texture pixels.
                        // For example, a 200-pixel texture shown 100 pixels wide gives scaleX 2,
                        // so a mouse 30 pixels into the box tests texture column 60.
                        float scaleX = (float)m_Texture.Width / (float)WidthTransform;
                        float scaleY = (float)m_Texture.Height / (float)HeightTransform;

                        // adjust mouse position to the scaled height and width
                        m_bHighlight = m_Texture.IsPointVisible((uint)((fwi.MouseX - m_MouseHover.X) * scaleX),
                            (uint)((fwi.MouseY - m_MouseHover.Y) * scaleY), 0xFF);
                    }
                    else
                        m_bHighlight = true;
                }
                else
                    m_bHighlight = false;

                // Plays the hover sound only on the transition from not hovered to hovered.
                if (m_bHighlightOld == false && m_bHighlight == true)
                    m_Game.PlaySound(m_sSoundHover.Sound);

                m_bHighlightOld = m_bHighlight;

                // Counts down the half period and flips m_bFlashOn each time it expires, then
                // reloads the same half period, giving a steady blink.
                if (m_fHelpFlashInterval > 0f)
                {
                    m_fHelpFlashTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fHelpFlashTime <= 0f)
                    {
                        m_fHelpFlashTime = 1f / (m_fHelpFlashInterval * 2f);
                        m_bFlashOn = !m_bFlashOn;
                    }
                }
            }

            /// <summary>
            /// Draws the base frame and, while hovered, the highlight frame with the same position,
            /// angle, origin and scale, so the two frames line up exactly.
            /// </summary>
            public override void Draw(GameTime gameTime)
            {
                m_SpriteBatch.Draw(m_Texture.Texture, m_v2Position, m_Texture.SourceRect, CurrentColor,
                    MathHelper.ToRadians(m_fRotCurrent), m_Texture.Center, Scale, SpriteEffects.None, 0);

                if (m_bHighlight == true)
                {
                    m_SpriteBatch.Draw(m_tHighlight.Texture, m_v2Position, m_tHighlight.SourceRect, m_HighlightColor,
                        MathHelper.ToRadians(m_fRotCurrent), m_tHighlight.Center, Scale, SpriteEffects.None, 0);
                }

                base.Draw(gameTime);
            }
        }

        /// <summary>
        /// Settings and shapes for one &lt;level&gt; element. It owns its objects and background
        /// and keeps the distinct types the level introduces.
        /// </summary>
        protected class GameLevel
        {
            protected int m_iLevel;
            /// <summary>
            /// Defaults used when the element omits objects, scale, rotation, moveNextLevelIn or
            /// spacing: three shapes per round, unit scale, no spin, five correct answers to finish
            /// the level, and ten pixels between cells.
            /// </summary>
            protected int m_iObjectCount = 3;
            protected float m_fScale = 1;
            protected float m_fRotation = 0;
            protected int m_iMoveNextLevelIn = 5;
            protected int m_iSpacing = 10;

            public string Level
            {
                get { return m_iLevel.ToString(); }
            }

            public int iLevel
            {
                get { return m_iLevel; }
            }

            public int ObjectCount
            {
                get { return m_iObjectCount; }
            }

            public float Scale
            {
                get { return m_fScale; }
            }

            public float Rotation
            {
                get { return m_fRotation; }
            }

            public int MoveNextLevelIn
            {
                get { return m_iMoveNextLevelIn; }
            }

            public int Spacing
            {
                get { return m_iSpacing; }
            }

            public FWTexture Background;
            protected GCSound m_Sound;
            public GCSound Sound
            {
                get { return m_Sound; }
            }

            /// <summary>
            /// Objects keyed by their name attribute, so indexing Values follows name order, not
            /// document order.
            /// </summary>
            public SortedList<string, GC6Object> m_slObjects;

            protected void ClearObjectsList()
            {
                foreach (GC6Object angobj in m_slObjects.Values)
                {
                    angobj.Dispose();
                }

                m_slObjects.Clear();
            }

            protected void ClearUniqueObjects()
            {
                m_lUniqueObjects.Clear();
            }

            /// <summary>
            /// Distinct object types in document order, skipping objects marked skipPres. This list
            /// drives the new-shape introduction and seeds the pick list.
            /// </summary>
            public List<string> m_lUniqueObjects = null;

            /// <summary>
            /// level is required. The other attributes are optional, and the float ones are parsed
            /// with the invariant culture. Each &lt;object&gt; child becomes a GC6Object; a load
            /// failure, including a duplicate name rejected by SortedList.Add, is logged and
            /// rethrown.
            /// </summary>
            public GameLevel(GcBaseGame game, XmlElement xml)
            {
                m_slObjects = new SortedList<string, GC6Object>();
                m_lUniqueObjects = new List<string>();

                if (xml.HasAttribute("level") == false)
                {
                    Exception e = new Exception("Missing \"level\" attribute!");
                    CYNORIA.FWDebug.Error(e);
                    throw e;
                }
                m_iLevel = Convert.ToInt32(xml.GetAttribute("level"));

                if (xml.HasAttribute("objects") == true)
                    m_iObjectCount = Convert.ToInt32(xml.GetAttribute("objects"));

                if (xml.HasAttribute("scale") == true)
                    m_fScale = (float)Convert.ToDouble(xml.GetAttribute("scale"), CultureInfo.InvariantCulture);

                if (xml.HasAttribute("rotation") == true)
                    m_fRotation = (float)Convert.ToDouble(xml.GetAttribute("rotation"), CultureInfo.InvariantCulture);

                if (xml.HasAttribute("moveNextLevelIn") == true)
                    m_iMoveNextLevelIn = Convert.ToInt32(xml.GetAttribute("moveNextLevelIn"));

                if (xml.HasAttribute("spacing") == true)
                    m_iSpacing = Convert.ToInt32(xml.GetAttribute("spacing"));

                if (xml.HasAttribute("background") == true)
                    Background = new FWTexture(game.Game, xml.GetAttribute("background"));

                m_Sound = new GCSound(game.Game, xml.GetAttribute("sound"));

                XmlNodeList nl = xml.SelectNodes("object");

                XmlElement xe;
                foreach (XmlNode xn in nl)
                {
                    xe = (XmlElement)xn;
                    try
                    {
                        GC6Object obj = new GC6Object(game, xe);
                        m_slObjects.Add(obj.Name, obj);

                        // A type joins the unique list the first time a non-skipped object of that
                        // type appears, so later objects of the same type add nothing.
                        if (m_lUniqueObjects.Contains(obj.Type) == false && obj.SkipPresent == false)
                            m_lUniqueObjects.Add(obj.Type);
                    }
                    catch (System.Exception e)
                    {
                        CYNORIA.FWDebug.Error("Failed to load objects!", e);
                        throw e;
                    }
                }
            }

            /// <summary>
            /// Disposes the background and every owned shape, then empties both lists.
            /// </summary>
            public void Dispose()
            {
                if( Background != null )
                    Background.Dispose();

                ClearObjectsList();
                ClearUniqueObjects();
            }
        }

        /// <summary>
        /// MARGIN is in pixels. The time constants are seconds spent in each state or step.
        /// </summary>
        protected const int MARGIN = 64;
        protected const float STARTINGLEVELTIME = 2f;
        protected const float PRESENTSHAPETIME1 = 0.75f;
        protected const float READYTIME = 1.5f;
        protected const float GOTIME = 0.5f;
        protected const float OBJECTLOADTIME = 0.2f;
        protected const float CORRECTTIME = 2f;
        protected const float WRONGTIME = 1f;
        protected const float ENDTIME = 2f;
        protected const float SHRINKTIME = 0.25f;
        protected const string FONT = "Fonts/ComicSansMS36";

        /// <summary>
        /// Step within the current state, used by PRESENTSHAPES and CORRECT. SetGameState resets it
        /// to zero.
        /// </summary>
        protected int m_iSubState;

        /// <summary>
        /// Number of shapes LOADING has revealed so far; Draw shows m_lObjects from index zero up
        /// to this count.
        /// </summary>
        protected int m_iLoadIndex;
        /// <summary>
        /// m_PickObject is the shape to find. m_iPickIndex has two uses: the slot of the target
        /// while CreateObjectList fills the staging list, and the position in the unique-type list
        /// during PRESENTSHAPES.
        /// </summary>
        protected GC6Object m_PickObject;
        protected int m_iPickIndex;

        /// <summary>
        /// Position in m_slGameLevels.Values, not the level attribute.
        /// </summary>
        protected int m_iLevel;
        protected GameLevel m_GameLevel;
        /// <summary>
        /// Correct answers so far in this level. It also indexes the pick list and the answer
        /// indicators.
        /// </summary>
        protected int m_iCorrect;

        protected GC6GameState m_eGameState;

        /// <summary>
        /// Countdown for the current state or step.
        /// </summary>
        protected float m_fTimeLeft;

        protected Vector2 m_v2TextPosition = Vector2.Zero;
        protected string m_sText = "";

        /// <summary>
        /// Remaining play time in the round, shown on screen and used for scoring and help.
        /// </summary>
        protected float m_fTimer;

        protected FWParticleEmitter m_Emmiter;

        protected Rectangle m_rScorePosition;
        protected Rectangle m_rLevelPosition;

        protected XmlElement m_xmlAnswerIndicator;

        /// <summary>
        /// Alpha tints for the background crossfade: m_cTransition1 fades the current background
        /// in, and m_cTransition2 fades the old one out.
        /// </summary>
        protected Color m_cTransition1 = Color.White;
        protected Color m_cTransition2 = Color.White;

        protected FWTexture m_BackgroundCurrent;
        protected float m_fBackgroundTrans;
        protected FWTexture m_BackgroundOld;

        /// <summary>
        /// Levels keyed by level number. m_lObjects holds the on-screen shapes in shuffled order,
        /// m_lTempObjects stages them while CreateObjectList positions them, and m_lPickObjects
        /// lists this level's targets in play order; these three lists only reference shapes owned
        /// by levels.
        /// </summary>
        protected SortedList<int, GameLevel> m_slGameLevels;
        protected List<GC6Object> m_lObjects;
        protected List<GC6Object> m_lTempObjects;
        protected List<GC6Object> m_lPickObjects;

        protected List<GCAnswerIndicator> m_lAnswerIndicators;

        /// <summary>
        /// Seconds left on m_fTimer at which the first and the second help stages begin.
        /// </summary>
        protected float m_fHelpTime1 = 10f;
        protected float m_fHelpTime2 = 5f;

        /// <summary>
        /// Countdown until the current help sound is played again.
        /// </summary>
        protected float m_fHelpSoundTime;

        protected bool m_bUseHelp;

        /// <summary>
        /// Difficulty is clamped between m_fMinDiff and m_fMaxDiff. Together with m_fBaseTime, the
        /// number of seconds per difficulty step, it sets m_fTimerTime, the length of each round.
        /// </summary>
        protected float m_fDifficulty = 3f;
        protected float m_fMaxDiff = 5f;
        protected float m_fMinDiff = 1f;
        protected float m_fBaseTime = 5f;
        protected float m_fTimerTime = 5f;

        protected GCSound m_SoundCanYouFind;
        protected GCSound m_SoundNewObjects;
        protected GCSound m_SoundCorrect;
        protected GCSound m_SoundBonus;
        protected GCSound m_SoundHelp1;
        protected GCSound m_SoundHelp2;

        public GcGameType6(Game game, XmlDocument xml, string sFileName)
            : base(game, xml, sFileName)
        {
        }

        /// <summary>
        /// Called through the options window's DifficultyChanged event. It stores the clamped
        /// difficulty in the game config, recomputes the round length and whether help is used,
        /// switches stats to the matching group, and restarts the game at NEWGAME.
        /// </summary>
        protected void DifficultyUpdate(float value)
        {
            WinOptionsGC6 winOptionsGC6 = (WinOptionsGC6)m_winOptions;

            m_fMaxDiff = winOptionsGC6.GetMaxDifficulty();
            m_fMinDiff = winOptionsGC6.GetMinDifficulty();
            m_fDifficulty = MathHelper.Clamp(value, m_fMinDiff, m_fMaxDiff);

            CYNORIA.GameConfig.SetCustomSetting(m_sXmlGameName, "difficulty", m_fDifficulty.ToString("0"));

            // The easiest difficulty gets the longest round. With min 1, max 5 and base 5, maxTime
            // is (4+1)*5 = 25; difficulty 3 then gives 25 - 5*(3-1) = 15 seconds, and difficulty 5
            // gives 5 seconds.
            float maxTime = (MathHelper.Distance(m_fMinDiff, m_fMaxDiff) + 1f) * m_fBaseTime;
            m_fTimerTime = maxTime - (m_fBaseTime * (m_fDifficulty - m_fMinDiff));

            // Help needs the round to start above m_fHelpTime1. With help starting at 10 s, a
            // 15-second round uses help and a 5-second round does not.
            if (m_fTimerTime <= m_fHelpTime1)
                m_bUseHelp = false;
            else
                m_bUseHelp = true;

            // The group name matches the groups created in Initialize; for example, difficulty 3
            // selects "Difficulty-03".
            m_Stats.SetCurrentGroupRecord("Difficulty-" + Convert.ToInt32(m_fDifficulty).ToString("00"));
            m_Stats.CreateNewPlayRecord();

            SetGameState(GC6GameState.NEWGAME, "", 0f);
        }

        /// <summary>
        /// Disposing each level also disposes its shapes and background.
        /// </summary>
        protected void ClearGameLevelsList()
        {
            foreach (GameLevel gl in m_slGameLevels.Values)
                gl.Dispose();

            m_slGameLevels.Clear();
        }

        /// <summary>
        /// Only clears the list, because the shapes belong to their GameLevel and are disposed
        /// through ClearGameLevelsList.
        /// </summary>
        protected void ClearObjectsList()
        {
            m_lObjects.Clear();
        }

        protected void ClearTempObjectsList()
        {
            m_lTempObjects.Clear();
        }

        protected void ClearPickObjectsList()
        {
            m_lPickObjects.Clear();
        }

        /// <summary>
        /// Answer indicators are created by this class, so they are disposed here as well as
        /// removed.
        /// </summary>
        protected void ClearAnswerIndicatorsList()
        {
            foreach (GCAnswerIndicator go in m_lAnswerIndicators)
                go.Dispose();

            m_lAnswerIndicators.Clear();
        }

        /// <summary>
        /// Disposes levels and indicators, empties the reference lists, and drops the background
        /// references. The backgrounds themselves are disposed through their GameLevel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearGameLevelsList();
                ClearObjectsList();
                ClearAnswerIndicatorsList();
                ClearPickObjectsList();
                ClearTempObjectsList();

                m_slGameLevels = null;
                m_lObjects = null;
                m_lAnswerIndicators = null;
                m_lPickObjects = null;
                m_lTempObjects = null;

                m_BackgroundCurrent = null;
                m_BackgroundOld = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The lists must exist before LoadXml fills m_slGameLevels. Any failure is logged and
        /// rethrown, wrapped with the original as inner exception, and base.Initialize runs only
        /// when setup succeeds.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                m_slGameLevels = new SortedList<int, GameLevel>();
                m_lObjects = new List<GC6Object>();
                m_lAnswerIndicators = new List<GCAnswerIndicator>();
                m_lPickObjects = new List<GC6Object>();
                m_lTempObjects = new List<GC6Object>();

                LoadXml();

                // Saved difficulty, default "3", parsed with the invariant culture to match the
                // whole-number text DifficultyUpdate writes.
                m_fDifficulty = (float)Convert.ToDouble(CYNORIA.GameConfig.GetCustomSetting(m_sXmlGameName, "difficulty", "3"), CultureInfo.InvariantCulture);

                m_Emmiter = m_Particle.GetEmitter("shapeExplosion");

                CreateStats();
                m_Stats.StartLine = 40f;
                // Creates one stats group per whole difficulty from m_fMinDiff to m_fMaxDiff as
                // they stand at this point, named like "Difficulty-01".
                for (int i = (int)m_fMinDiff; i <= (int)m_fMaxDiff; i++)
                {
                    m_Stats.AddGroup("Difficulty-" + i.ToString("00"));
                }

                m_winOptions = new WinOptionsGC6(Game, "Options", null, "XmlFiles/WinOptionsGC6.xml");
                WinOptionsGC6 winOptionsGC6 = (WinOptionsGC6)m_winOptions;
                // Subscribing before SetDifficulty lets any DifficultyChanged event raised by that
                // call reach DifficultyUpdate.
                winOptionsGC6.DifficultyChanged += new WinOptionsGC6._DifficultyChanged(DifficultyUpdate);
                winOptionsGC6.SetDifficulty(m_fDifficulty);
            }
            catch (System.Exception e)
            {
                FWDebug.Error(e.Message);
                throw new Exception("Failed to load the GcGameType6 XmlFile.", e);
            }

            base.Initialize();
        }

        /// <summary>
        /// Shapes and indicators draw through the game's sprite batch, which is available only
        /// after base.LoadContent. The level and score text share a 60-pixel strip across the top
        /// of the screen.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            foreach (GameLevel gl in m_slGameLevels.Values)
            {
                foreach (GC6Object go in gl.m_slObjects.Values)
                {
                    // The same batch goes to every shape of every level, because shapes from any
                    // level can appear on screen.
                    go.m_SpriteBatch = m_SpriteBatch;
                }
                foreach (GCAnswerIndicator go in m_lAnswerIndicators)
                {
                    go.m_SpriteBatch = m_SpriteBatch;
                }
            }

            m_rLevelPosition = new Rectangle(0, 0, m_ScreenWidth, 60);
            m_rScorePosition = new Rectangle(0, 0, m_ScreenWidth, 60);
        }

        /// <summary>
        /// Builds this level's ordered targets. First it takes one object for every new type,
        /// placed at random positions, then adds random objects from levels up to the current one
        /// until the list holds MoveNextLevelIn entries. No added object repeats a type already in
        /// the list.
        /// </summary>
        protected void CreatePickList()
        {
            ClearPickObjectsList();
            GC6Object obj;
            foreach (string s in m_GameLevel.m_lUniqueObjects)
            {
                obj = null;
                // Each matching object becomes the candidate, and the scan stops there with even
                // odds; if no coin flip stops it, the last match is kept. With two matches, each
                // is chosen half the time; with three, the odds are 1/2, 1/4 and 1/4.
                foreach (GC6Object go in m_GameLevel.m_slObjects.Values)
                {
                    if (go.Type == s)
                    {
                        obj = go;
                        if (FWHelper.FloatRandom(0f, 1f) < 0.5f)
                            break;
                    }
                }
                // Inserting at a random index from 0 to Count shuffles the new types among
                // themselves.
                int index = FWHelper.IntRandom(0, m_lPickObjects.Count + 1);
                m_lPickObjects.Insert(index, obj);
            }
            {
                bool bDup = false;

                // Padding picks a level by key from 1 up to m_iLevel, skipping levels that have no
                // objects, then a random object in it. If that object's type is already listed,
                // another pick is made; an accepted object goes to the front or the back with even
                // odds.
                while (m_lPickObjects.Count < m_GameLevel.MoveNextLevelIn)
                {
                    int iLevel = 0;

                    do
                    {
                        // Keyed lookup: m_slGameLevels[iLevel] uses the level number, unlike the
                        // positional Values used in CreateObjectList and Update.
                        iLevel = FWHelper.IntRandom(1, m_iLevel + 1);
                    }
                    while (m_slGameLevels[iLevel].m_slObjects.Count <= 0);

                    int iPickObj = FWHelper.IntRandom(0, m_slGameLevels[iLevel].m_slObjects.Count);

                    bDup = false;
                    foreach (GC6Object go in m_lPickObjects)
                    {
                        if (go.Type == m_slGameLevels[iLevel].m_slObjects.Values[iPickObj].Type)
                        {
                            bDup = true;
                            break;
                        }
                    }

                    if (bDup == false)
                    {
                        if (FWHelper.FloatRandom(0f, 1f) < 0.5f)
                            m_lPickObjects.Insert(0, m_slGameLevels[iLevel].m_slObjects.Values[iPickObj]);
                        else
                            m_lPickObjects.Add(m_slGameLevels[iLevel].m_slObjects.Values[iPickObj]);
                    }
                }
            }
        }

        /// <summary>
        /// Chooses a grid for m_lTempObjects for a given cell size; col receives the column count
        /// and row the row count. Starting from three columns, it sets rows = ceil(count/columns)
        /// and then columns = ceil(count/rows), widening by two columns while rows still exceed
        /// columns and the wider count fits the screen.
        /// </summary>
        protected void GetDistribution(int maxW, int maxH, out int col, out int row)
        {
            // The most cells the screen can hold, leaving one margin across and two down. When
            // there are more objects than cells, the problem is only logged and layout continues.
            int iMaxCol = (m_ScreenWidth - MARGIN) / maxW;
            int iMaxRow = (m_ScreenHeight - MARGIN - MARGIN) / maxH;
            int iMaxCells = iMaxCol * iMaxRow;

            FWDebug.Info("MAX: Col: " + iMaxCol + " Row: " + iMaxRow + " Objects: " + m_lTempObjects.Count );

            // always set rows to max, work backward...
            row = iMaxRow;
            col = iMaxCol;

            // check if we need to expand rows...
            if (m_lTempObjects.Count > iMaxCells)
            {
                FWDebug.Error("Not enough space on screen for objects of this size. Make objects smaller, or increase the screen size.");
                FWDebug.Error("Objects      : " + m_lTempObjects.Count);
                FWDebug.Error("Object Width : " + maxW);
                FWDebug.Error("Object Height: " + maxH);
                FWDebug.Error("Columns      : " + iMaxCol);
                FWDebug.Error("Rows         : " + iMaxRow);
                FWDebug.Error("Cells        : " + iMaxCells);
            }

            int expandColumn = 3;
            do
            {
                // Exactly three objects always go in a single row.
                if (m_lTempObjects.Count == 3)
                {
                    row = 1;
                    col = m_lTempObjects.Count;
                    break;
                }

                int iRemainder = 0;
                // For example, 10 objects: with 3 columns, rows = ceil(10/3) = 4 and columns =
                // ceil(10/4) = 3. Rows still exceed columns, so with 5 columns, rows = 2 and
                // columns = 5. Six objects stop at once with 2 rows of 3.
                int iResult = Math.DivRem(m_lTempObjects.Count, expandColumn, out iRemainder);

                if (iRemainder > 0)
                    iResult++;

                row = iResult;

                iResult = Math.DivRem(m_lTempObjects.Count, row, out iRemainder);

                if (iRemainder > 0)
                    iResult++;

                col = iResult;

                expandColumn += 2;
            }
            // do we need to add another column?
            while (expandColumn <= iMaxCol && row > col);

            FWDebug.Info("ACT: Col: " + col + " Row: " + row + " Objects: " + m_lTempObjects.Count);
        }

        /// <summary>
        /// Fills m_lTempObjects with ObjectCount shapes: the current target at a random slot and
        /// distinct distractors of other types elsewhere. It sizes the grid from the largest scaled
        /// shape plus spacing, sets each shape's position, then moves the shapes into m_lObjects in
        /// shuffled order.
        /// </summary>
        protected void CreateObjectList()
        {
            ClearObjectsList();

            m_iLoadIndex = 0;

            m_PickObject = null;
            m_iPickIndex = 0;

            int maxW = 0;
            int maxH = 0;
            GC6Object gc6 = null;

            while (m_lTempObjects.Count < m_GameLevel.ObjectCount)
            {
                if (m_PickObject == null)
                {
                    // The target is the pick-list entry at the number of correct answers, so each
                    // correct answer moves to the next entry.
                    m_PickObject = m_lPickObjects[m_iCorrect];
                    m_iPickIndex = FWHelper.IntRandom(0, m_GameLevel.ObjectCount);
                }

                if (m_lTempObjects.Count == m_iPickIndex)
                    gc6 = m_PickObject;
                else
                {
                    int iLevel;
                    int index;

                    // Distractors come from any level up to the current position. The pick is
                    // redrawn until the object is of a different type from the target and not
                    // already chosen.
                    do
                    {
                        iLevel = 0;

                        do
                        {
                            iLevel = FWHelper.IntRandom(0, m_iLevel + 1);
                        }
                        while (m_slGameLevels.Values[iLevel].m_slObjects.Count <= 0);

                        index = FWHelper.IntRandom(0, m_slGameLevels.Values[iLevel].m_slObjects.Count);
                    }
                    while (m_slGameLevels.Values[iLevel].m_slObjects.Values[index].Type == m_PickObject.Type ||
                        m_lTempObjects.Contains(m_slGameLevels.Values[iLevel].m_slObjects.Values[index]) == true);

                    gc6 = m_slGameLevels.Values[iLevel].m_slObjects.Values[index];
                }

                // Scale and rotation are reset on the shared instance, undoing the 2x from the
                // introduction or the 0 left by the last correct shrink.
                gc6.Scale = m_GameLevel.Scale;
                gc6.Rotation = m_GameLevel.Rotation;

                if (gc6.Height > maxH)
                    maxH = gc6.Height;

                if (gc6.Width > maxW)
                    maxW = gc6.Width;

                m_lTempObjects.Add(gc6);
            }

            // Each cell is as large as the largest shape plus the level spacing.
            maxH += m_GameLevel.Spacing;
            maxW += m_GameLevel.Spacing;
            int iRows = 0;
            int iCols = 0;

            // GetDistribution's column count lands in iRows and its row count in iCols. Below,
            // iRows is used as shapes per row and iCols as the number of rows.
            GetDistribution(maxW, maxH, out iRows, out iCols);

            float xOffSet;

            // needs to be on one line
            if (m_lTempObjects.Count == iRows)
            {
                // Centres the row inside one margin. For example, with a 1024-pixel screen, 3
                // cells of 200 and margin 64: (1024 - (600 + 64)) / 2 = 180, so the centres are
                // 280, 480 and 680.
                xOffSet = (m_ScreenWidth - ((iRows * maxW) + MARGIN)) / 2f;
                float yOffSet = MARGIN + ((m_ScreenHeight - MARGIN - MARGIN) / 2f);

                int index = 0;
                foreach (GC6Object go in m_lTempObjects)
                {
                    go.m_v2Position.X = ( maxW / 2 ) + (index * maxW) + xOffSet;
                    go.m_v2Position.Y = yOffSet;
                    index++;
                }
            }
            // we have an even number of objects... put on single lines...
            else if (Math.IEEERemainder(m_lTempObjects.Count, 2) == 0)
            {
                // Shapes fill rows left to right, and the vertical offset centres all rows between
                // the top and bottom margins.
                xOffSet = (m_ScreenWidth - ((iRows * maxW) + MARGIN)) / 2f;
                float yOffSet = (m_ScreenHeight - ((iCols * maxH) + MARGIN + MARGIN)) / 2f;

                int iCol = 0;
                int iRow = 0;
                foreach (GC6Object go in m_lTempObjects)
                {
                    if (iCol >= iRows)
                    {
                        iCol = 0;
                        if (++iRow >= iCols)
                        {
                            iCol = 0;
                            iRow = 0;
                        }
                    }

                    go.m_v2Position.X = ( maxW / 2 ) + (iCol * maxW) + xOffSet;
                    go.m_v2Position.Y = MARGIN + ( maxH / 2 ) + (iRow * maxH) + yOffSet;
                    iCol++;
                }
            }
            // we have an odd number of objects... center the last row...
            else
            {
                xOffSet = (m_ScreenWidth - ((iRows * maxW) + MARGIN)) / 2f;
                // The last row holds count - (rows - 1) * columns shapes and gets its own offset
                // so it is centred. For example, 5 shapes in rows of 3 leave 2 on the second row.
                float xOffSet2 = (m_ScreenWidth - (((m_lTempObjects.Count - ((iCols - 1) * iRows)) * maxW) + MARGIN)) / 2f;
                float yOffSet = (m_ScreenHeight - ((iCols * maxH) + MARGIN + MARGIN)) / 2f;


                int iCol = 0;
                int iRow = 0;
                foreach (GC6Object go in m_lTempObjects)
                {
                    if (iCol >= iRows)
                    {
                        iCol = 0;
                        if (++iRow >= iCols)
                        {
                            iCol = 0;
                            iRow = 0;
                        }
                    }

                    if (iRow == (iCols - 1))
                    {
                        go.m_v2Position.X = ( maxW / 2 ) + (iCol * maxW) + xOffSet2;
                    }
                    else
                    {
                        go.m_v2Position.X = ( maxW / 2 ) + (iCol * maxW) + xOffSet;
                    }

                    go.m_v2Position.Y = MARGIN + ( maxH / 2 ) + (iRow * maxH) + yOffSet;
                    iCol++;
                }
            }

            // Positions are already fixed, so inserting at random indexes only changes the order
            // in which LOADING reveals the shapes.
            foreach (GC6Object go in m_lTempObjects)
            {
                int index = FWHelper.IntRandom(0, m_lObjects.Count + 1);
                m_lObjects.Insert(index, go);
            }

            // Emptying the staging list lets the next call's fill loop start from zero.
            m_lTempObjects.Clear();
        }

        /// <summary>
        /// Counts down the round. At zero it ends the game with "Game Over!" and records a miss in
        /// the stats.
        /// </summary>
        protected void UpdateTimer(GameTime gameTime)
        {
            // just update points timer
            m_fTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_fTimer <= 0f)
            {
                SetGameState(GC6GameState.ENDTIME, "Game Over!", ENDTIME);
                m_Stats.AddToTest(0, 1);
            }
        }

        /// <summary>
        /// Resizes the indicators to MoveNextLevelIn. New ones are built from the
        /// &lt;answerIndicator&gt; element with their index as last argument; extras are disposed
        /// and removed from the end. Then every indicator is marked empty. For example, going from
        /// 5 to 3 disposes indexes 3 and 4.
        /// </summary>
        protected void CreateAnswerIndicators()
        {
            int iDiff = m_GameLevel.MoveNextLevelIn - m_lAnswerIndicators.Count;

            if (iDiff > 0)
            {
                int iOffset = m_lAnswerIndicators.Count;

                for (int i = 0; i < iDiff; i++)
                {
                    GCAnswerIndicator gcai = new GCAnswerIndicator(Game, m_xmlAnswerIndicator, iOffset + i);
                    gcai.m_SpriteBatch = m_SpriteBatch;
                    m_lAnswerIndicators.Add(gcai);
                }
            }
            else if (iDiff < 0)
            {
                for (int i = m_lAnswerIndicators.Count - Math.Abs(iDiff); i < m_lAnswerIndicators.Count; i++)
                    m_lAnswerIndicators[i].Dispose();
                m_lAnswerIndicators.RemoveRange(m_lAnswerIndicators.Count - Math.Abs(iDiff), Math.Abs(iDiff));
            }

            foreach (GCAnswerIndicator gcai in m_lAnswerIndicators)
                gcai.Full = false;
        }

        /// <summary>
        /// Changing state always restarts its step counter at zero and sets the message text and
        /// countdown.
        /// </summary>
        protected void SetGameState(GC6GameState eGameState, string text, float fTimeLeft)
        {
            m_eGameState = eGameState;
            m_iSubState = 0;

            SetTextTime(text, fTimeLeft);
        }

        /// <summary>
        /// Empty text leaves the last text position unchanged; any other text is centred on screen.
        /// </summary>
        protected void SetTextTime(string text, float fTimeLeft)
        {
            m_fTimeLeft = fTimeLeft;
            m_sText = text;

            if (m_sText != "")
            {
                m_v2TextPosition.X = (m_ScreenWidth / 2f);
                m_v2TextPosition.Y = (m_ScreenHeight / 2f);
            }
        }

        /// <summary>
        /// Plays the given help sound and repeats it after its length. If the current countdown is
        /// longer than this sound, as when moving from a longer first-stage sound to a shorter
        /// second-stage one, the sound plays at once and the countdown restarts from its length.
        /// </summary>
        protected void HelpSound(GameTime gameTime, GCSound sound)
        {
            m_fHelpSoundTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (m_fHelpSoundTime <= 0f)
            {
                PlaySound(sound.Sound);
                m_fHelpSoundTime = sound.Time;
            }

            if (sound.Time < m_fHelpSoundTime)
            {
                PlaySound(sound.Sound);
                m_fHelpSoundTime = sound.Time;
            }

        }

        /// <summary>
        /// Returns before anything else while a GUI window is open, so every timer, shape update
        /// and background fade in this class pauses.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (m_Gui.IsGuiOpen == true)
                return;

            switch (m_eGameState)
            {
                case GC6GameState.NEWGAME:
                    // Stops help flashing on a leftover target from the previous game before
                    // clearing it.
                    if (m_PickObject != null)
                    {
                        m_PickObject.HelpFlash = 0f;
                        m_PickObject = null;
                    }

                    m_iLevel = 0;
                    m_iCorrect = 0;
                    m_Stats.CreateNewPlayRecord();

                    SetGameState(GC6GameState.STARTING, "", 0f);
                    break;
                case GC6GameState.STARTING:
                    // Positional lookup by m_iLevel; the level attribute only feeds the display
                    // and stats.
                    m_GameLevel = m_slGameLevels.Values[m_iLevel];

                    m_Stats.Level = m_GameLevel.iLevel;

                    SetGameState(GC6GameState.STARTLEVEL, "Level " + m_GameLevel.Level, STARTINGLEVELTIME);
                    PlaySound(m_GameLevel.Sound.Sound);

                    // fade background
                    if (m_GameLevel.Background != null)
                    {
                        // Keeps the previous background for a crossfade that lasts
                        // STARTINGLEVELTIME. A level without a background leaves the current one
                        // in place.
                        m_BackgroundOld = m_BackgroundCurrent;
                        m_BackgroundCurrent = m_GameLevel.Background;
                        if (m_BackgroundSprite == null)
                            m_BackgroundSprite = new SpriteBatch(Game.GraphicsDevice);

                        m_fBackgroundTrans = STARTINGLEVELTIME;
                    }

                    // Resizes and empties the answer indicators for this level's number of
                    // required correct answers.
                    CreateAnswerIndicators();
                    break;
                case GC6GameState.STARTLEVEL:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0f)
                    {
                        // The pick list is rebuilt for each level. The introduction runs only when
                        // the level has types not marked skipPres, and m_iPickIndex starts at -1
                        // so the first step shows index 0.
                        CreatePickList();
                        if (m_GameLevel.m_lUniqueObjects.Count > 0)
                        {
                            SetGameState(GC6GameState.PRESENTSHAPES, "New Shapes!", m_SoundNewObjects.Time);
                            PlaySound(m_SoundNewObjects.Sound);
                            m_iPickIndex = -1;
                        }
                        else
                        {
                            SetGameState(GC6GameState.READY, "Ready!", READYTIME);
                        }
                    }
                    break;
                case GC6GameState.PRESENTSHAPES:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0f)
                    {
                        // Step 0 moves to the next unique type and shows its first object in name
                        // order, enlarged to 2x at screen centre, with its type name and name
                        // sound for PRESENTSHAPETIME1. Step 1 plays description 1 and waits for
                        // its length. After the last type, the game goes to READY.
                        switch (m_iSubState)
                        {
                            case 0:
                                // The loop body always ends in a break, so each pass advances
                                // exactly one type.
                                while (++m_iPickIndex <= m_GameLevel.m_lUniqueObjects.Count)
                                {
                                    if (m_iPickIndex == m_GameLevel.m_lUniqueObjects.Count)
                                    {
                                        SetGameState(GC6GameState.READY, "Ready!", READYTIME);
                                        break;
                                    }

                                    for (int i = 0; i < m_GameLevel.m_slObjects.Count; i++)
                                    {
                                        if (m_GameLevel.m_lUniqueObjects[m_iPickIndex] == m_GameLevel.m_slObjects.Values[i].Type)
                                        {
                                            m_PickObject = m_GameLevel.m_slObjects.Values[i];
                                            m_PickObject.Scale = 2f;
                                            m_PickObject.m_v2Position.X = m_ScreenWidth / 2f;
                                            m_PickObject.m_v2Position.Y = m_ScreenHeight / 2f;
                                            SetTextTime(m_PickObject.Type, PRESENTSHAPETIME1);
                                            PlaySound(m_PickObject.SoundName.Sound);
                                            m_iSubState = 1;
                                            break;
                                        }
                                    }

                                    break;
                                }
                                break;
                            case 1:
                                m_iSubState = 0;
                                m_fTimeLeft = m_PickObject.SoundDescription1.Time;
                                PlaySound(m_PickObject.SoundDescription1.Sound);
                                break;
                        }
                    }

                    // Space skips the rest of the introduction.
                    if (m_FWInput.KeyPressed(Keys.Space) == true)
                        SetGameState(GC6GameState.READY, "Ready!", READYTIME);
                    break;
                case GC6GameState.READY:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0)
                    {
                        PlaySound(m_SoundCanYouFind.Sound);
                        SetGameState(GC6GameState.GO, "", m_SoundCanYouFind.Time);
                    }
                    break;
                case GC6GameState.GO:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // After the can-you-find sound ends, the round's shapes are laid out, and the
                    // target's type and name sound announce it.
                    if (m_fTimeLeft <= 0)
                    {
                        CreateObjectList();
                        SetGameState(GC6GameState.LOADING, m_PickObject.Type, 0f);
                        PlaySound(m_PickObject.SoundName.Sound);
                        
                    }
                    break;
                case GC6GameState.LOADING:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // m_fTimeLeft starts at zero, so the first shape appears on the next frame and
                    // another one every OBJECTLOADTIME. For example, six shapes take five more
                    // steps, about one second. The round timer starts once all shapes are shown.
                    if (m_fTimeLeft <= 0)
                    {
                        if (++m_iLoadIndex >= m_GameLevel.ObjectCount)
                        {
                            SetGameState(GC6GameState.PLAYING, "", 0f);
                            m_fTimer = m_fTimerTime;
                            m_Stats.SetTest(m_PickObject.Type);
                        }
                        else
                            m_fTimeLeft = OBJECTLOADTIME;
                    }
                    break;
                case GC6GameState.PLAYING:
                    // Any key or mouse button 1 to 3 counts as a click on every shape currently
                    // hovered. The target moves to CORRECT; any other shape moves to WRONG, plays
                    // its wrong sound and records a miss.
                    if (m_FWInput.AnyKeyPressed() == true || 
                        m_FWInput.IsButtonPressed(1) == true || 
                        m_FWInput.IsButtonPressed(2) == true || 
                        m_FWInput.IsButtonPressed(3) == true)
                    {
                        foreach (GC6Object obj in m_lObjects)
                        {
                            if (obj.MouseHover == true)
                            {
                                if (obj == m_PickObject)
                                {
                                    SetGameState(GC6GameState.CORRECT, "", SHRINKTIME);
                                    ++m_iCorrect;
                                }
                                else
                                {
                                    SetGameState(GC6GameState.WRONG, "WRONG!", WRONGTIME);
                                    PlaySound(obj.SoundWrong.Sound);
                                    m_Stats.AddToTest(0, 1);
                                }
                            }
                        }
                    }

                    // With help enabled, the first stage (from m_fHelpTime1) flashes the target
                    // once per second and plays description 1; the second stage (from
                    // m_fHelpTime2) flashes twice per second and plays description 2. Checking
                    // HelpFlash first makes each description play once per stage, while the help
                    // sound keeps repeating.
                    if (m_bUseHelp == true && m_fTimer <= m_fHelpTime1)
                    {
                        if (m_fTimer <= m_fHelpTime2)
                        {
                            HelpSound(gameTime, m_SoundHelp2);
                            if (m_PickObject.HelpFlash != 2f)
                            {
                                m_PickObject.HelpFlash = 2f;
                                PlaySound(m_PickObject.SoundDescription2.Sound);
                            }
                        }
                        else
                        {
                            HelpSound(gameTime, m_SoundHelp1);
                            if (m_PickObject.HelpFlash != 1f)
                            {
                                m_PickObject.HelpFlash = 1f;
                                PlaySound(m_PickObject.SoundDescription1.Sound);
                            }
                        }
                    }

                    UpdateTimer(gameTime);

                    break;
                case GC6GameState.CORRECT:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // The target first shrinks to nothing over SHRINKTIME. At zero, the explosion
                    // and the correct sound start, and the three steps below follow.
                    if (m_PickObject.Scale == 0f)
                    {
                        if (m_fTimeLeft <= 0f)
                        {
                            switch (m_iSubState)
                            {
                                case 0:
                                    SetTextTime("CORRECT!", CORRECTTIME);
                                    ClearObjectsList();
                                    m_iSubState = 1;
                                    break;
                                case 1:
                                    // m_iCorrect was already raised on the click, so index
                                    // m_iCorrect - 1 is the indicator just earned.
                                    SetTextTime("", m_lAnswerIndicators[m_iCorrect - 1].SoundTime);
                                    // Score is the remaining seconds rounded to a whole number
                                    // plus a bonus of (difficulty - 1) * base time. For example,
                                    // 7.6 s left at difficulty 3 with base 5 gives 8 + (15 - 5) =
                                    // 18.
                                    int iScore = Convert.ToInt32(m_fTimer.ToString("#0")) +
                                        (int)(m_fDifficulty * m_fBaseTime - m_fBaseTime);

                                    m_Stats.Score += iScore;
                                    m_Stats.AddToTest(1, 0);
                                    m_lAnswerIndicators[m_iCorrect - 1].Full = true;
                                    m_lAnswerIndicators[m_iCorrect - 1].ShowPoints(m_fwFont, new Vector2(0, -30), 0.5f, m_cFontColor, iScore.ToString());
                                    m_iSubState = 2;
                                    break;
                                case 2:
                                    m_PickObject.HelpFlash = 0f;
                                    // While correct answers are still needed, the next target
                                    // follows. Otherwise a bonus of the whole difficulty times
                                    // MoveNextLevelIn, for example 3 * 5 = 15, is shown and added
                                    // to the score.
                                    if (m_GameLevel.MoveNextLevelIn > m_iCorrect)
                                    {
                                        SetGameState(GC6GameState.READY, "Ready!", READYTIME);
                                    }
                                    else
                                    {
                                        int iFinalScore = (int)m_fDifficulty * m_GameLevel.MoveNextLevelIn;

                                        SetGameState(GC6GameState.ENDLEVEL, m_fDifficulty.ToString( "0" ) + " * "
                                            + m_GameLevel.MoveNextLevelIn.ToString() + " = " + iFinalScore.ToString() + " Points!",
                                            m_SoundBonus.Time);

                                        PlaySound(m_SoundBonus.Sound);
                                        m_Stats.Score += iFinalScore;
                                    }
                                    break;
                            }
                        }
                    }
                    else if (m_PickObject.Scale > 0f)
                    {
                        // The fraction of shrink time elapsed scales the level size down linearly.
                        // With 0.125 s left, r is 0.5 and the target is at half size.
                        float r = (SHRINKTIME - m_fTimeLeft) / SHRINKTIME;
                        m_PickObject.Scale = m_GameLevel.Scale * (1f - r);

                        if (m_PickObject.Scale <= 0f)
                        {
                            m_PickObject.Scale = 0f;
                            m_Emmiter.SetPosition(m_PickObject.m_v2Position.X, m_PickObject.m_v2Position.Y);
                            m_Emmiter.Enable();

                            PlaySound(m_SoundCorrect.Sound);
                        }
                    }

                    break;
                case GC6GameState.WRONG:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                    // The round timer keeps running during the WRONG message, so a miss also costs
                    // time.
                    if (m_fTimeLeft <= 0f)
                    {
                        SetGameState(GC6GameState.PLAYING, "", 0f);
                    }

                    UpdateTimer(gameTime);

                    break;
                case GC6GameState.ENDLEVEL:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0f)
                    {
                        m_iCorrect = 0;
                        // On the last level m_iLevel does not advance, so that level repeats.
                        if (m_iLevel < m_slGameLevels.Count - 1)
                            m_iLevel++;

                        SetGameState(GC6GameState.STARTING, "Ready!", 0f);
                    }
                    break;
                case GC6GameState.ENDTIME:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0f)
                    {
                        // Stops any help flashing on the target before returning to NEWGAME and
                        // showing the description window.
                        m_PickObject.HelpFlash = 0f;

                        SetGameState(GC6GameState.NEWGAME, "", 0f);
                        ClearObjectsList();

                        m_winDesc.ShowWindow();
                    }
                    break;
            }

            // update background fade...
            if (m_fBackgroundTrans >= 0f)
            {
                // The fade level b goes from 255 to 0 as m_fBackgroundTrans runs out. One second
                // into the two-second fade b is 127, so the old and new backgrounds are roughly
                // half each. Once clamped to zero, this block keeps running and leaves the current
                // background opaque.
                m_fBackgroundTrans -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fBackgroundTrans < 0f)
                    m_fBackgroundTrans = 0f;

                byte b = (byte)(0xFF * (m_fBackgroundTrans / STARTINGLEVELTIME));

                m_cTransition2 = new Color(0xff, 0xff, 0xff, b);
                m_cTransition1 = new Color(0xff, 0xff, 0xff, (byte)(0xff - b));
            }

            // Only shapes in m_lObjects get hover, spin and flash updates.
            foreach (GC6Object go in m_lObjects)
            {
                go.Update(gameTime, m_FWInput);
            }

            foreach (GCAnswerIndicator go in m_lAnswerIndicators)
            {
                go.Update(gameTime);
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Backgrounds are drawn first with their own batch. Shapes and message text depend on the
        /// state, while indicators, level and score are drawn in every state, which relies on
        /// LoadXml having set m_GameLevel.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            PreDraw(gameTime);

            if (m_BackgroundCurrent != null)
            {
                // The old background fades out under the new one only while a crossfade is
                // running.
                m_BackgroundSprite.Begin( SpriteBlendMode.AlphaBlend );

                if (m_BackgroundOld != null && m_fBackgroundTrans > 0f)
                {
                    m_BackgroundSprite.Draw(m_BackgroundOld.Texture,
                        new Rectangle(0, 0, m_ScreenWidthTrue, m_ScreenHeightTrue), m_cTransition2);
                }

                m_BackgroundSprite.Draw(m_BackgroundCurrent.Texture,
                    new Rectangle(0, 0, m_ScreenWidthTrue, m_ScreenHeightTrue), m_cTransition1);

                m_BackgroundSprite.End();
            }

            if (m_Gui.IsGuiOpen == false)
            {
                switch (m_eGameState)
                {
                    case GC6GameState.PRESENTSHAPES:
                        if (m_PickObject != null)
                            m_PickObject.Draw(gameTime);

                        m_fwFont.DrawText(m_SpriteBatch, m_sText, m_v2TextPosition, m_cFontColor, m_fFontScale);
                        break;
                    case GC6GameState.STARTLEVEL:
                    case GC6GameState.READY:
                    case GC6GameState.GO:
                    case GC6GameState.ENDTIME:
                        m_fwFont.DrawText(m_SpriteBatch, m_sText, m_v2TextPosition, m_cFontColor, m_fFontScale);
                        break;
                    case GC6GameState.ENDLEVEL:
                        m_fwFont.DrawText(m_SpriteBatch, "Difficulty Bonus!",
                            new Vector2(m_v2TextPosition.X, m_v2TextPosition.Y - m_fwFont.LineHeight),
                            m_cFontColor, m_fFontScale);

                        m_fwFont.DrawText(m_SpriteBatch, m_sText, m_v2TextPosition, m_cFontColor, m_fFontScale);
                        break;
                    case GC6GameState.LOADING:
                        // Shows only the shapes LOADING has counted so far, in the shuffled list
                        // order.
                        for (int i = 0; i < m_iLoadIndex; i++)
                        {
                            m_lObjects[i].Draw(gameTime);
                        }
                        break;
                    case GC6GameState.PLAYING:
                        foreach (GC6Object go in m_lObjects)
                        {
                            go.Draw(gameTime);
                        }

                        m_fwFont.DrawText(m_SpriteBatch, m_fTimer.ToString("#0"), m_rScorePosition, HorizJust.Center, VertJust.Top, m_cFontColor, m_fFontScale);
                        break;
                    case GC6GameState.WRONG:
                    case GC6GameState.CORRECT:
                        foreach (GC6Object go in m_lObjects)
                        {
                            go.Draw(gameTime);
                        }

                        m_fwFont.DrawText(m_SpriteBatch, m_sText, m_v2TextPosition, m_cFontColor, m_fFontScale);
                        m_fwFont.DrawText(m_SpriteBatch, m_fTimer.ToString("#0"), m_rScorePosition, HorizJust.Center, VertJust.Top, m_cFontColor, m_fFontScale);
                        break;
                }
            }

            foreach (GCAnswerIndicator go in m_lAnswerIndicators)
            {
                go.Draw(gameTime);
            }

            // The level label is drawn at the strip's top-left corner and the score is
            // right-aligned in the same strip, while the round timer is centred there.
            m_fwFont.DrawText(m_SpriteBatch, "Level: " + m_GameLevel.Level, m_rLevelPosition.X, m_rLevelPosition.Y, m_cFontColor, m_fFontScale);
            m_fwFont.DrawText(m_SpriteBatch, "Score: " + m_Stats.Score.ToString("#,0"), m_rScorePosition, HorizJust.Right, VertJust.Top, m_cFontColor, m_fFontScale);

            PostDraw(gameTime);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Reads the optional help times and base time and the optional general sounds, requires
        /// the &lt;answerIndicator&gt; element, and builds every &lt;level&gt;, then selects the
        /// first level.
        /// </summary>
        protected override void LoadXml()
        {
            base.LoadXml();

            XmlElement xeRoot = m_xmlDoc.DocumentElement;
            if (xeRoot.HasAttribute("helpTime1") == true)
                m_fHelpTime1 = (float)Convert.ToDouble(xeRoot.GetAttribute("helpTime1"), CultureInfo.InvariantCulture);

            if (xeRoot.HasAttribute("helpTime2") == true)
                m_fHelpTime2 = (float)Convert.ToDouble(xeRoot.GetAttribute("helpTime2"), CultureInfo.InvariantCulture);

            // Every answer indicator is built from this element, so without it the game cannot
            // start.
            m_xmlAnswerIndicator = (XmlElement)xeRoot.SelectSingleNode("answerIndicator");
            if (m_xmlAnswerIndicator == null)
            {
                Exception e = new Exception("Missing <answerIndicator> element.");
                FWDebug.Error(e);
                throw e;
            }

            if (xeRoot.HasAttribute("baseTime") == true)
                m_fBaseTime = (float)Convert.ToDouble(xeRoot.GetAttribute("baseTime"), CultureInfo.InvariantCulture);

            // The general sounds are created only when a <generalSounds> element exists.
            XmlElement xeSounds = (XmlElement)xeRoot.SelectSingleNode("generalSounds");

            if (xeSounds != null)
            {
                m_SoundCanYouFind = new GCSound(Game, xeSounds.GetAttribute("canYouFind"));
                m_SoundNewObjects = new GCSound(Game, xeSounds.GetAttribute("newObjectSound"));
                m_SoundCorrect = new GCSound(Game, xeSounds.GetAttribute("correctFound"));
                m_SoundBonus = new GCSound(Game, xeSounds.GetAttribute("bonusSound"));
                m_SoundHelp1 = new GCSound(Game, xeSounds.GetAttribute("helpSound1"));
                m_SoundHelp2 = new GCSound(Game, xeSounds.GetAttribute("helpSound2"));
            }

            XmlNodeList nl = xeRoot.SelectNodes("level");

            XmlElement xe;
            foreach (XmlNode xn in nl)
            {
                xe = (XmlElement)xn;
                try
                {
                    GameLevel gl = new GameLevel(this, xe);
                    // Levels are keyed by their level attribute, so a repeated number makes Add
                    // throw; the error is logged and rethrown.
                    m_slGameLevels.Add(gl.iLevel, gl);
                }
                catch (System.Exception e)
                {
                    FWDebug.Error("Failed to load levels.", e);
                    throw e;
                }
            }

            // Starts at the first level in key order, so Draw has a level before play begins.
            m_iLevel = 0;
            m_GameLevel = m_slGameLevels.Values[m_iLevel];
        }
    }
}
