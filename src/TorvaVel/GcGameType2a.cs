using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;

using CYNORIA;
using CYNORIA.FWGui;
using FWText = CYNORIA.FWText;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Xml;

namespace TorvaVel
{
    /// <summary>
    ///   Game type 2a is whack a letter, where there are letters that were picked to represent colors or words, 
    ///   and the goal is to find all the letters on the board.
    /// 
    ///   Board of random letters in a grid.  Various letters highlight, an when the correct letter is pushed on, 
    ///   any animation in turned off.  Once the animation stops, a sound file should play associated with the letter.
    /// </summary>
    public class GcGameType2a : GcBaseGame
    {
        /// <summary>
        ///   The number of Color slices in the letter.
        /// </summary>
        protected int m_iMaxColor = 0;

        /// <summary>
        ///   How long to wait between possible button responses.
        /// </summary>
        protected float m_fDelayTime = 0;

        /// <summary>
        ///   How long until the animation starts after a letter pressed. 
        /// </summary>
        protected float m_fAnimationStart = 0;

        /// <summary>
        ///   Whether or not an animation is running.
        /// </summary>
        protected int m_iAnimationRunning = 0;

        /// <summary>
        ///   Where to write the final text to.
        /// </summary>
        protected Vector2 m_v2Text;

        /// <summary>
        ///   The number of currently enabled letters.
        /// </summary>
        protected int m_iEnabled = 0;

        /// <summary>
        ///   An object that displays when the game if finished.
        /// </summary>
        protected AnimationObject m_finish;

        /// <summary>
        ///   A List of Colors to randomly pick from.
        /// </summary>
        protected List<Color> m_lColors;

        /// <summary>
        ///   A List of Letters to select from.
        /// </summary>
        protected SortedList<string, LetterObj> m_slLetters;

        /// <summary>
        ///   Static objects to draw to the screen.
        /// </summary>
        protected List<AnimationObject> m_lPositions;

        /// <summary>
        ///   A SortedList of possible AnimationObjects to draw to the screen.
        /// </summary>
        protected SortedList<string, AnimationObject> m_slAnimations;

        /// <summary>
        ///   Just the logic to clear the color list.
        /// </summary>
        protected void ClearColorsList()
        {
            m_lColors.Clear();
            return;
        }

        /// <summary>
        ///   Just the logic to clear the letters list.
        /// </summary>
        protected void ClearLettersList()
        {
            foreach (LetterObj x in m_slLetters.Values)
            {
                x.Dispose();
            }
            m_slLetters.Clear();
            return;
        }

        /// <summary>
        ///   Just the logic to clear the positions list.
        /// </summary>
        protected void ClearPositionsList()
        {
            foreach (AnimationObject x in m_lPositions)
            {
                x.Dispose();
            }
            m_lPositions.Clear();
            return;
        }

        /// <summary>
        ///   Just the logic to clear the animations list.
        /// </summary>
        protected void ClearAnimationsList()
        {
            foreach (AnimationObject x in m_slAnimations.Values)
            {
                x.Dispose();
            }
            m_slAnimations.Clear();
            return;
        }

        /// <summary>
        ///   Letter Based Object.
        /// </summary>
        protected class LetterObj : AnimationObject
        {
            #region Properties
            /// <summary>
            ///   Gets the animation name.
            /// </summary>
            public string LetterAnimation
            {
                get
                {
                    return (m_sAnimation);
                }
            }

            /// <summary>
            ///   Gets the time until the animation starts.
            /// </summary>
            public float LetterAnimationStart
            {
                get
                {
                    return (m_fAnimationStart);
                }
            }

            /// <summary>
            ///   Gets the word associated with the letter.
            /// </summary>
            public string Word
            {
                get
                {
                    return (m_sWord);
                }
            }
            #endregion

            #region Member Variables
            /// <summary>
            ///   The name of the animation to play.
            /// </summary>
            protected string m_sAnimation = "";

            /// <summary>
            ///   How long until the animation starts after a letter pressed. 
            /// </summary>
            protected float m_fAnimationStart = 0;

            /// <summary>
            ///   The word associated with the first letter.
            /// </summary>
            protected string m_sWord = "";
            #endregion

            /// <summary>
            /// Reads one &lt;letter&gt; element. 'animation' and 'animationStart' are required and
            /// throw when absent; 'word' is optional and stays empty without it.
            /// </summary>
            public LetterObj(GcBaseGame game, XmlElement xml)
                : base(game, xml)
            {
                if (!xml.HasAttribute("animation"))
                {
                    Exception e = new Exception("Missing 'animation' attribute from <" + xml.Name + ">.");
                    FWDebug.Error(e);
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
                    FWDebug.Error(e);
                    throw e;
                }

                // Parsed with the invariant culture, so "0.5" means half a second on any system
                // locale. Text that is not a number throws a FormatException.
                m_fAnimationStart = (float)Convert.ToDouble(xml.GetAttribute("animationStart"), CultureInfo.InvariantCulture);

                return;
            }
        }

        #region Construction
        /// <summary>
        ///   Game type 2a is whack a letter, where there are letters that were picked to represent colors or words, 
        ///   and the goal is to find all the letters on the board.
        /// </summary>
        public GcGameType2a(Game game, XmlDocument xmlDoc, string sFileName)
            : base(game, xmlDoc, sFileName)
        {
        }

        /// <summary>
        /// Initialize the game component.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                // The lists must exist before LoadXml, because LoadXml fills them.
                m_lColors = new List<Color>();
                m_slLetters = new SortedList<string, LetterObj>();
                m_lPositions = new List<AnimationObject>();
                m_slAnimations = new SortedList<string, AnimationObject>();

                LoadXml();

                // Taken after loading because the color picker in Update draws indexes against
                // this count.
                m_iMaxColor = m_lColors.Count;
            }
            catch (Exception e)
            {
                // Missing attributes, duplicate letter or animation keys, and bad numbers all end
                // here and are rethrown wrapped, so a bad file stops the game.
                FWDebug.Error(e.Message);
                throw new Exception("Failed to load the GcGameType2a XmlFile.", e);
            }

            base.Initialize();
        }
        #endregion

        #region Runtime
        /// <summary>
        /// Dispose of this game component.
        /// </summary>
        /// <param name="disposing">If we are disposing or closing.</param>
        protected override void Dispose(bool disposing)
        {
            // Clear our lists and free resources.
            if (disposing)
            {
                // Every list entry and the finish object is disposed here; the Clear methods
                // dispose each item before emptying the list.
                ClearColorsList();
                ClearLettersList();
                ClearPositionsList();
                ClearAnimationsList();
                if (m_finish != null)
                    m_finish.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The last two picked color indexes, kept so consecutive letters rarely share a color.
        /// </summary>
        protected int m_iColor = -1;
        protected int m_iLastColor1 = -1;
        protected int m_iLastColor2 = -1;

        protected string m_sCurrentLetter = "";
        /// <summary>
        /// Update the status of the component.
        /// </summary>
        /// <param name="gameTime">The current time of the app.</param>
        public override void Update(GameTime gameTime)
        {

            // While the GUI is open, timers and input freeze and base.Update is skipped.
            if (m_Gui.IsGuiOpen)
            {
                return;
            }

            // Input is accepted only once the previous letter's delay has run out. The animation
            // state below only advances while this delay is still counting down.
            if (m_fDelayTime <= 0)
            {
                if (m_FWInput.AnyKeyPressed() || m_FWInput.IsButtonPressed())
                {
                    // When every letter is already lit, a press does not select a letter. It
                    // restarts the round instead.
                    if (m_iEnabled < m_slLetters.Count)
                    {
                        List<char> keyboard = m_FWInput.CharsPressedList();

                        if (keyboard.Count > 0)
                        {
                            // Only the first pressed character is used, upper-cased. A letter
                            // whose 'text' is not upper case can never match.
                            m_sCurrentLetter = keyboard[0].ToString().ToUpper();
                            if (m_slLetters.ContainsKey(m_sCurrentLetter))
                            {
                                m_fAnimationStart = 0;
                                // Pressing a lit letter again replays it but waits Reload seconds
                                // first. With reloadTime 1 and animationStart 0.5, the animation
                                // starts 1.5 s after the press.
                                if (m_slLetters[m_sCurrentLetter].Enabled)
                                {
                                    m_slLetters[m_sCurrentLetter].Reselected = true;
                                    m_fAnimationStart = m_slLetters[m_sCurrentLetter].Reload;
                                }
                                else
                                {
                                    // With one color any pick is accepted, with two only the last
                                    // color is excluded, and with three or more the last two are.
                                    // An empty color list makes the indexing below throw.
                                    do
                                    {
                                        m_iColor = FWHelper.IntRandom(0, m_iMaxColor);
                                    } while ((m_iColor == m_iLastColor1 && m_iMaxColor > 1) || (m_iColor == m_iLastColor2 && m_iMaxColor > 2));

                                    // Shift the history so the next pick avoids these two.
                                    m_iLastColor2 = m_iLastColor1;
                                    m_iLastColor1 = m_iColor;

                                    m_slLetters[m_sCurrentLetter].Color = m_lColors[m_iColor];

                                    m_slLetters[m_sCurrentLetter].Enabled = true;
                                    m_slLetters[m_sCurrentLetter].Visible = true;
                                    ++m_iEnabled;
                                }

                                // 0 means waiting to start, 1 means playing (Draw shows the word),
                                // and 2 means finished. Each accepted press starts again at 0.
                                m_iAnimationRunning = 0;

                                m_fDelayTime = m_slLetters[m_sCurrentLetter].AnimationTime;
                                m_fAnimationStart += m_slLetters[m_sCurrentLetter].LetterAnimationStart;
                            }
                        }
                    }
                    else  // we are finished with our letters!  Activate the finish animation, and reset everything.
                    {
                        // The finish object is reset rather than deactivated by hand. Every letter
                        // goes dark and the count returns to zero.
                        if (m_finish != null)
                        {
                            m_finish.Reset();
                        }
                        foreach (LetterObj x in m_slLetters.Values)
                        {
                            x.Reset();
                        }
                        m_iEnabled = 0;
                    }
                }
                else
                { 
                    // have we finished with our letters?
                    if (m_iEnabled == m_slLetters.Count)
                    {
                        if (m_finish != null && !m_finish.Enabled)
                        {
                            m_finish.Activate();
                        }
                    }
                }
            }
            else
            {
                m_fDelayTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                m_fAnimationStart -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                // Play the animation.
                if (m_fAnimationStart <= 0)
                {
                    switch (m_iAnimationRunning)
                    {
                        case 0:
                            m_iAnimationRunning = 1;
                            // The letter's 'animation' value must match the 'text' of an
                            // <animations> element; otherwise the lookup throws
                            // KeyNotFoundException.
                            m_slAnimations[m_slLetters[m_sCurrentLetter].LetterAnimation].Activate();
                            // The countdown is reused to time the animation itself, so the reset
                            // in state 1 happens after AnimationTime seconds.
                            m_fAnimationStart = m_slAnimations[m_slLetters[m_sCurrentLetter].LetterAnimation].AnimationTime;
                            break;

                        // end the animation, and reset it.
                        case 1:
                            m_iAnimationRunning = 2;
                            m_slAnimations[m_slLetters[m_sCurrentLetter].LetterAnimation].Reset();
                            break;
                    }
                }
            }

            base.Update(gameTime);
            return;
        }

        /// <summary>
        /// Draw the screen.
        /// </summary>
        /// <param name="gameTime">The current time of the app.</param>
		public override void Draw(GameTime gameTime)
		{
            PreDraw(gameTime);

            foreach (AnimationObject x in m_lPositions)
            {
                x.Draw(gameTime);
            }

            float fWidth;
            Rectangle rect2;

            foreach (LetterObj x in m_slLetters.Values)
            {
                x.Draw(gameTime);

                // The word is drawn only while the current letter's animation is in state 1.
                if(m_iAnimationRunning == 1 && x.Text == m_sCurrentLetter)
                {
                    m_slAnimations[m_slLetters[m_sCurrentLetter].LetterAnimation].Draw(gameTime);

                    //  Calculate the text size so we can center position.
                    fWidth = m_fwFont.MeasureText(x.Word, m_fFontScale);
                    // Centered on m_v2Text.X. For example, with the centre at 512 and a word 200
                    // wide, the text starts at X = 412.
                    rect2 = new Rectangle();
                    // center the position, and adjust for the size.
                    rect2.X = (int)(m_v2Text.X - (fWidth / 2.0f));
                    rect2.Y = (int)(m_v2Text.Y);
                    rect2.Width = (int)fWidth;
                    rect2.Height = m_fwFont.LineHeight;

                    m_fwFont.DrawText(m_SpriteBatch, x.Word, rect2, FWText.HorizJust.Left, FWText.VertJust.Top,
                        m_cFontColor, m_fFontScale);

                    // Same rectangle and left justification, so the first character lands exactly
                    // over the one just drawn and recolors it. Math.Min keeps an empty word from
                    // throwing.
                    m_fwFont.DrawText(m_SpriteBatch, x.Word.Substring(0, Math.Min(1, x.Word.Length)), rect2, FWText.HorizJust.Left,
                        FWText.VertJust.Top, x.Color, m_fFontScale);
                }
            }

            if (m_finish != null && m_finish.Enabled)
            {
                m_finish.Draw(gameTime);
            }

            PostDraw(gameTime);
            
			base.Draw(gameTime);
            return;
        }
        #endregion

        #region Xml
        /// <summary>
        ///   Load our xml file.
        /// </summary>
        protected override void LoadXml()
        {
            base.LoadXml();
            XmlElement root = m_xmlDoc.DocumentElement;
            // Only the y of <textArea> is read; the text is always centered horizontally.
            XmlElement xmlTextArea = (XmlElement)root.SelectSingleNode("textArea");
            if (xmlTextArea != null)
            {
                FWVarType value = new FWVarType(xmlTextArea.GetAttribute("y"));
                m_v2Text = new Vector2(m_ScreenWidth / 2, value.GetFloat);
            }
            else
            {
                m_v2Text = new Vector2(m_ScreenWidth / 2, m_ScreenHeight / 2);
            }
            // Reload delay in seconds for a lit letter, used when the file gives no reloadTime.
            float fReloadTime = 1;

            if (root.HasAttribute("reloadTime"))
            {
                fReloadTime = (float)Convert.ToDouble(root.GetAttribute("reloadTime"), CultureInfo.InvariantCulture);
            }

            // Color definitions.
            XmlNodeList xmlNodeList = root.SelectNodes("color");
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                XmlElement xmlElement = (XmlElement)xmlNode;
                m_lColors.Add(FWHelper.ColorFromXml(xmlElement));
            }

            // Letter positions.
            xmlNodeList = root.SelectNodes("position");
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                XmlElement xmlElement = (XmlElement)xmlNode;
                AnimationObject x = new AnimationObject(this, xmlElement);
                // Positions are the static board and are always enabled and visible.
                x.Enabled = true;
                x.Visible = true;
                m_lPositions.Add(x);
            }

            // Letters to use.
            xmlNodeList = root.SelectNodes("letter");
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                XmlElement xmlElement = (XmlElement)xmlNode;
                if (!xmlElement.HasAttribute("text"))
                {
                    Exception e = new Exception("Missing 'text' attribute from <letter>.");
                    FWDebug.Error(e);
                    throw e;
                }
                LetterObj x = new LetterObj(this, xmlElement);
                x.Reload = fReloadTime;
                // Keys must be unique; a duplicate 'text' makes Add throw an ArgumentException.
                m_slLetters.Add(xmlElement.GetAttribute("text"), x);
            }


            // Each <animations> element is one animation, keyed by its 'text'; duplicates throw
            // like letters do.
            xmlNodeList = root.SelectNodes("animations");
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                XmlElement xmlElement = (XmlElement)xmlNode;
                if (!xmlElement.HasAttribute("text"))
                {
                    Exception e = new Exception("Missing 'text' attribute from <" + xmlElement.Name + ">.");
                    FWDebug.Error(e);
                    throw e;
                }
                AnimationObject x = new AnimationObject(this, xmlElement);
                m_slAnimations.Add(xmlElement.GetAttribute("text"), x);
            }

            XmlElement xmlOnComplete = (XmlElement)root.SelectSingleNode("onComplete");
            if (xmlOnComplete != null)
            {
                // Optional; every use of m_finish checks it for null.
                m_finish = new AnimationObject(this, xmlOnComplete);
            }
            return;
        }
        #endregion
	}
}
