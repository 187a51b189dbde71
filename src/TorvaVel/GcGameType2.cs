/*
 * A letter-reveal screen driven by an XML document. Initialize creates the containers and has
 * LoadXml read colors, background positions, letters, named animations and an optional completion
 * animation. Once the previous letter's delay has run out, each key or button press reveals the
 * next letter in the sorted order of their text keys. It gives that letter a random color,
 * avoiding the last two colors when enough exist, and schedules the letter's animation after its
 * start delay. Update drives this through three fields shared with Draw: the input delay, the
 * animation countdown and the animation state. After the last letter the completion animation
 * starts, and the next press resets everything.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TorvaVel
{
    public class GcGameType2 : GcBaseGame
    {
        #region Privates
        /// <summary>
        /// Set after LoadXml; the exclusive upper bound for random color picks.
        /// </summary>
        protected int m_iMaxColor = 0;
        /// <summary>
        /// Seconds before input is read again; set from the current letter's AnimationTime.
        /// </summary>
        protected float m_fDelayTime = 0.0f;
        /// <summary>
        /// Countdown to the next animation step: first the letter's animationStart, then the
        /// animation's own AnimationTime.
        /// </summary>
        protected float m_fAnimationStart = 0.0f;
        /// <summary>
        /// 0 is waiting to start, 1 is running and drawn by Draw, 2 is ended.
        /// </summary>
        protected int m_iAnimationRunning = 0;
        protected int m_iColor = -1;
        /// <summary>
        /// The two most recent color indices, with the newest in m_iLastColor1.
        /// </summary>
        protected int m_iLastColor1 = -1;
        protected int m_iLastColor2 = -1;
        /// <summary>
        /// Key of the letter last revealed; Draw matches it against each letter's Text.
        /// </summary>
        protected string m_sCurrentLetter = "";
        /// <summary>
        /// Anchor for the word text: x is the screen center, and y comes from &lt;textArea&gt;.
        /// </summary>
        protected Vector2 m_v2Text;

        /// <summary>
        /// Letters revealed so far, which is also the index of the next key to reveal.
        /// </summary>
        protected int m_iEnabled = 0;


        #endregion

        #region Containers
        // Letters
        protected List<Color> m_lColors;
        /// <summary>
        /// Keyed by each letter's text attribute; the sorted key order is the reveal order.
        /// </summary>
        protected SortedList<string, LetterObj> m_slLetters;
        protected List<AnimationObject> m_lPositions;
        protected SortedList<string, AnimationObject> m_slAnimations;
        protected AnimationObject m_finish;
        #endregion

        #region Public Functions
        public GcGameType2(Game game, XmlDocument xmlDoc, string sFileName)
            : base(game, xmlDoc, sFileName)
        {
        }

        /// <summary>
        /// The containers must exist before LoadXml fills them. A load error is logged and rethrown
        /// wrapped, so base.Initialize is then skipped.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                m_lColors = new List<Color>();
                m_slLetters = new SortedList<string, LetterObj>();
                m_lPositions = new List<AnimationObject>();
                m_slAnimations = new SortedList<string, AnimationObject>();

                LoadXml();

                m_iMaxColor = m_lColors.Count;
            }
            catch (Exception e)
            {
                CYNORIA.FWDebug.Error(e.Message);
                throw new Exception("Failed to load the GcGameType2 XmlFile.", e);
            }

            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearColorsList();
                ClearLettersList();
                ClearPositionsList();
                ClearAnimationsList();
                if (m_finish != null)
                    m_finish.Dispose();
            }

            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            // While the GUI is open nothing counts down, and base.Update is skipped as well.
            if (m_Gui.IsGuiOpen)
                return;

            // Input is only read once the delay for the previous letter has run out.
            if (m_fDelayTime <= 0)
            {
                if (m_FWInput.AnyKeyPressed() || m_FWInput.IsButtonPressed())
                {
                    // There was some input.
                    if (m_iEnabled < m_slLetters.Count)
                    {
                        // Zeroed and then raised by the letter's start delay below, so it ends
                        // equal to that delay.
                        m_fAnimationStart = 0;
                        m_sCurrentLetter = m_slLetters.Keys[m_iEnabled];
                        // iColor will never match m_iLastColor1 or m_iLastColor2
                        do
                        {
                            // Redraws until the index differs from the last pick (when there are
                            // at least 2 colors) and from the pick before it (at least 3); with 3
                            // colors and recent picks 1 and 2, only 0 is accepted.
                            m_iColor = CYNORIA.FWHelper.IntRandom(0, m_iMaxColor);
                        }
                        while ((m_iColor == m_iLastColor1 && m_iMaxColor > 1) || (m_iColor == m_iLastColor2 && m_iMaxColor > 2));

                        m_iLastColor2 = m_iLastColor1;
                        m_iLastColor1 = m_iColor;

                        m_slLetters[m_sCurrentLetter].Color = m_lColors[m_iColor];

                        m_slLetters[m_sCurrentLetter].Enabled = true;
                        m_slLetters[m_sCurrentLetter].Visible = true;

                        m_iEnabled++;
                        // State 0 makes Update start this letter's animation once its start delay
                        // has passed.
                        m_iAnimationRunning = 0;
                        m_fDelayTime = m_slLetters[m_sCurrentLetter].AnimationTime;
                        m_fAnimationStart += m_slLetters[m_sCurrentLetter].LetterAnimationStart;
                    }
                    else
                    {
                        // A press after every letter is revealed resets the completion animation
                        // and all letters, and starts over from the first key.
                        if (m_finish != null)
                            m_finish.Reset();
                        foreach (LetterObj l in m_slLetters.Values)
                        {
                            l.Reset();
                        }
                        m_iEnabled = 0;
                    }
                }
                else if (m_iEnabled == m_slLetters.Count && m_finish != null && !m_finish.Enabled)
                {
                    // Reached when no input came this frame and all letters are shown; activates
                    // the completion animation unless it is already enabled.
                    m_finish.Activate();
                }
            }
            else
            {
                // Both countdowns use elapsed game seconds, and the animation only advances while
                // the input delay is still above zero.
                m_fDelayTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                m_fAnimationStart -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (m_fAnimationStart <= 0)
                {
                    // Animation
                    switch (m_iAnimationRunning)
                    {
                        // State 0 starts the letter's animation and waits its AnimationTime. The
                        // animation's name must match an <animations> text key, or the lookup
                        // throws.
                        case 0:
                            {
                                m_iAnimationRunning = 1;
                                m_slAnimations[m_slLetters[m_sCurrentLetter].LetterAnimation].Activate();
                                m_fAnimationStart = m_slAnimations[m_slLetters[m_sCurrentLetter].LetterAnimation].AnimationTime;
                            }
                            break;
                        // State 1 means the animation has had its time and is reset; state 2 then
                        // idles until the next letter.
                        case 1:
                            {
                                m_iAnimationRunning = 2;
                                m_slAnimations[m_slLetters[m_sCurrentLetter].LetterAnimation].Reset();
                            }
                            break;
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Draw order is positions, then letters with the running animation and word, then the
            // completion animation on top.
            PreDraw(gameTime);

            // Draw all the positions.
            foreach (AnimationObject a in m_lPositions)
            {
                a.Draw(gameTime);
            }

            foreach (LetterObj l in m_slLetters.Values)
            {
                l.Draw(gameTime);

                // Only the current letter, while its animation is in state 1, gets the animation
                // and its word drawn.
                if (m_iAnimationRunning == 1 && l.Text == m_sCurrentLetter)
                {
                    // running animation lets draw it.
                    m_slAnimations[m_slLetters[m_sCurrentLetter].LetterAnimation].Draw(gameTime);

                    float width = m_fwFont.MeasureText(l.Word, m_fFontScale);
                    Rectangle r = new Rectangle();

                    // Centers the word on m_v2Text.X: width 200 at x 400 puts the rectangle at
                    // 300.
                    r.X = (int)(m_v2Text.X - (width / 2.0f));
                    r.Y = (int)m_v2Text.Y;
                    r.Width = (int)width;
                    r.Height = m_fwFont.LineHeight;
                    m_fwFont.DrawText(m_SpriteBatch, l.Word, r, CYNORIA.FWText.HorizJust.Left, CYNORIA.FWText.VertJust.Top, m_cFontColor, m_fFontScale);
                    // The first character is drawn again over the word in the letter's color;
                    // Math.Min keeps an empty word from throwing.
                    m_fwFont.DrawText(m_SpriteBatch, l.Word.Substring(0, Math.Min(1, l.Word.Length)), r, CYNORIA.FWText.HorizJust.Left, CYNORIA.FWText.VertJust.Top, l.Color, m_fFontScale);
                }
            }

            if (m_finish != null)
            {
                if (m_finish.Enabled)
                {
                    m_finish.Draw(gameTime);
                }
            }

            PostDraw(gameTime);

            base.Draw(gameTime);
        }
        #endregion

        #region Protected Functions
        protected void ClearColorsList()
        {
            m_lColors.Clear();
        }

        protected void ClearLettersList()
        {
            foreach (LetterObj l in m_slLetters.Values)
                l.Dispose();

            m_slLetters.Clear();
        }

        protected void ClearPositionsList()
        {
            foreach (AnimationObject a in m_lPositions)
                a.Dispose();

            m_lPositions.Clear();
        }

        protected void ClearAnimationsList()
        {
            foreach (AnimationObject a in m_slAnimations.Values)
                a.Dispose();

            m_slAnimations.Clear();
        }

        /// <summary>
        /// Runs after the base class reads its part of the document; missing required letter or
        /// animation attributes are logged and thrown.
        /// </summary>
        protected override void LoadXml()
        {
            base.LoadXml();

            XmlElement docElt = m_xmlDoc.DocumentElement;

            // TextArea
            XmlElement xe = (XmlElement)(docElt.SelectSingleNode("textArea"));
            if(xe != null)
            {
                // Only y is read from <textArea>; x is always half the screen width.
                CYNORIA.FWVarType v = new CYNORIA.FWVarType(xe.GetAttribute("y"));
                m_v2Text = new Vector2(m_ScreenWidth/2, v.GetFloat);
            }
            else
            {
                m_v2Text = new Vector2(m_ScreenWidth/2, m_ScreenHeight/2);
            }

            // The root attribute reloadTime, default 1, is given to every letter as its Reload.
            float fReload = 1.0f;
            if (docElt.HasAttribute("reloadTime"))
                fReload = (float)Convert.ToDouble(docElt.GetAttribute("reloadTime"), CultureInfo.InvariantCulture);

            // Colors
            XmlNodeList xNodes = docElt.SelectNodes("color");
            foreach (XmlNode node in xNodes)
            {
                XmlElement tElt = (XmlElement)node;
                m_lColors.Add(CYNORIA.FWHelper.ColorFromXml(tElt));
            }

            // Positions
            xNodes = docElt.SelectNodes("position");
            foreach (XmlNode node in xNodes)
            {
                XmlElement tElt = (XmlElement)node;
                AnimationObject ao = new AnimationObject(this, tElt);
                // Positions are enabled and visible from the start, while letters are enabled by
                // Update as they are revealed.
                ao.Enabled = true;
                ao.Visible = true;
                m_lPositions.Add(ao);
            }

            // Letters
            xNodes = docElt.SelectNodes("letter");
            foreach (XmlNode node in xNodes)
            {
                XmlElement tElt = (XmlElement)node;

                if (!tElt.HasAttribute("text"))
                {
                    Exception e = new Exception("Missing 'text' attribute from <letter>.");
                    CYNORIA.FWDebug.Error(e);
                    throw e;
                }

                LetterObj lo = new LetterObj(this, tElt);
                lo.Reload = fReload;
                // SortedList.Add throws ArgumentException on a duplicate text value, so each
                // letter's text must be unique.
                m_slLetters.Add(tElt.GetAttribute("text"), lo);
            }

            // Animations
            xNodes = docElt.SelectNodes("animations");
            // Each <animations> element is one animation, stored under its text attribute for
            // letters to name.
            foreach (XmlNode node in xNodes)
            {
                XmlElement tElt = (XmlElement)node;

                if (!tElt.HasAttribute("text"))
                {
                    Exception e = new Exception("Missing 'text' attribute from <" + tElt.Name + ">.");
                    CYNORIA.FWDebug.Error(e);
                    throw e;
                }

                AnimationObject ao = new AnimationObject(this, tElt);
                m_slAnimations.Add(tElt.GetAttribute("text"), ao);
            }

            // OnComplete
            xe = (XmlElement)(docElt.SelectSingleNode("onComplete"));
            if (xe != null)
            {
                // Without <onComplete>, m_finish stays null, which every use checks for.
                m_finish = new AnimationObject(this, xe);
            }
        }
        #endregion

        #region Inner Classes
        /// <summary>
        /// A letter with the name of its animation, the delay before that animation starts and an
        /// optional word shown while it runs.
        /// </summary>
        protected class LetterObj : AnimationObject
        {
            #region Privates
            protected string m_sAnimation = "";
            protected string m_sWord = "";
            protected float m_fAnimationStart = 0.0f;
            #endregion

            #region Public Functions
            public LetterObj(GcBaseGame game, XmlElement xml)
                : base(game, xml)
            {
                // animation and animationStart are required; animationStart is read in invariant
                // culture, so it uses '.' as the decimal point.
                if (!xml.HasAttribute("animation"))
                {
                    Exception e = new Exception("Missing 'animation' attribute from <" + xml.Name + ">.");
                    CYNORIA.FWDebug.Error(e);
                    throw e;
                }
                if (xml.HasAttribute("word"))
                {
                    m_sWord = xml.GetAttribute("word");
                }
                m_sAnimation = xml.GetAttribute("animation");

                if (!xml.HasAttribute("animationStart"))
                {
                    Exception e = new Exception("Missing 'animationStart' attribute from <" + xml.Name + ">.");
                    CYNORIA.FWDebug.Error(e);
                    throw e;
                }
                m_fAnimationStart = (float)Convert.ToDouble(xml.GetAttribute("animationStart"), CultureInfo.InvariantCulture);
            }
            #endregion

            #region Public Properties
            public string LetterAnimation
            {
                get
                {
                    return m_sAnimation;
                }
            }
            public float LetterAnimationStart
            {
                get
                {
                    return m_fAnimationStart;
                }
            }
            public string Word
            {
                get
                {
                    return m_sWord;
                }
            }
            #endregion
        }
        #endregion
    }
}
