/*
 * Runs a counting game in which levels read from XML set how many objects appear on screen. The
 * player first watches one group being counted aloud item by item, then sees groups of different
 * sizes and must click or type how many there are. Update drives a state machine made of
 * m_eGameState and a step counter m_iSubState: each timed step counts m_fTimeLeft down and
 * advances when it reaches zero. CreateCountList picks the counts for a level,
 * CreateCountObjectLists lays out sprites for one count, and CreateAnswerList builds clickable
 * numbers; both clicks and typed digits end in AnswerClicked. LoadXml, called from Initialize,
 * must fill the levels, sounds and item images before the first Update.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace TorvaVel
{
    /// <summary>
    /// Depends on members inherited from GcBaseGame, such as m_Stats, m_Gui, m_fwFont,
    /// m_SpriteBatch, m_FWInput, the screen sizes and PreDraw/PostDraw, to keep score, draw and
    /// read input.
    /// </summary>
    class GcGameType8 : GcBaseGame
    {
        /// <summary>
        /// Update moves through these in order: NEWGAME, STARTING, STARTLEVEL, PRESENT, READY, GO,
        /// PLAYING, then CORRECT or WRONG. CORRECT goes back to READY or on to ENDLEVEL, which
        /// returns to STARTING; WRONG goes back to PLAYING or on to ENDGAME, which returns to
        /// NEWGAME.
        /// </summary>
        public enum GC8GameState
        {
            NEWGAME = 0,
            STARTING = 1,
            STARTLEVEL = 2,
            PRESENT = 3,
            READY = 4,
            GO = 5,
            PLAYING = 6,

            ENDTIME = 7,

            WRONG = 8,
            CORRECT = 9,

            ENDGAME = 10,
            ENDLEVEL = 11
        };
        /// <summary>
        /// A new instance starts in NEWGAME because an enum field defaults to the member whose
        /// value is 0.
        /// </summary>
        protected GC8GameState m_eGameState;
        /// <summary>
        /// Step number inside a multi-step state such as PRESENT, CORRECT, WRONG or ENDLEVEL.
        /// SetGameState resets it to 0, and SetTextTime leaves it alone.
        /// </summary>
        protected int m_iSubState;
        /// <summary>
        /// XML templates handed, together with an index, to every GCAnswerIndicator built in
        /// CreateTurnIndicators. LoadXml throws if either one is missing.
        /// </summary>
        protected XmlElement m_xmlAnswerIndicators;
        protected XmlElement m_xmlLivesIndicators;
        #region DEFAULT VARIABLES
        protected float m_fHelpSoundTime;
        protected float m_fHelpTime1 = 10.0f;
        protected float m_fHelpTime2 = 5.0f;
        /// <summary>
        /// Seconds left in the current timed step. Each timed state subtracts the frame's elapsed
        /// time and acts once the value is at or below zero.
        /// </summary>
        protected float m_fTimeLeft;
        /// <summary>
        /// Digits the player has typed for the current round. It is emptied when a guess is
        /// accepted and drawn at the centre of the screen during play.
        /// </summary>
        protected string m_sAnswer = String.Empty;
        /// <summary>
        /// Zero means no guess is waiting. AnswerClicked ignores input while this is non-zero, and
        /// it is reset in the first WRONG step and in the last CORRECT step.
        /// </summary>
        protected int m_iLastGuess;
        protected string m_sText = String.Empty;
        /// <summary>
        /// How many objects have been counted aloud so far in PRESENT; Draw shows exactly that many
        /// of the demonstration objects.
        /// </summary>
        protected int m_iLastCount;
        /// <summary>
        /// Idle seconds after a typed digit before the typed answer is submitted automatically.
        /// </summary>
        protected const float ANSWERSTRINGTIME = 1.0f;
        /// <summary>
        /// Longer idle wait, used when the correct answer has two or more digits and only one has
        /// been typed.
        /// </summary>
        protected const float ANSWERSTRINGTIME2 = 5.0f;
        /// <summary>
        /// Countdown toward automatic submission of m_sAnswer. It restarts with every digit typed.
        /// </summary>
        protected float m_fAnswerStringTime;
        /// <summary>
        /// Pixel margin subtracted from the screen size in GetDistribution and added around the
        /// object grid in CreateCountObjectLists.
        /// </summary>
        protected const int MARGIN = 10;
        /// <summary>
        /// Length in seconds of the background cross-fade, and the divisor that turns the remaining
        /// fade time into an alpha value.
        /// </summary>
        protected const float STARTINGLEVELTIME = 2.0f;
        /// <summary>
        /// Passed as the Y part of the vector given to ShowPoints when a floating points label is
        /// shown.
        /// </summary>
        protected const float POINSTSPEED = -30.0f;
        #endregion

        #region GAME LEVEL
        /// <summary>
        /// Settings for one level, read from a &lt;level&gt; element. The "level" and "objects"
        /// attributes are required; every other attribute keeps the field default below when
        /// absent.
        /// </summary>
        protected class GC8GameLevel
        {
            protected int m_iLevel;
            /// <summary>
            /// Largest count of the level. PRESENT counts exactly this many objects, and
            /// CreateCountList draws every other count of the level at or below it.
            /// </summary>
            protected int m_iObjectCount;
            protected float m_fScale = 1.0f;
            /// <summary>
            /// Rounds to win before the level ends. It is also the length of the count list and the
            /// number of answer indicators.
            /// </summary>
            protected int m_iMoveNextLevelIn = 5;
            /// <summary>
            /// Wrong answers that can be absorbed, shown as lives indicators; lives left at the end
            /// of a level become bonus points.
            /// </summary>
            protected int m_iLives = 3;
            /// <summary>
            /// Number of number choices to show. Values of 3 or less take the simple neighbour path
            /// in CreateAnswerList.
            /// </summary>
            protected int m_iAnswerOptions = 3;
            /// <summary>
            /// Extra pixels added to the widest answer's width to space the answer choices apart.
            /// </summary>
            protected int m_iAnswerBuffer = 10;
            /// <summary>
            /// How far below ObjectCount the round counts may go, never below 1. It is also how far
            /// above ObjectCount some wrong choices may reach.
            /// </summary>
            protected int m_iRange = 1000;
            protected CYNORIA.FWTextures.FWTexture m_fwBackground;
            #region ACCESSORS
            public int iLevel { get { return m_iLevel; } }
            public string sLevel { get { return m_iLevel.ToString(); } }
            public int ObjectCount { get { return m_iObjectCount; } }
            public float Scale { get { return m_fScale; } }
            public int MoveNextLevelIn { get { return m_iMoveNextLevelIn; } }
            public int Lives { get { return m_iLives; } }
            public int AnswerOptions { get { return m_iAnswerOptions; } }
            public int AnswerBuffer { get { return m_iAnswerBuffer; } }
            public int Range { get { return m_iRange; } }
            public CYNORIA.FWTextures.FWTexture Background { get { return m_fwBackground; } }
            #endregion
            public GCSound SoundLevel;
            public GCSound SoundNewObj;
            public GCSound SoundLastTime;
            #region CONSTRUCTORS
            /// <summary>
            /// Reads the attributes in order. A missing required attribute or a badly formed number
            /// throws; the error is logged and wrapped, so the caller always sees "Failed to load
            /// the GC8GameLevel" with the cause inside.
            /// </summary>
            public GC8GameLevel(Game game, XmlElement xml)
            {
                try
                {
                    if (!xml.HasAttribute("level"))
                    {
                        throw new Exception("Missing \"level\" attribute.");
                    }
                    else
                    {
                        m_iLevel = Convert.ToInt32(xml.GetAttribute("level"));
                        CYNORIA.FWDebug.Info("Loading level: " + sLevel);
                    }
                    if (!xml.HasAttribute("objects"))
                    {
                        throw new Exception("Missing \"objects\" attribute.");
                    }
                    else
                        m_iObjectCount = Convert.ToInt32(xml.GetAttribute("objects"));

                    // Parsed with the invariant culture so that "0.5" reads the same under any
                    // system locale.
                    if (xml.HasAttribute("scale"))
                        m_fScale = (float)Convert.ToDouble(xml.GetAttribute("scale"), CultureInfo.InvariantCulture);

                    if (xml.HasAttribute("moveNextLevelIn"))
                        m_iMoveNextLevelIn = Convert.ToInt32(xml.GetAttribute("moveNextLevelIn"));

                    if (xml.HasAttribute("lives"))
                        m_iLives = Convert.ToInt32(xml.GetAttribute("lives"));

                    if (xml.HasAttribute("answerOptions"))
                        m_iAnswerOptions = Convert.ToInt32(xml.GetAttribute("answerOptions"));

                    if (xml.HasAttribute("answerBuffer"))
                        m_iAnswerBuffer = Convert.ToInt32(xml.GetAttribute("answerBuffer"));

                    if (xml.HasAttribute("range"))
                        m_iRange = Convert.ToInt32(xml.GetAttribute("range"));

                    if (xml.HasAttribute("background"))
                        m_fwBackground = new CYNORIA.FWTextures.FWTexture(game, xml.GetAttribute("background"));

                    // These three are read without a presence check. GetAttribute gives an empty
                    // string for an absent attribute, and that string goes to GCSound as is.
                    SoundLevel = new GCSound(game, xml.GetAttribute("sound"));
                    SoundNewObj = new GCSound(game, xml.GetAttribute("soundNewObj"));
                    SoundLastTime = new GCSound(game, xml.GetAttribute("soundLastTime"));
                }
                catch (Exception e)
                {
                    CYNORIA.FWDebug.Error(e);
                    throw new Exception("Failed to load the GC8GameLevel.", e);
                }
            }

            #endregion
            #region DISPOSE

            /// <summary>
            /// Releases only the background texture; the level's sounds are left alone.
            /// </summary>
            public void Dispose()
            {
                if (m_fwBackground != null)
                    m_fwBackground.Dispose();
            }

            #endregion
        }
        /// <summary>
        /// Disposes every level, which releases its background, before emptying the list.
        /// </summary>
        protected void ClearGameLevelsList()
        {
            foreach (GC8GameLevel level in m_slGameLevels.Values)
                level.Dispose();
            m_slGameLevels.Clear();
        }
        #endregion
        #region GC8ITEM
        /// <summary>
        /// One kind of picture a count object can show. Both "name" and "img" are required, and the
        /// constructor throws plainly without wrapping.
        /// </summary>
        protected class GC8Item
        {
            public CYNORIA.FWTextures.FWTexture Texture;
            public string Name = "?";

            public GC8Item(Game game, XmlElement xml)
            {
                if (!xml.HasAttribute("name"))
                    throw new Exception("Missing \"name\" attribute.");
                else
                    Name = xml.GetAttribute("name");

                if (!xml.HasAttribute("img"))
                    throw new Exception("Missing \"img\" attribute.");
                else
                    Texture = new CYNORIA.FWTextures.FWTexture(game, xml.GetAttribute("img"));
            }

            public void Dispose()
            {
                if (Texture != null)
                    Texture.Dispose();
            }
        }
        /// <summary>
        /// Releases each item's texture, then empties the pool.
        /// </summary>
        protected void ClearCountItemsList()
        {
            foreach (GC8Item item in m_lCountItems)
                item.Dispose();
            m_lCountItems.Clear();
        }
        /// <summary>
        /// Pool of item images. CreateCountObjectLists picks one at random for each object, so the
        /// pool must hold at least one item before any round starts.
        /// </summary>
        protected List<GC8Item> m_lCountItems;
        #endregion
        #region GC8COUNTOBJECT
        /// <summary>
        /// A sprite to be counted. It adds itself to Game.Components so the game calls its Update
        /// every frame, but it is a plain GameComponent, so drawing happens only when
        /// GcGameType8.Draw calls its Draw.
        /// </summary>
        protected class GC8CountObject : GameComponent
        {
            public GC8Item Item;
            /// <summary>
            /// Texture size multiplied by Scale and truncated to whole pixels.
            /// CreateCountObjectLists uses the largest of these as the grid cell size.
            /// </summary>
            public int Width { get { return (int)(Item.Texture.Width * Scale); } }
            public int Height { get { return (int)(Item.Texture.Height * Scale); } }
            public Vector2 Position = Vector2.Zero;
            /// <summary>
            /// Replaced by the level's Scale as soon as the object is created in
            /// CreateCountObjectLists.
            /// </summary>
            public float Scale = .5f;
            /// <summary>
            /// Stays zero, so the sprite stands still, until SetRandomVelocity runs in the CORRECT
            /// state.
            /// </summary>
            protected Vector2 m_v2Velocity = Vector2.Zero;

            public GC8CountObject(Game game, GC8Item item) : base(game)
            {
                Item = item;

                Game.Components.Add(this);
            }

            /// <summary>
            /// Removes the sprite from Game.Components so the game stops updating it once it has
            /// been cleared from the list.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    Game.Components.Remove(this);

                base.Dispose(disposing);
            }

            /// <summary>
            /// Gives each axis a random sign, with the magnitude drawn from the 200 to 300 range,
            /// then caps the vector's length at 300. For example, (250, -250) has length about
            /// 353.6, so it is normalized to about (0.707, -0.707) and scaled to about (212.1,
            /// -212.1).
            /// </summary>
            public void SetRandomVelocity()
            {
                if (CYNORIA.FWHelper.FloatRandom(0.0f, 1.0f) <= 0.5f)
                    m_v2Velocity.X = CYNORIA.FWHelper.FloatRandom(-300, -200);
                else
                    m_v2Velocity.X = CYNORIA.FWHelper.FloatRandom(200, 300);

                if (CYNORIA.FWHelper.FloatRandom(0.0f, 1.0f) <= 0.5f)
                    m_v2Velocity.Y = CYNORIA.FWHelper.FloatRandom(-300, -200);
                else
                    m_v2Velocity.Y = CYNORIA.FWHelper.FloatRandom(200, 300);

                if (m_v2Velocity.Length() > 300)
                {
                    m_v2Velocity.Normalize();
                    m_v2Velocity.X = m_v2Velocity.X * 300;
                    m_v2Velocity.Y = m_v2Velocity.Y * 300;
                }
            }

            /// <summary>
            /// Moves by velocity times elapsed seconds, so speed does not depend on frame rate. At
            /// 300 per second and a 1/60 second frame, X changes by 5.
            /// </summary>
            public override void Update(GameTime gameTime)
            {
                if (m_v2Velocity != Vector2.Zero)
                {
                    float fElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
                    Position.X = Position.X + fElapsedTime * m_v2Velocity.X;
                    Position.Y = Position.Y + fElapsedTime * m_v2Velocity.Y;
                }

                base.Update(gameTime);
            }

            /// <summary>
            /// Draws the texture centred on Position, because the origin is the texture's Center,
            /// at Scale and layer depth 0.5 on the batch the caller passes in.
            /// </summary>
            public void Draw(SpriteBatch sb)
            {
                sb.Draw(Item.Texture.Texture, Position,
                    Item.Texture.SourceRect, Color.White, 0.0f,
                    Item.Texture.Center, Scale, SpriteEffects.None, .5f);
            }
        }
        /// <summary>
        /// Disposing each sprite also takes it out of Game.Components, so stale sprites stop
        /// moving.
        /// </summary>
        protected void ClearCountObjectsList()
        {
            foreach (GC8CountObject item in m_lCountObjects)
                item.Dispose();
            m_lCountObjects.Clear();
        }
        /// <summary>
        /// Sprites for the current display: the full demonstration group in PRESENT, then one
        /// round's group from READY on.
        /// </summary>
        protected List<GC8CountObject> m_lCountObjects;

        #endregion
        #region ANSWEROBJECT
        /// <summary>
        /// A number drawn with a font that the player can click. It adds itself to Game.Components,
        /// so its Update tests the mouse every frame and raises Clicked with its value.
        /// </summary>
        protected class GC8AnswerObject : GameComponent
        {
            public delegate void _Clicked(int iValue);
            public _Clicked Clicked;
            protected int iValue;
            /// <summary>
            /// The Value, Scale and Position setters call DataChange so that the size and rectangle
            /// stay in step. Writing the backing fields directly would leave Width and Height
            /// stale.
            /// </summary>
            public int Value { get { return iValue; } set { iValue = value; DataChange(); } }
            public string sValue { get { return iValue.ToString(); } }

            protected float fScale = 1.0f;
            public float Scale { get { return fScale; } set { fScale = value; DataChange(); } }

            public Color cColor = Color.Gray;
            public Color cColorHighlight = Color.White;

            protected Vector2 v2Position = Vector2.Zero;
            public Vector2 Position { get { return v2Position; } set { v2Position = value; DataChange(); } }

            protected CYNORIA.FWText.FWFont m_fwFont;

            protected Rectangle rectPosition = Rectangle.Empty;

            protected int m_Width;
            public int Width { get { return m_Width; } }

            /// <summary>
            /// Width in screen pixels after the game's X scale, matching the transformed position
            /// used for mouse testing in Update.
            /// </summary>
            public int WidthTransform { get { return (int)(m_Width * m_Game.XScale); } }
            public float HalfWidthTransform { get { return (m_Width / 2.0f) * m_Game.XScale; } }

            protected int m_Height;
            public int Height { get { return m_Height; } }

            public int HeightTransform { get { return (int)(m_Height * m_Game.YScale); } }
            public float HalfHeightTransform { get { return (m_Height / 2.0f) * m_Game.YScale; } }

            protected CYNORIA.FWInput.IFWInput m_Input;
            protected bool m_bMouseHover;
            /// <summary>
            /// Mouse hit rectangle in screen coordinates, rebuilt on every Update.
            /// </summary>
            protected Rectangle m_MouseHover;

            protected GcBaseGame m_Game;

            /// <summary>
            /// Fetches the IFWInput service, stores the style, and runs DataChange before
            /// registering. Because of this, Width is ready as soon as the constructor returns,
            /// which CreateAnswerList depends on.
            /// </summary>
            public GC8AnswerObject(GcBaseGame game, int value, float scale,
                Color color, Color highlight,
                CYNORIA.FWText.FWFont fwFont) : base(game.Game)
            {
                m_Game = game;

                m_Input = (CYNORIA.FWInput.IFWInput)Game.Services.GetService(typeof(CYNORIA.FWInput.IFWInput));

                iValue = value;
                fScale = scale;
                cColor = color;
                cColorHighlight = highlight;
                m_fwFont = fwFont;

                DataChange();

                Game.Components.Add(this);
            }

            /// <summary>
            /// Measures the value's text and builds a rectangle centred on the position. For
            /// example, a measured width of 40 and a line height of 30 at scale 1, with position
            /// (100, 200), give a rectangle at (80, 185) sized 40 by 30; Width / 2 uses integer
            /// division.
            /// </summary>
            protected void DataChange()
            {
                m_Width = (int)m_fwFont.MeasureText(sValue, fScale);
                m_Height = (int)(m_fwFont.LineHeight * fScale);

                rectPosition.X = (int)(v2Position.X - Width / 2);
                rectPosition.Y = (int)(v2Position.Y - Height / 2);

                rectPosition.Width = Width;
                rectPosition.Height = Height;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    Game.Components.Remove(this);

                base.Dispose(disposing);
            }

            /// <summary>
            /// Maps the logical position through SpriteMatrix into screen space, then centres a
            /// rectangle of the scaled size on it. With a matrix that halves everything, position
            /// (400, 300), width 40 and XScale 0.5, the hit box starts at X 190 and is 20 wide.
            /// </summary>
            public override void Update(GameTime gameTime)
            {
                Vector2 v2Transform = Vector2.Transform(v2Position, m_Game.SpriteMatrix);

                m_MouseHover.X = (int)(v2Transform.X - HalfWidthTransform);
                m_MouseHover.Y = (int)(v2Transform.Y - HalfHeightTransform);

                m_MouseHover.Width = WidthTransform;
                m_MouseHover.Height = HeightTransform;

                if (m_Input.MouseInRect(m_MouseHover))
                {
                    m_bMouseHover = true;

                    // A press counts only while the pointer is over this number, and nothing is
                    // raised when no handler is attached.
                    if (m_Input.IsButtonPressed() && Clicked != null)
                        Clicked(iValue);
                }
                else
                {
                    m_bMouseHover = false;
                }

                base.Update(gameTime);
            }

            /// <summary>
            /// Uses the highlight colour while the mouse was over the number at the last Update.
            /// </summary>
            public void Draw(SpriteBatch sb)
            {
                if (m_bMouseHover)
                    m_fwFont.DrawText(sb, sValue, v2Position, cColorHighlight, fScale);
                else
                    m_fwFont.DrawText(sb, sValue, v2Position, cColor, fScale);
            }
        }
        /// <summary>
        /// Disposing each choice also removes it from Game.Components, so removed choices stop
        /// responding to clicks.
        /// </summary>
        protected void ClearAnswerObjectsList()
        {
            foreach (GC8AnswerObject item in m_slAnswerObjects.Values)
                item.Dispose();
            m_slAnswerObjects.Clear();
        }
        /// <summary>
        /// Keyed by the number shown. Keys are unique and sorted, so the same number cannot appear
        /// twice and the choices are laid out in ascending order.
        /// </summary>
        protected SortedList<int, GC8AnswerObject> m_slAnswerObjects;
        #endregion
        #region MEMO VARIABLES: Used to help remember specific values.
        protected float m_fTimerTime = 5.0f;
        protected float m_answerScale = 1.0f;
        /// <summary>
        /// Vertical position shared by all answer choices. LoadXml falls back to 100 when no value
        /// is given.
        /// </summary>
        protected CYNORIA.FWVarType m_answerYPos;
        protected Color m_answerColor = Color.Gray;
        protected Color m_answerHighlight = Color.White;
        /// <summary>
        /// Points for each correct answer. Bonus points in ENDLEVEL are whole multiples of this
        /// value.
        /// </summary>
        protected int m_iBasePoints = 5;
        /// <summary>
        /// Where the score text is drawn; read from the "position" attribute of &lt;score&gt;.
        /// </summary>
        protected Vector2 m_v2ScorePosition = Vector2.Zero;
        protected float m_fScoreScale = 1.0f;
        /// <summary>
        /// Background cross-fade: the current and previous level textures, the fade seconds left,
        /// and the alpha colours for the new layer (m_cTransition1) and the old one
        /// (m_cTransition2).
        /// </summary>
        protected CYNORIA.FWTextures.FWTexture m_BackgroundCurrent;
        protected float m_fBackgroundTrans = 0.0f;
        protected Color m_cTransition1 = Color.White;
        protected Color m_cTransition2 = Color.White;
        protected CYNORIA.FWTextures.FWTexture m_BackgroundOld;
        #endregion
        #region SOUNDS
        /// <summary>
        /// How many spare lives have already been turned into bonus points in ENDLEVEL; set back to
        /// 0 before the next level starts.
        /// </summary>
        protected int m_iBonusCount;
        protected GCSound m_SoundWrong1;
        protected GCSound m_SoundWrong2;
        protected GCSound m_SoundCorrect;
        protected GCSound m_SoundNowYou;
        protected GCSound m_SoundHowMany;
        #endregion
        #region ANSWER INDICATORS
        /// <summary>
        /// One indicator per round of the level. An indicator is marked Full when its round is
        /// answered correctly.
        /// </summary>
        protected List<GCAnswerIndicator> m_lAnswerIndicators;
        protected void ClearAnswerIndicatorsList()
        {
            foreach (GCAnswerIndicator indicator in m_lAnswerIndicators)
                indicator.Dispose();
            m_lAnswerIndicators.Clear();
        }
        /// <summary>
        /// One indicator per life. An indicator is emptied for each wrong answer and for each bonus
        /// paid out.
        /// </summary>
        protected List<GCAnswerIndicator> m_lLivesIndicators;
        protected void ClearLivesIndicatorsList()
        {
            foreach (GCAnswerIndicator indicator in m_lLivesIndicators)
                indicator.Dispose();
            m_lLivesIndicators.Clear();
        }
        #endregion
        /// <summary>
        /// Levels keyed by their "level" number. Update reaches them by position
        /// (Values[m_iLevel]), so play follows ascending level numbers, not file order.
        /// </summary>
        protected SortedList<int, GC8GameLevel> m_slGameLevels;
        /// <summary>
        /// Position in m_slGameLevels.Values, not the level's own number.
        /// </summary>
        protected int m_iLevel;
        protected GC8GameLevel m_GameLevel;
        /// <summary>
        /// Rounds answered correctly in this level. It also indexes m_lObjectCounts for the count
        /// of the current round.
        /// </summary>
        protected int m_iCorrect;
        /// <summary>
        /// Wrong answers in this level, which is also the index of the next lives indicator to
        /// empty.
        /// </summary>
        protected int m_iWrong;
        protected float m_fDifficulty = 3.0f;
        protected float m_fMaxDiff = 5.0f;
        protected float m_fMinDiff = 1.0f;
        protected float m_fBaseTime = 5.0f;
        /// <summary>
        /// Centre of the logical screen, set in LoadContent, where status text such as "Ready!" is
        /// drawn.
        /// </summary>
        protected Vector2 m_v2TextPosition = Vector2.Zero;

        #region COUNT LISTS
        /// <summary>
        /// Count for each round of the level, indexed by m_iCorrect and built by CreateCountList.
        /// </summary>
        protected List<int> m_lObjectCounts;
        protected void ClearObjectCountsList()
        {
            m_lObjectCounts.Clear();
        }
        #endregion
        /// <summary>
        /// Spoken numbers keyed by value. PRESENT indexes this without a check, so every number
        /// from 1 up to the level's ObjectCount needs an entry or the lookup throws
        /// KeyNotFoundException.
        /// </summary>
        protected SortedList<int, GCSound> m_slNumberSounds;
        protected void ClearNumberSoundsList()
        {
            m_slNumberSounds.Clear();
        }

        #region CONSTRUCTORS

        /// <summary>
        /// Does no work of its own; collections and XML data are set up in Initialize.
        /// </summary>
        public GcGameType8(Game game, XmlDocument xmlDoc, string sFileName)
            : base(game, xmlDoc, sFileName)
        {
        }

        #endregion
        #region INITIALIZE
        /// <summary>
        /// The collections are created before LoadXml because LoadXml fills them. Any failure is
        /// logged and wrapped with the file's context before base.Initialize can run.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                m_slGameLevels = new SortedList<int, GC8GameLevel>();
                m_lCountItems = new List<GC8Item>();
                m_lCountObjects = new List<GC8CountObject>();
                m_lObjectCounts = new List<int>();
                m_slAnswerObjects = new SortedList<int, GC8AnswerObject>();
                m_lAnswerIndicators = new List<GCAnswerIndicator>();
                m_lLivesIndicators = new List<GCAnswerIndicator>();
                m_slNumberSounds = new SortedList<int, GCSound>();

                LoadXml();

                CreateStats();
                // Adds the stats group used for every test in this game.
                m_Stats.AddGroup("Group-01");
                // Make sure that this record exist.
                m_Stats.SetCurrentGroupRecord("Group-01");
            }
            catch (Exception e)
            {
                CYNORIA.FWDebug.Error(e);
                throw new Exception("Failed to load the GcGameType8 XmlFile.", e);
            }

            base.Initialize();
        }
        #endregion
        #region DISPOSE
        /// <summary>
        /// Each clear method disposes its elements before the references are dropped, so textures
        /// and registered components are released first.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearCountItemsList();
                ClearGameLevelsList();
                ClearCountObjectsList();
                ClearObjectCountsList();
                ClearAnswerObjectsList();
                ClearAnswerIndicatorsList();
                ClearLivesIndicatorsList();
                ClearNumberSoundsList();

                m_slGameLevels = null;
                m_lCountItems = null;
                m_lCountObjects = null;
                m_lObjectCounts = null;
                m_slAnswerObjects = null;
                m_lAnswerIndicators = null;
                m_lLivesIndicators = null;
                m_BackgroundCurrent = null;
                m_BackgroundOld = null;
                m_SoundWrong1 = null;
                m_SoundCorrect = null;
                m_SoundNowYou = null;
                m_SoundHowMany = null;
            }

            base.Dispose(disposing);
        }
        #endregion
        #region LOADCONTENT
        protected override void LoadContent()
        {
            // Uses integer halves of the logical screen size, so odd sizes round down.
            m_v2TextPosition = new Vector2(m_ScreenWidth / 2, m_ScreenHeight / 2);

            base.LoadContent();
        }
        #endregion
        /// <summary>
        /// Resetting m_iSubState here makes every new state begin at its first step.
        /// </summary>
        protected void SetGameState(GC8GameState eGameState, string text, float fTimeLeft)
        {
            m_eGameState = eGameState;
            m_iSubState = 0;
            SetTextTime(text, fTimeLeft);
        }
        /// <summary>
        /// Changes the message and delay inside a state without touching m_iSubState.
        /// </summary>
        protected void SetTextTime(string text, float fTimeLeft)
        {
            m_fTimeLeft = fTimeLeft;
            m_sText = text;
        }

        #region GENERATE NEW LEVEL ITEMS
        /// <summary>
        /// The first entry is always the level's full ObjectCount. The other MoveNextLevelIn - 1
        /// counts are drawn between max(ObjectCount - Range, 1) and ObjectCount + 1.
        /// </summary>
        protected void CreateCountList()
        {
            ClearObjectCountsList();

            m_lObjectCounts.Add(m_GameLevel.ObjectCount);

            int iLast = 0;
            int iLast2 = 0;
            for (int i = 1; i < m_GameLevel.MoveNextLevelIn; i++)
            {
                do
                {
                    // A draw is repeated while it equals the previous draw (when ObjectCount > 1
                    // and Range > 0), so two successive draws never match; iLast2 starts at 0, so
                    // the first draw is never repeated.
                    iLast = CYNORIA.FWHelper.IntRandom(
                        m_GameLevel.ObjectCount - m_GameLevel.Range > 0 ? m_GameLevel.ObjectCount - m_GameLevel.Range : 1,
                        m_GameLevel.ObjectCount + 1);
                } while (iLast == iLast2 && m_GameLevel.ObjectCount > 1 && m_GameLevel.Range > 0);
                iLast2 = iLast;

                // About 60% of draws go to the front, so the full count moves toward the end. For
                // example, starting from [5], the draws 3 (front), 4 (front), 2 (back) and 3
                // (front) give [3, 4, 3, 5, 2].
                if (CYNORIA.FWHelper.FloatRandom(0.0f, 1.0f) <= 0.6f)
                    m_lObjectCounts.Insert(0, iLast);
                else
                    m_lObjectCounts.Add(iLast);
            }
        }
        /// <summary>
        /// Works out a grid for iCount cells of maxW by maxH. Inside, col1 holds the number of rows
        /// and row1 the number of columns, and the outputs swap them back at the end. iCount, maxW
        /// and maxH must be positive, or a division by zero occurs.
        /// </summary>
        protected void GetDistribution(int iCount, int maxW, int maxH,
            out int col, out int row)
        {
            // Capacity of the screen, used to cap how wide the grid may get. Exceeding the cell
            // count only logs errors; a layout is still returned.
            int maxColumns = (m_ScreenWidth - MARGIN) / maxW;
            int maxRows = (m_ScreenHeight - 2 * MARGIN) / maxH;
            int iCells = maxColumns * maxRows;

            CYNORIA.FWDebug.Info
                ("MAX: Col: " + maxColumns.ToString() +
                " Row: " + maxRows.ToString() +
                " Objects: " + iCount.ToString());

            // Placeholders only; the do-while always runs its body at least once and replaces
            // them.
            int col1 = maxRows;
            int row1 = maxColumns;

            if (iCount > iCells)
            {
                CYNORIA.FWDebug.Error("Not enough space on screen for objects of this size. Make objects smaller, or increase the screen size.");
                CYNORIA.FWDebug.Error("Objects      : " + iCount.ToString());
                CYNORIA.FWDebug.Error("Object Width : " + maxW.ToString());
                CYNORIA.FWDebug.Error("Object Height: " + maxH.ToString());
                CYNORIA.FWDebug.Error("Columns      : " + maxColumns.ToString());
                CYNORIA.FWDebug.Error("Rows         : " + maxRows.ToString());
                CYNORIA.FWDebug.Error("Cells        : " + iCells.ToString());
            }

            // i is the trial column count. It starts at 3 and rises by odd steps, while rows =
            // ceil(count / i) and columns = ceil(count / rows) are worked out from it.
            int i = 3;
            do
            {
                // Exactly three objects always form a single row of three.
                if (iCount == 3)
                {
                    col1 = 1;
                    row1 = iCount;
                    break;
                }

                int remain = 0;
                col1 = Math.DivRem(iCount, i, out remain);

                if (remain > 0)
                    col1++;

                row1 = Math.DivRem(iCount, col1, out remain);

                if (remain > 0)
                    row1++;

                // Widening continues while the grid is taller than wide and i still fits
                // maxColumns. For 10 objects: i = 3 gives 4 rows by 3 columns, then i = 5 gives 2
                // rows by 5 columns, which stops the loop.
                i += 2;
            } while ((i <= maxColumns) && (col1 > row1));

            CYNORIA.FWDebug.Info
                ("ACT: Col: " + row1.ToString() +
                " Row: " + col1.ToString() +
                " Objects: " + iCount.ToString());

            // Swapped back, so col is the column count and row the row count; 10 objects leave as
            // col 5, row 2.
            col = row1;
            row = col1;
        }
        /// <summary>
        /// Replaces the current sprites with iCount new ones of random items at the level scale.
        /// The largest sprite sets the cell size, and the objects are placed in one of three
        /// layouts: a single row, a full grid for even counts, or a grid with a centred last row
        /// for odd counts.
        /// </summary>
        protected void CreateCountObjectLists(int iCount)
        {
            int maxW = 0;
            int maxH = 0;

            ClearCountObjectsList();

            for (int i = 0; i < iCount; i++)
            {
                GC8CountObject obj = new GC8CountObject(Game,
                    m_lCountItems[CYNORIA.FWHelper.IntRandom(0, m_lCountItems.Count)]);
                obj.Scale = m_GameLevel.Scale;

                if (obj.Height > maxH)
                    maxH = obj.Height;

                if (obj.Width > maxW)
                    maxW = obj.Width;

                m_lCountObjects.Add(obj);
            }

            int maxColumns = 0;
            int maxRows = 0;
            GetDistribution(m_lCountObjects.Count, maxW, maxH, out maxColumns, out maxRows);

            // Single row, centred on both axes. On an 800-wide screen with three 100-wide cells,
            // baseX = (800 - 310) / 2 = 245, so the centres fall at 295, 395 and 495.
            if (m_lCountObjects.Count == maxColumns)
            {
                float baseX = (m_ScreenWidth - (maxColumns * maxW + MARGIN)) / 2.0f;
                float baseY = MARGIN + ((m_ScreenHeight - 20) / 2.0f);

                int col = 0;
                foreach (GC8CountObject obj in m_lCountObjects)
                {
                    obj.Position.X = (maxW / 2) + (col * maxW) + baseX;
                    obj.Position.Y = baseY;
                    col++;
                }
            }
            else if (Math.IEEERemainder(m_lCountObjects.Count, 2) == 0)
            {

                float baseX = (m_ScreenWidth - (maxColumns * maxW + MARGIN)) / 2.0f;
                float baseY = (m_ScreenHeight - (maxRows * maxH + MARGIN * 2)) / 2.0f;

                int col = 0;
                int row = 0;
                foreach (GC8CountObject obj in m_lCountObjects)
                {
                    if (col >= maxColumns)
                    {
                        col = 0;
                        row++;
                        // Wrapping back to row 0 happens only when there are more objects than
                        // grid cells.
                        if (row >= maxRows)
                        {
                            col = 0;
                            row = 0;
                        }
                    }

                    obj.Position.X = (maxW / 2) + (col * maxW) + baseX;
                    obj.Position.Y = MARGIN + (maxH / 2) + (row * maxH) + baseY;
                    col++;
                }

            }
            else
            {

                // baseX2 centres the last row on its own, since it holds count - (rows - 1) *
                // columns objects. Seven objects in a 3 by 3 grid leave one object, which lands at
                // X 395 on an 800-wide screen with 100-wide cells, under the middle column.
                float baseX1 = (m_ScreenWidth - (maxColumns * maxW + MARGIN)) / 2.0f;
                float baseX2 = (m_ScreenWidth - ((m_lCountObjects.Count - ((maxRows - 1) * maxColumns)) * maxW + MARGIN)) / 2.0f;
                float baseY = (m_ScreenHeight - (maxRows * maxH + MARGIN * 2)) / 2.0f;

                int col = 0;
                int row = 0;
                foreach (GC8CountObject obj in m_lCountObjects)
                {
                    if (col >= maxColumns)
                    {
                        col = 0;
                        row++;
                        if (row >= maxRows)
                        {
                            col = 0;
                            row = 0;
                        }
                    }

                    if (row == maxRows - 1)
                        obj.Position.X = (maxW / 2) + (col * maxW) + baseX2;
                    else
                        obj.Position.X = (maxW / 2) + (col * maxW) + baseX1;

                    obj.Position.Y = MARGIN + (maxH / 2) + (row * maxH) + baseY;
                    col++;
                }
            }
        }
        /// <summary>
        /// Adds the correct count first and then nearby values chosen by a strategy. Random values
        /// fill the rest until AnswerOptions choices exist, and all choices are spaced evenly
        /// across the screen in ascending order.
        /// </summary>
        protected void CreateAnswerList()
        {
            #region GENERATE OPTIONS, MOST EMPHASIS ON LOWER VALUES
            ClearAnswerObjectsList();

            // Picks the strategy for both the near values and the fill values: 0 means fewer, 2
            // means more, and 1, 3 and 4 mean both sides.
            int iChance = CYNORIA.FWHelper.IntRandom(0, 5);
            // This is the main value.
            GC8AnswerObject answer = new GC8AnswerObject(this, m_lObjectCounts[m_iCorrect], m_answerScale,
                m_answerColor, m_answerHighlight, m_fwFont);
            answer.Clicked += AnswerClicked;
            m_slAnswerObjects.Add(m_lObjectCounts[m_iCorrect], answer);

            // With three options or fewer, exactly one neighbour is added. It is one less only
            // when the count is above 1 and a coin flip allows it, otherwise one more, so a
            // correct count of 1 always gets 2.
            if (m_GameLevel.AnswerOptions <= 3)
            {
                int i = 0;
                if (m_lObjectCounts[m_iCorrect] > 1 &&
                    CYNORIA.FWHelper.FloatRandom(0.0f, 1.0f) <= 0.5f)
                {
                    i = m_lObjectCounts[m_iCorrect] - 1;
                }
                else
                {
                    i = m_lObjectCounts[m_iCorrect] + 1;
                }
                answer = new GC8AnswerObject(this, i, m_answerScale,
                    m_answerColor, m_answerHighlight, m_fwFont);
                answer.Clicked += AnswerClicked;
                m_slAnswerObjects.Add(i, answer);
            }
            else
            {
                switch (iChance)
                {
                    case 0:
                        #region FEWER
                        // May add nothing, either when the coin flip fails or when the count is
                        // too small. The fill loop below then supplies the missing choices.
                        int iFewer = CYNORIA.FWHelper.IntRandom(1, 3);
                        // Requiring count > iFewer + 1 keeps the lower choice at 2 or above.
                        if (m_lObjectCounts[m_iCorrect] > iFewer + 1 &&
                            CYNORIA.FWHelper.FloatRandom(0.0f, 1.0f) <= 0.5f)
                        {
                            answer = new GC8AnswerObject(this, m_lObjectCounts[m_iCorrect] - iFewer, m_answerScale,
                                m_answerColor, m_answerHighlight, m_fwFont);
                            answer.Clicked += AnswerClicked;
                            m_slAnswerObjects.Add(m_lObjectCounts[m_iCorrect] - iFewer, answer);
                        }
                        #endregion
                        break;
                    case 1:
                    case 3:
                    case 4:
                        #region FEWER & MORE
                        // The higher value is always added. The lower one is added only when it
                        // stays at 2 or above, so this branch adds one or two choices.
                        int iFM = CYNORIA.FWHelper.IntRandom(1, 3);
                        answer = new GC8AnswerObject(this, m_lObjectCounts[m_iCorrect] + iFM, m_answerScale,
                            m_answerColor, m_answerHighlight, m_fwFont);
                        answer.Clicked += AnswerClicked;
                        m_slAnswerObjects.Add(m_lObjectCounts[m_iCorrect] + iFM, answer);

                        iFM = CYNORIA.FWHelper.IntRandom(1, 3);
                        if (m_lObjectCounts[m_iCorrect] > iFM + 1)
                        {
                            answer = new GC8AnswerObject(this, m_lObjectCounts[m_iCorrect] - iFM, m_answerScale,
                                m_answerColor, m_answerHighlight, m_fwFont);
                            answer.Clicked += AnswerClicked;
                            m_slAnswerObjects.Add(m_lObjectCounts[m_iCorrect] - iFM, answer);
                        }
                        #endregion
                        break;
                    case 2:
                        #region MORE
                        int iMore = CYNORIA.FWHelper.IntRandom(1, 3);
                        answer = new GC8AnswerObject(this, m_lObjectCounts[m_iCorrect] + iMore, m_answerScale,
                            m_answerColor, m_answerHighlight, m_fwFont);
                        answer.Clicked += AnswerClicked;
                        m_slAnswerObjects.Add(m_lObjectCounts[m_iCorrect] + iMore, answer);
                        #endregion
                        break;
                }
            }

            // Widest choice so far; it sets the uniform spacing used for all choices.
            int maxW = 0;
            foreach (GC8AnswerObject obj in m_slAnswerObjects.Values)
                maxW = Math.Max(maxW, obj.Width);
            // Each pass draws until it finds a value that is not yet a key. The chosen range
            // therefore has to contain enough unused numbers to reach AnswerOptions.
            for (int i = m_slAnswerObjects.Count; i < m_GameLevel.AnswerOptions; i++)
            {
                int val = 0;
                do
                {
                    switch (iChance)
                    {
                        case 0:
                            // When the lower bound is at least AnswerOptions below the correct
                            // count, the value is drawn beneath the correct count. For example,
                            // ObjectCount 10, Range 8 and correct 7 give a bound of 2 and a
                            // distance of 5, so values are drawn between 2 and 7.
                            if (MathHelper.Distance
                                    (m_GameLevel.ObjectCount - m_GameLevel.Range > 0 ? m_GameLevel.ObjectCount - m_GameLevel.Range : 1,
                                    m_lObjectCounts[m_iCorrect]) >= m_GameLevel.AnswerOptions)
                            {
                                val = CYNORIA.FWHelper.IntRandom(m_GameLevel.ObjectCount - m_GameLevel.Range > 0 ? m_GameLevel.ObjectCount - m_GameLevel.Range : 1,
                                    m_lObjectCounts[m_iCorrect]);
                            }
                            else
                            {
                                val = CYNORIA.FWHelper.IntRandom(1, m_GameLevel.ObjectCount + m_GameLevel.AnswerOptions);
                            }
                            break;
                        case 1:
                        case 3:
                        case 4:
                            // Both-sides strategy: draws anywhere from the lower bound up to
                            // ObjectCount + Range.
                            val = CYNORIA.FWHelper.IntRandom(
                                                        m_GameLevel.ObjectCount - m_GameLevel.Range > 0 ? m_GameLevel.ObjectCount - m_GameLevel.Range : 1,
                                                        m_GameLevel.ObjectCount + m_GameLevel.Range);
                            break;
                        case 2:
                            if (MathHelper.Distance
                                    (m_GameLevel.ObjectCount - m_GameLevel.Range > 0 ? m_GameLevel.ObjectCount - m_GameLevel.Range : 1,
                                    m_lObjectCounts[m_iCorrect]) >= m_GameLevel.AnswerOptions)
                            {
                                // More strategy: draws above the correct count when there is room,
                                // otherwise across the whole span.
                                val = CYNORIA.FWHelper.IntRandom(m_lObjectCounts[m_iCorrect] + 1, m_GameLevel.ObjectCount + m_GameLevel.Range);
                            }
                            else
                            {
                                val = CYNORIA.FWHelper.IntRandom(
                                                            m_GameLevel.ObjectCount - m_GameLevel.Range > 0 ? m_GameLevel.ObjectCount - m_GameLevel.Range : 1,
                                                            m_GameLevel.ObjectCount + m_GameLevel.Range);
                            }
                            break;
                    }
                } while (m_slAnswerObjects.ContainsKey(val));

                answer = new GC8AnswerObject(this, val, m_answerScale,
                        m_answerColor, m_answerHighlight, m_fwFont);
                answer.Clicked += AnswerClicked;
                if (answer.Width > maxW)
                    maxW = answer.Width;
                m_slAnswerObjects.Add(val, answer);
            }

            // The buffer is added once to the shared cell width, so the gap between choice centres
            // equals widest width plus buffer.
            maxW += m_GameLevel.AnswerBuffer;

            int iWidth = maxW * m_slAnswerObjects.Count;
            // Centre of the first cell. Three choices with a widest width of 30 and a buffer of 10
            // give cells of 40 and a total of 120; on an 800-wide screen the first centre is 400 -
            // 60 + 20 = 360, then 400 and 440.
            int fXPos = m_ScreenWidth / 2 - iWidth / 2 + maxW / 2;
            foreach (GC8AnswerObject obj in m_slAnswerObjects.Values)
            {
                obj.Position = new Vector2(fXPos, m_answerYPos.GetFloat);
                fXPos += maxW;
            }
            #endregion
        }
        /// <summary>
        /// Accepts a guess only in PLAYING with no guess pending, so repeat clicks and input during
        /// feedback are ignored. The result is recorded in stats and leads to CORRECT or WRONG
        /// after a one-second pause.
        /// </summary>
        protected void AnswerClicked(int iValue)
        {
            if (m_iLastGuess == 0 && m_eGameState == GC8GameState.PLAYING)
            {
                #region ANSWER PROCESS

                m_iLastGuess = iValue;
                m_sAnswer = String.Empty;

                // The guess is spoken only if a sound exists for that number; typed guesses may
                // have none.
                if (m_slNumberSounds.ContainsKey(m_iLastGuess))
                    m_slNumberSounds[iValue].Play();

                if (m_iLastGuess == m_lObjectCounts[m_iCorrect])
                {
                    SetGameState(GC8GameState.CORRECT, "", 1.0f);
                    m_Stats.AddToTest(1, 0);
                }
                else
                {
                    SetGameState(GC8GameState.WRONG, "", 1.0f);
                    m_Stats.AddToTest(0, 1);
                }

                #endregion
            }
        }

        /// <summary>
        /// Resizes both indicator lists to the current level, then empties every answer indicator
        /// and fills every life indicator. This is called at each level start, so indicators carry
        /// over between levels and only the difference is created or disposed.
        /// </summary>
        protected void CreateTurnIndicators()
        {
            #region ANSWERS
            // Example: with 3 indicators and MoveNextLevelIn 5, indicators 3 and 4 are added; with
            // 5 indicators and a need for 2, the last three are disposed and removed.
            int iDif = m_GameLevel.MoveNextLevelIn - m_lAnswerIndicators.Count;
            if (iDif > 0)
            {
                int i = m_lAnswerIndicators.Count;
                for (int j = 0; j < iDif; j++)
                {
                    GCAnswerIndicator newIndicator =
                        new GCAnswerIndicator(Game, m_xmlAnswerIndicators, i + j);
                    // New indicators draw with the game's shared sprite batch.
                    newIndicator.m_SpriteBatch = m_SpriteBatch;
                    m_lAnswerIndicators.Add(newIndicator);
                }
            }
            else if (iDif < 0)
            {
                // Disposes the surplus tail before removing it from the list, so the removed
                // indicators release what they hold.
                foreach (GCAnswerIndicator indicator in m_lAnswerIndicators.GetRange(m_lAnswerIndicators.Count - Math.Abs(iDif), Math.Abs(iDif)))
                    indicator.Dispose();
                m_lAnswerIndicators.RemoveRange
                    (m_lAnswerIndicators.Count - Math.Abs(iDif), Math.Abs(iDif));
            }

            foreach (GCAnswerIndicator indicator in m_lAnswerIndicators)
                indicator.Full = false;
            #endregion
            #region LIVES
            iDif = m_GameLevel.Lives - m_lLivesIndicators.Count;
            if (iDif > 0)
            {
                int i = m_lLivesIndicators.Count;
                for (int j = 0; j < iDif; j++)
                {
                    GCAnswerIndicator newIndicator =
                        new GCAnswerIndicator(Game, m_xmlLivesIndicators, i + j);
                    newIndicator.m_SpriteBatch = m_SpriteBatch;
                    m_lLivesIndicators.Add(newIndicator);
                }
            }
            else if (iDif < 0)
            {
                foreach (GCAnswerIndicator indicator in m_lLivesIndicators.GetRange(m_lLivesIndicators.Count - Math.Abs(iDif), Math.Abs(iDif)))
                    indicator.Dispose();
                m_lLivesIndicators.RemoveRange
                    (m_lLivesIndicators.Count - Math.Abs(iDif), Math.Abs(iDif));
            }

            foreach (GCAnswerIndicator indicator in m_lLivesIndicators)
                indicator.Full = true;
            #endregion
        }
        #endregion
        #region UPDATE
        /// <summary>
        /// While the GUI is open the method returns at once, so state timers, the background fade
        /// and the indicators all pause.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            #region Don't Process when GUI is Open
            if (m_Gui.IsGuiOpen)
                return;
            #endregion
            switch (m_eGameState)
            {
                #region Game Setup
                // Full reset for a new game; a new stats play record starts here.
                case GC8GameState.NEWGAME:
                    m_iLevel = 0;
                    m_iCorrect = 0;
                    m_iWrong = 0;
                    m_iLastCount = 0;
                    m_Stats.CreateNewPlayRecord();

                    SetGameState(GC8GameState.STARTING, "", 0.0f);
                    break;
                // Per-level reset. The level is chosen by position, indicators are resized, and
                // the level title stays up for the length of the level's sound.
                case GC8GameState.STARTING:
                    m_iCorrect = 0;
                    m_iWrong = 0;
                    m_iLastCount = 0;
                    m_GameLevel = m_slGameLevels.Values[m_iLevel];
                    m_Stats.Level = m_GameLevel.iLevel;

                    CreateTurnIndicators();

                    SetGameState(GC8GameState.STARTLEVEL,
                        "Level " + m_GameLevel.sLevel,
                        m_GameLevel.SoundLevel.Time);
                    m_GameLevel.SoundLevel.Play();

                    // A level without a background keeps the previous one. Otherwise the old
                    // texture is kept for a two-second cross-fade, and the background sprite batch
                    // is created on first use.
                    if (m_GameLevel.Background != null)
                    {
                        m_BackgroundOld = m_BackgroundCurrent;
                        m_BackgroundCurrent = m_GameLevel.Background;

                        if (m_BackgroundSprite == null)
                            m_BackgroundSprite = new SpriteBatch(Game.GraphicsDevice);

                        m_fBackgroundTrans = STARTINGLEVELTIME;
                    }

                    break;
                #endregion
                // After the level title, the round counts are generated and an intro line is shown
                // for one second.
                case GC8GameState.STARTLEVEL:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0.0f)
                    {
                        CreateCountList();

                        if (m_iLevel == 0)
                            SetGameState(GC8GameState.PRESENT, "Let's count!", 1.0f);
                        else
                            SetGameState(GC8GameState.PRESENT, "Let's count more!", 1.0f);

                        m_GameLevel.SoundNewObj.Play();
                    }
                    break;
                // Step 0 builds the full ObjectCount group and waits for SoundLastTime. Step 1
                // then counts aloud one object per expiry: for ObjectCount 3 it plays 1 and waits
                // 1 s, plays 2 and waits 1 s, plays 3 and waits 2 s, then moves to READY.
                case GC8GameState.PRESENT:
                    #region
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0.0f)
                    {
                        switch (m_iSubState)
                        {
                            case 0:
                                CreateCountObjectLists(m_GameLevel.ObjectCount);
                                m_iSubState = 1;

                                m_GameLevel.SoundLastTime.Play();
                                SetTextTime("", m_GameLevel.SoundLastTime.Time);
                                break;
                            case 1:
                                #region
                                if (m_iLastCount + 1 > m_GameLevel.ObjectCount)
                                {
                                    m_SoundNowYou.Play();
                                    SetGameState(GC8GameState.READY, "Ready!", 2.0f);
                                }
                                else
                                {
                                    m_iLastCount = m_iLastCount + 1;
                                    // The number sound is looked up without a check, so a sound
                                    // for this count must exist.
                                    m_slNumberSounds[m_iLastCount].Play();

                                    if (m_iLastCount < m_GameLevel.ObjectCount)
                                        m_fTimeLeft = 1.0f;
                                    else
                                        m_fTimeLeft = 2.0f;
                                }
                                #endregion
                                break;
                        }
                    }
                    #endregion
                    break;
                // Builds the group for the current round's count and its answer choices, then
                // shows "GO!" for the length of the how-many sound.
                case GC8GameState.READY:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0.0f)
                    {
                        m_SoundHowMany.Play();

                        CreateCountObjectLists(m_lObjectCounts[m_iCorrect]);
                        CreateAnswerList();

                        SetGameState(GC8GameState.GO, "GO!", m_SoundHowMany.Time);
                    }
                    break;
                // Starts accepting answers and names the stats test after the round's count, for
                // example "_7".
                case GC8GameState.GO:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0.0f)
                    {
                        SetGameState(GC8GameState.PLAYING, "", 0.0f);
                        m_Stats.SetTest("_" + m_lObjectCounts[m_iCorrect].ToString());
                    }
                    break;
                // Answers can also be typed. Enter submits, Delete or Backspace removes the last
                // digit, and digit keys extend m_sAnswer.
                case GC8GameState.PLAYING:
                    #region
                    // CHECK a answer string has been entered
                    if (m_FWInput.AnyKeyPressed())
                    {
                        if (m_FWInput.KeyPressed(Keys.Enter))
                        {
                            if (m_sAnswer.Length > 0)
                                AnswerClicked(Convert.ToInt32(m_sAnswer));
                        }
                        else if (m_FWInput.KeyPressed(Keys.Delete) || m_FWInput.KeyPressed(Keys.Back))
                        {
                            if (m_sAnswer.Length > 0)
                                m_sAnswer = m_sAnswer.Substring(0, m_sAnswer.Length - 1);
                        }
                        else
                        {
                            char[] inputChars = m_FWInput.CharsPressed();

                            foreach (char c in inputChars)
                            {
                                int n = Convert.ToInt32(c);
                                // 48 to 57 are the character codes of '0' to '9'; all other
                                // characters are ignored.
                                if (n >= 48 && n <= 57)
                                {
                                    m_fAnswerStringTime = ANSWERSTRINGTIME;
                                    // Input is capped at the digit length of the correct count.
                                    // For a correct count of 12, typing "123" keeps "12".
                                    if (m_sAnswer.Length < m_lObjectCounts[m_iCorrect].ToString().Length)
                                        m_sAnswer += c.ToString();
                                    // For a two-digit count with only one digit typed, the wait
                                    // becomes 5 s so there is time for the second digit. Typing
                                    // "1" toward 14 waits 5 s; the next digit drops the wait back
                                    // to 1 s.
                                    if (m_lObjectCounts[m_iCorrect] > 9 && m_sAnswer.Length < 2)
                                        m_fAnswerStringTime = ANSWERSTRINGTIME2;
                                }
                            }
                        }
                    }

                    // When the idle countdown runs out, whatever has been typed is submitted as if
                    // clicked.
                    if (m_fAnswerStringTime > 0.0f)
                    {
                        m_fAnswerStringTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (m_fAnswerStringTime <= 0.0f)
                        {
                            m_fAnswerStringTime = 0.0f;
                            if (m_sAnswer.Length > 0)
                                AnswerClicked(Convert.ToInt32(m_sAnswer));
                        }
                    }
                    #endregion
                    break;
                // Step 0 plays the correct sound, removes the choices and scatters the sprites.
                // Step 1 fills the next answer indicator, floats the points and adds the score.
                // Step 2 moves on. Each step waits half the correct sound's length.
                case GC8GameState.CORRECT:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0.0f)
                    {
                        switch (m_iSubState)
                        {
                            case 0:
                                m_SoundCorrect.Play();
                                SetTextTime("CORRECT!", m_SoundCorrect.Time / 2.0f);
                                ClearAnswerObjectsList();
                                foreach (GC8CountObject obj in m_lCountObjects)
                                    obj.SetRandomVelocity();
                                m_iSubState = 1;
                                break;
                            case 1:
                                m_iCorrect++;
                                // Indicator m_iCorrect - 1 is the one just earned. The list holds
                                // MoveNextLevelIn indicators, and step 2 ends the level when that
                                // many rounds are won, so the index stays in range.
                                m_lAnswerIndicators[m_iCorrect - 1].Full = true;
                                m_lAnswerIndicators[m_iCorrect - 1].ShowPoints(m_fwFont,
                                    new Vector2(0, POINSTSPEED), m_fScoreScale, m_cFontColor, m_iBasePoints.ToString());
                                m_iSubState = 2;
                                m_fTimeLeft = m_SoundCorrect.Time / 2.0f;
                                m_Stats.Score += m_iBasePoints;
                                break;
                            case 2:
                                // Rounds remain, so the next round goes through READY, which
                                // builds objects for m_lObjectCounts[m_iCorrect].
                                if (m_GameLevel.MoveNextLevelIn > m_iCorrect)
                                {
                                    SetGameState(GC8GameState.READY, "Ready!", 2.0f);
                                }
                                else
                                {
                                    // On the last level the index is not advanced, so that level
                                    // repeats.
                                    if (m_iLevel < m_slGameLevels.Count - 1)
                                        m_iLevel = m_iLevel + 1;
                                    SetGameState(GC8GameState.ENDLEVEL, "", 1.0f);
                                }
                                // Cleared only now, so no new guess is accepted until the next
                                // round.
                                m_iLastGuess = 0;
                                break;
                        }
                    }
                    break;
                // Step 0 plays the first wrong sound and removes the chosen number from the
                // choices if it was one. Step 1 plays "Try Again". Step 2 either ends the game or
                // spends a life and returns to PLAYING.
                case GC8GameState.WRONG:
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0.0f)
                    {
                        switch (m_iSubState)
                        {
                            case 0:
                                m_SoundWrong1.Play();
                                SetTextTime("WRONG!", m_SoundWrong1.Time);

                                if (m_slAnswerObjects.ContainsKey(m_iLastGuess))
                                {
                                    m_slAnswerObjects[m_iLastGuess].Dispose();
                                    m_slAnswerObjects.Remove(m_iLastGuess);
                                }

                                m_iLastGuess = 0;
                                m_iSubState = 1;
                                break;
                            case 1:
                                m_SoundWrong2.Play();
                                SetTextTime("Try Again.", m_SoundWrong2.Time);
                                m_iSubState = 2;
                                break;
                            case 2:
                                // With 3 lives, the first three wrong answers empty indicators 0,
                                // 1 and 2 and raise m_iWrong to 3; the fourth wrong answer in the
                                // level ends the game.
                                if (m_iWrong >= m_GameLevel.Lives)
                                {
                                    SetGameState(GC8GameState.ENDGAME, "Game Over!", 2.0f);
                                }
                                else
                                {
                                    m_lLivesIndicators[m_iWrong].Full = false;
                                    SetGameState(GC8GameState.PLAYING, "", 0.0f);
                                    m_iWrong++;
                                }
                                break;
                        }
                    }
                    break;
                // Step 0 repeats once per indicator sound, turning each remaining life into a
                // growing bonus. With 3 lives, one wrong answer and 5 base points, lives 1 and 2
                // pay 5 and then 10. Setting m_iSubState to 1 leaves the timer expired, so step 1
                // runs on the next frame.
                case GC8GameState.ENDLEVEL:
                    #region
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0.0f)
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
                                        int iPoints = (m_iBonusCount + 1) * m_iBasePoints;
                                        // m_iWrong + m_iBonusCount is the first life still full,
                                        // since wrong answers empty the lower indices.
                                        m_lLivesIndicators[m_iWrong + m_iBonusCount].Full = false;
                                        m_lLivesIndicators[m_iWrong + m_iBonusCount].ShowPoints(m_fwFont,
                                            new Vector2(0, POINSTSPEED), m_fScoreScale, m_cFontColor, iPoints.ToString());
                                        // Create bonus points.
                                        SetTextTime("Bonus!",
                                            m_lLivesIndicators[m_iWrong + m_iBonusCount].SoundTime);
                                        m_iBonusCount++;
                                        m_Stats.Score += iPoints;
                                    }
                                }
                                break;
                            case 1:
                                // The bonus counter is reset before STARTING, which also resets
                                // m_iCorrect and m_iWrong for the next level.
                                m_iBonusCount = 0;
                                SetGameState(GC8GameState.STARTING, "Ready!", 0.0f);
                                break;
                        }
                    }
                    #endregion
                    break;
                // After "Game Over!" shows for two seconds, the state returns to NEWGAME and the
                // description window is shown.
                case GC8GameState.ENDGAME:
                    #region
                    m_fTimeLeft -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (m_fTimeLeft <= 0.0f)
                    {
                        SetGameState(GC8GameState.NEWGAME, "", 0.0f);
                        m_winDesc.ShowWindow();
                    }
                    #endregion
                    break;
            }

            #region Process Background Transition
            // Runs every frame. Once the timer reaches 0 it stays there, leaving the new
            // background fully opaque and the old one transparent.
            if (m_fBackgroundTrans >= 0.0f)
            {
                m_fBackgroundTrans -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_fBackgroundTrans < 0.0f)
                    m_fBackgroundTrans = 0.0f;
                // Alpha of the old background falls as time runs out. At 0.5 s left, 255 * 0.25
                // truncates to 63, so the old layer has alpha 63 and the new one 192.
                byte iVal2 = (byte)(255.0f * (m_fBackgroundTrans / STARTINGLEVELTIME));
                m_cTransition2 = new Color(255, 255, 255, iVal2);
                m_cTransition1 = new Color(255, 255, 255, (byte)(255 - iVal2));
            }
            #endregion
            #region Update Indicator
            // Indicators are updated from here along with the game, so they pause together with it
            // when the GUI is open.
            foreach (GCAnswerIndicator indicator in m_lAnswerIndicators)
                indicator.Update(gameTime);
            foreach (GCAnswerIndicator indicator in m_lLivesIndicators)
                indicator.Update(gameTime);
            #endregion
            base.Update(gameTime);
        }
        #endregion
        #region DRAW
        /// <summary>
        /// Draws the background first with its own sprite batch at the true screen size. It then
        /// draws the game content only while the GUI is closed, all between PreDraw and PostDraw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            #region Initial Setup
            PreDraw(gameTime);

            #endregion
            #region Draw Background
            if (m_BackgroundCurrent != null)
            {
                // m_BackgroundCurrent and m_BackgroundSprite are set together in STARTING, so a
                // non-null current texture means the batch exists.
                m_BackgroundSprite.Begin(SpriteBlendMode.AlphaBlend);

                // The old background is drawn beneath the new one only while the fade is running.
                if (m_BackgroundOld != null && m_fBackgroundTrans > 0.0f)
                    m_BackgroundSprite.Draw(m_BackgroundOld.Texture, new Rectangle(0, 0, m_ScreenWidthTrue, m_ScreenHeightTrue), m_cTransition2);

                m_BackgroundSprite.Draw(m_BackgroundCurrent.Texture, new Rectangle
                (0, 0, m_ScreenWidthTrue, m_ScreenHeightTrue), m_cTransition1);

                m_BackgroundSprite.End();
            }
            #endregion
            if (!m_Gui.IsGuiOpen)
            {
                switch (m_eGameState)
                {
                    // Only the objects counted so far are shown, each with its count number drawn
                    // at its position.
                    case GC8GameState.PRESENT:
                        #region DRAW OBJECTS
                        if (m_iSubState == 1)
                        {
                            for (int i = 1; i <= m_iLastCount; i++)
                            {
                                m_lCountObjects[i - 1].Draw(m_SpriteBatch);
                                m_fwFont.DrawText(m_SpriteBatch, i.ToString(), m_lCountObjects[i - 1].Position,
                                    m_cFontColor, m_fFontScale);
                            }
                        }
                        #endregion
                        break;
                    // The sprites keep being drawn during CORRECT, so their random velocities
                    // visibly scatter them.
                    case GC8GameState.PLAYING:
                    case GC8GameState.WRONG:
                    case GC8GameState.CORRECT:
                        #region DRAW OBJECTS
                        foreach (GC8CountObject obj in m_lCountObjects)
                            obj.Draw(m_SpriteBatch);
                        #endregion
                        #region DRAW ANSWERS
                        foreach (GC8AnswerObject obj in m_slAnswerObjects.Values)
                            obj.Draw(m_SpriteBatch);
                        #endregion
                        #region PLAYER INPUT
                        m_fwFont.DrawText(m_SpriteBatch, m_sAnswer,
                            new Vector2(m_ScreenWidth / 2, m_ScreenHeight / 2), m_answerHighlight, m_answerScale);
                        #endregion
                        break;
                }

                #region DRAW INDICATORS
                // Indicators, status text and score are drawn in every state while the GUI is
                // closed.
                foreach (GCAnswerIndicator indicator in m_lAnswerIndicators)
                    indicator.Draw(gameTime);
                foreach (GCAnswerIndicator indicator in m_lLivesIndicators)
                    indicator.Draw(gameTime);
                #endregion
                #region DRAW TEXT & SCORE
                m_fwFont.DrawText(m_SpriteBatch, m_sText,
                    m_v2TextPosition, m_cFontColor, m_fFontScale);
                m_fwFont.DrawText(m_SpriteBatch, "Score: " + m_Stats.Score.ToString(),
                    m_v2ScorePosition, m_cFontColor, m_fScoreScale);
                #endregion
            }
            #region DRAW GC FINALIZE
            PostDraw(gameTime);
            base.Draw(gameTime);
            #endregion
        }
        #endregion

        /// <summary>
        /// Runs base.LoadXml first, then reads the root element. &lt;answerIndicator&gt;,
        /// &lt;livesIndicator&gt;, &lt;generalSounds&gt;, &lt;numberSounds&gt;, &lt;countItems&gt;
        /// and at least one &lt;level&gt; are required. basePoints, baseTime, &lt;score&gt; and
        /// &lt;answerSettings&gt; are optional.
        /// </summary>
        protected override void LoadXml()
        {
            base.LoadXml();

            #region READ XML FILE
            XmlElement xmlMain = m_xmlDoc.DocumentElement;

            if (xmlMain.HasAttribute("basePoints"))
                m_iBasePoints = Convert.ToInt32(xmlMain.GetAttribute("basePoints"));

            #region Read Score Indicator
            XmlElement xmlScore = (XmlElement)xmlMain.SelectSingleNode("score");
            if (xmlScore != null)
            {
                // The position attribute holds two parameters; ParameterFromString takes the first
                // for X and the second for Y.
                CYNORIA.FWVarType nXPos = new CYNORIA.FWVarType(CYNORIA.FWHelper.ParameterFromString(1,
                    xmlScore.GetAttribute("position")));
                CYNORIA.FWVarType nYPos = new CYNORIA.FWVarType(CYNORIA.FWHelper.ParameterFromString(2,
                    xmlScore.GetAttribute("position")));

                m_v2ScorePosition.X = nXPos.GetFloat;
                m_v2ScorePosition.Y = nYPos.GetFloat;

                if (xmlScore.HasAttribute("scale"))
                    m_fScoreScale = (float)Convert.ToDouble(xmlScore.GetAttribute("scale"), CultureInfo.InvariantCulture);
            }
            #endregion
            #region Read Answer Indicator
            m_xmlAnswerIndicators = (XmlElement)xmlMain.SelectSingleNode("answerIndicator");
            if (m_xmlAnswerIndicators == null)
            {
                Exception ex = new Exception("Missing <answerIndicator> element.");
                CYNORIA.FWDebug.Error(ex);
                throw ex;
            }
            #endregion
            #region Read Lives Indicator
            m_xmlLivesIndicators = (XmlElement)xmlMain.SelectSingleNode("livesIndicator");
            if (m_xmlLivesIndicators == null)
            {
                Exception ex = new Exception("Missing <livesIndicator> element.");
                CYNORIA.FWDebug.Error(ex);
                throw ex;
            }
            #endregion

            if (xmlMain.HasAttribute("baseTime"))
                m_fBaseTime = (float)Convert.ToDouble(xmlMain.GetAttribute("baseTime"), CultureInfo.InvariantCulture);

            #region Read Answer Settings
            XmlElement xmlAnswer = (XmlElement)xmlMain.SelectSingleNode("answerSettings");
            if (xmlAnswer != null)
            {
                if (xmlAnswer.HasAttribute("scale"))
                    m_answerScale = (float)Convert.ToDouble(xmlAnswer.GetAttribute("scale"), CultureInfo.InvariantCulture);

                // Both branches fall back to a y position of 100, so m_answerYPos is always set
                // after loading.
                if (xmlAnswer.HasAttribute("yPos"))
                    m_answerYPos = new CYNORIA.FWVarType(xmlAnswer.GetAttribute("yPos"));
                else
                    m_answerYPos = new CYNORIA.FWVarType(100);

                XmlElement xmlColor = (XmlElement)xmlAnswer.SelectSingleNode("color");
                if (xmlColor != null)
                    m_answerColor = CYNORIA.FWHelper.ColorFromXml(xmlColor);

                XmlElement xmlColor2 = (XmlElement)xmlAnswer.SelectSingleNode("highlightColor");
                if (xmlColor2 != null)
                    m_answerHighlight = CYNORIA.FWHelper.ColorFromXml(xmlColor2);

            }
            else
                m_answerYPos = new CYNORIA.FWVarType(100);
            #endregion
            #region Sounds
            XmlElement xmlGenSound = (XmlElement)xmlMain.SelectSingleNode("generalSounds");
            if (xmlGenSound == null)
            {
                Exception ex = new Exception("Missing <generalSounds> element.");
                CYNORIA.FWDebug.Error(ex);
                throw ex;
            }
            // These attributes are read without presence checks, unlike the number sounds below.
            m_SoundWrong1 = new GCSound(base.Game, xmlGenSound.GetAttribute("wrong1"));
            m_SoundWrong2 = new GCSound(base.Game, xmlGenSound.GetAttribute("wrong2"));
            m_SoundCorrect = new GCSound(base.Game, xmlGenSound.GetAttribute("correct"));
            m_SoundNowYou = new GCSound(base.Game, xmlGenSound.GetAttribute("nowYou"));
            m_SoundHowMany = new GCSound(base.Game, xmlGenSound.GetAttribute("howMany"));

            XmlElement xmlNumSound = (XmlElement)xmlMain.SelectSingleNode("numberSounds");
            if (xmlNumSound == null)
            {
                Exception ex = new Exception("Missing <numberSounds> element.");
                CYNORIA.FWDebug.Error(ex);
                throw ex;
            }
            XmlNodeList xCounts2 = xmlNumSound.SelectNodes("sound");

            // Every <sound> needs "id" and "sound". A repeated id makes SortedList.Add throw.
            foreach (XmlNode xCount in xCounts2)
            {
                XmlElement xItem = (XmlElement)xCount;

                if (!xItem.HasAttribute("id"))
                {
                    Exception ex = new Exception("Missing \"id\" attribute.");
                    CYNORIA.FWDebug.Error(ex);
                    throw ex;
                }

                if (!xItem.HasAttribute("sound"))
                {
                    Exception ex = new Exception("Missing \"sound\" attribute.");
                    CYNORIA.FWDebug.Error(ex);
                    throw ex;
                }

                m_slNumberSounds.Add(Convert.ToInt32(xItem.GetAttribute("id")),
                    new GCSound(base.Game, xItem.GetAttribute("sound")));
            }
            #endregion
            #region Count Items
            // Items are built in file order. An item missing "name" or "img" throws from the
            // GC8Item constructor, which Initialize then wraps.
            XmlElement xCountItems = (XmlElement)xmlMain.SelectSingleNode("countItems");
            if (xCountItems != null)
            {
                XmlNodeList xCounts = xCountItems.SelectNodes("item");

                foreach (XmlNode xCount in xCounts)
                {
                    XmlElement xItem = (XmlElement)xCount;

                    m_lCountItems.Add(new GC8Item(Game, xItem));
                }
            }
            else
            {
                throw new Exception("Missing <countItems> from game.");
            }

            #endregion
            #region Abilities
            // Each <level> becomes a GC8GameLevel. Any failure is logged and thrown again, and a
            // repeated level number makes Add throw.
            XmlNodeList xAbilities = xmlMain.SelectNodes("level");
            foreach (XmlNode xAbility in xAbilities)
            {
                XmlElement xItem = (XmlElement)xAbility;

                try
                {
                    GC8GameLevel gameLevel = new GC8GameLevel(Game, xItem);
                    m_slGameLevels.Add(gameLevel.iLevel, gameLevel);
                }
                catch (Exception e)
                {
                    CYNORIA.FWDebug.Error("Failed to load levels.", e);
                    throw (e);
                }
            }

            // Starts at the lowest-numbered level. Values[0] throws when no <level> element was
            // loaded.
            m_iLevel = 0;
            m_GameLevel = m_slGameLevels.Values[m_iLevel];
            #endregion
            #endregion
        }
    }
}
