/*
 * Runs a slideshow-style screen that steps through groups of pictures loaded from XML, one group
 * per key or button press. Initialize builds the group list through LoadXml. Each <object> element
 * becomes an ObjectGroup holding a caption and GC5Object pictures from its <picObject> children,
 * and every group gets the same start and end position and scale from <textPositions>. Update
 * moves to the next group only after the previous group's AnimationTime has counted down,
 * resetting the old group and activating the new one. The active group then pauses and moves and
 * rescales its caption, while Draw renders its pictures, their delayed texts and the caption.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

using FWHelper = CYNORIA.FWHelper;
using FWText = CYNORIA.FWText;

namespace TorvaVel
{
    public class GcGameType5 : GcBaseGame
    {
        private String m_sFont = String.Empty;

        /// <summary>
        /// Seconds left before input may move to the next group; it is set to the activated group's
        /// AnimationTime and counted down in Update.
        /// </summary>
        protected float m_fDelayTime = 0.0f;
        protected Rectangle m_rectText = Rectangle.Empty;

        private List<ObjectGroup> m_lObjects = null;

        /// <summary>
        /// Index of the group on screen; it stays -1 until the first key or button press, so
        /// nothing is updated or drawn before that.
        /// </summary>
        protected int m_iIndex = -1;
        protected Color m_cFont = Color.White;

        public GcGameType5(Game game, XmlDocument xml, String sFileName)
            : base(game, xml, sFileName)
        {
        }

        public override void Initialize()
        {
            try
            {
                // The list must exist before LoadXml, which appends one group per <object>
                // element.
                m_lObjects = new List<ObjectGroup>();
                LoadXml();
            }
            catch (Exception e)
            {
                CYNORIA.FWDebug.Error(e.Message);

                // The failure is logged and rethrown wrapped, so a malformed file stops
                // initialization.
                throw new Exception("Failed to load the GcGameType5 XmlFile.", e);
            }

            base.Initialize();
        }

        protected override void LoadContent()
        {
            // A band across the full screen width, 100 pixels high, at the top of the screen.
            m_rectText = new Rectangle(0, 0, m_ScreenWidth, 100);
            base.LoadContent();
        }

        protected void ClearObjectsList()
        {
            // Each group disposes its own pictures, so clearing this list also releases every
            // GC5Object.
            foreach (var o in m_lObjects)
                o.Dispose();

            m_lObjects.Clear();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearObjectsList();
            }

            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            // While the GUI is open the whole screen freezes: no group animation, no delay
            // countdown, no input and no base update.
            if (m_Gui.IsGuiOpen)
                return;

            if (m_iIndex > -1)
            {
                // The current group animates before input is checked, so a group activated this
                // frame first moves on the next Update.
                m_lObjects[m_iIndex].Update(gameTime);
            }

            // Input is only read once the delay has run out; while the delay is positive, key
            // presses are ignored and only the countdown runs.
            if (m_fDelayTime <= 0)
            {
                if (m_FWInput.AnyKeyPressed() ||
                    m_FWInput.IsButtonPressed())
                {
                    if (m_iIndex >= 0)
                    {
                        // Returns the leaving group's pictures to their reset state before the
                        // next group starts.
                        m_lObjects[m_iIndex].Reset();
                    }


                    // Wraps around: with three groups, index 2 becomes 3, which is set back to 0,
                    // so the slideshow loops.
                    if (++m_iIndex >= m_lObjects.Count)
                        m_iIndex = 0;

                    m_lObjects[m_iIndex].Activate();

                    // The next press is accepted only after the longest picture animation in the
                    // group; the caption's pause and scaling time are not counted here.
                    m_fDelayTime = m_lObjects[m_iIndex].AnimationTime;
                }
            }
            else
            {
                // The delay may go below zero, and the <= 0 test above still treats that as
                // expired.
                m_fDelayTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            PreDraw(gameTime);

            if (m_iIndex >= 0)
            {
                // Pictures and their texts are drawn first with the base font scale, then the
                // caption at the group's interpolated Position and Scale; both use the base font
                // color.
                m_lObjects[m_iIndex].Draw(gameTime, m_fwFont, m_cFontColor, m_fFontScale);

                m_fwFont.DrawText(m_SpriteBatch, m_lObjects[m_iIndex].Text, m_lObjects[m_iIndex].Position, m_cFontColor, m_lObjects[m_iIndex].Scale);
            }

            PostDraw(gameTime);

            base.Draw(gameTime);
        }

        protected override void LoadXml()
        {
            base.LoadXml();

            XmlElement xmlBase = m_xmlDoc.DocumentElement;

            // Starts from the text system's default font; an <objectFont> element overrides it
            // only if loading succeeds, because a failure is logged and not rethrown.
            m_sFont = m_Text.DefaultFont;

            XmlElement xmlFont = (XmlElement)xmlBase.SelectSingleNode("objectFont");
            if (xmlFont != null)
            {
                try
                {
                    m_Text.LoadFont(xmlFont);
                    m_sFont = xmlFont.GetAttribute("font");
                }
                catch (Exception e)
                {
                    CYNORIA.FWDebug.Error(e);
                }
            }

            XmlElement xmlFontColor = (XmlElement)xmlBase.SelectSingleNode("fontColor");
            if (xmlFontColor != null)
            {
                // <fontColor> is optional; without it the color stays white.
                m_cFont = FWHelper.ColorFromXml(xmlFontColor);
            }

            XmlElement xmlTextPos = (XmlElement)xmlBase.SelectSingleNode("textPositions");

            // Unlike the font elements, <textPositions> is required, and its absence aborts
            // loading.
            if (xmlTextPos == null)
            {
                Exception e = new Exception("Missing <textPositions> element.");

                CYNORIA.FWDebug.Error(e);

                throw e;
            }

            CYNORIA.FWDebug.Info("Getting \"startScale\" from <textPositions>.");
            float fStartScale = (float)Convert.ToDouble(xmlTextPos.GetAttribute("startScale"), CultureInfo.InvariantCulture);
            CYNORIA.FWDebug.Info("Got \"startScale\" : " + fStartScale.ToString());
            CYNORIA.FWDebug.Info("Getting \"endScale\" from <textPositions>.");
            float fEndScale = (float)Convert.ToDouble(xmlTextPos.GetAttribute("endScale"), CultureInfo.InvariantCulture);
            CYNORIA.FWDebug.Info("Got \"endScale\" : " + fEndScale.ToString());
            CYNORIA.FWDebug.Info("Getting \"scalePause\" from <textPositions>.");
            float fScalePause = (float)Convert.ToDouble(xmlTextPos.GetAttribute("scalePause"), CultureInfo.InvariantCulture);
            CYNORIA.FWDebug.Info("Got \"scalePause\" : " + fScalePause.ToString());
            CYNORIA.FWDebug.Info("Getting \"scaleTime\" from <textPositions>.");
            float fScaleTime = (float)Convert.ToDouble(xmlTextPos.GetAttribute("scaleTime"), CultureInfo.InvariantCulture);
            CYNORIA.FWDebug.Info("Got \"scaleTime\" : " + fScaleTime.ToString());
            CYNORIA.FWDebug.Info("Getting \"startPos\" from <textPositions>.");
            Vector2 v2StartPos = FWHelper.Vector2FromString(xmlTextPos.GetAttribute("startPos"));
            CYNORIA.FWDebug.Info("Got \"startPos\" : " + v2StartPos.ToString());
            CYNORIA.FWDebug.Info("Getting \"endPos\" from <textPositions>.");
            Vector2 v2EndPos = FWHelper.Vector2FromString(xmlTextPos.GetAttribute("endPos"));
            CYNORIA.FWDebug.Info("Got \"endPos\" : " + v2EndPos.ToString());

            XmlNodeList xmlNodes = xmlBase.SelectNodes("object");

            // Each group is built first and then given the shared settings; setting StartPos also
            // moves the group's current position there.
            foreach (XmlNode xmlNode in xmlNodes)
            {
                XmlElement xmlElement = (XmlElement)xmlNode;

                ObjectGroup og = new ObjectGroup(this, xmlElement);
                og.StartPos = v2StartPos;
                og.EndPos = v2EndPos;
                og.StartScale = fStartScale;
                og.EndScale = fEndScale;
                og.StartScaleTime = fScaleTime;
                og.ScalePause = fScalePause;

                m_lObjects.Add(og);
            }
        }

        /// <summary>
        /// A picture that, besides its base animation, shows an optional text once a delay after
        /// activation has passed.
        /// </summary>
        private class GC5Object : AnimationObject
        {
            private String m_sMyText = String.Empty;
            private float m_fDisTime = 0.0f;
            private float m_fTime = 0.0f;

            public GC5Object(GcGameType5 game, XmlElement xml)
                : base(game, xml)
            {
            	// Both attributes are optional; with no time the delay is zero, so any text
            	// appears as soon as the object is activated.
            	if (xml.HasAttribute("text"))
                    m_sMyText = xml.GetAttribute("text");

                if (xml.HasAttribute("time"))
                    m_fDisTime = (float)Convert.ToDouble(xml.GetAttribute("time"), CultureInfo.InvariantCulture);
            }

            public override void Activate()
            {
                // Restarts the text delay each time the group becomes active.
                m_fTime = m_fDisTime;

                base.Activate();
            }

            public override void Update(GameTime gameTime)
            {
                // Keeps counting below zero; the draw test only checks <= 0.
                m_fTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                base.Update(gameTime);
            }

            public void DrawObj(GameTime gameTime, FWText.FWFont fwFont, Color color, float scale)
            {
                base.Draw(gameTime);

                // The text is drawn at the picture's current base position, with the color and
                // scale passed down from the screen.
                if ((m_fTime <= 0.0f) &&
                    (m_sMyText != String.Empty))
                {
                    fwFont.DrawText(m_Game.SpriteBatch, m_sMyText, v2Position, color, scale);
                }
            }
        }

        /// <summary>
        /// One slide: a caption plus pictures. The caption waits ScalePause seconds, then moves
        /// from StartPos to EndPos while its scale goes from StartScale to EndScale over
        /// StartScaleTime seconds.
        /// </summary>
        private class ObjectGroup
        {
            protected String m_sText = String.Empty;
            protected bool m_bEnabled = false;
            protected bool m_bVisible = false;

            /// <summary>
            /// Longest AnimationTime among the pictures, which the screen uses as the minimum time
            /// before it advances.
            /// </summary>
            private float m_fAnimationTime = 0.0f;

            protected float m_fScaleTime = 0.0f;
            protected Vector2 m_v2Position;
            protected Vector2 m_v2StartPos;
            protected Vector2 m_v2EndPos;
            protected List<GC5Object> m_lObjects;

            public String Text { get { return m_sText; } }
            /// <summary>
            /// Setting this pushes the same value to every picture.
            /// </summary>
            public bool Enabled
            {
                get { return m_bEnabled; }
                set
                {
                    m_bEnabled = value;

                    foreach (var o in m_lObjects)
                        o.Enabled = m_bEnabled;
                }
            }

            public bool Visible
            {
                get { return m_bVisible; }
                set
                {
                    m_bVisible = value;

                    foreach (var o in m_lObjects)
                        o.Visible = m_bVisible;
                }
            }

            public float AnimationTime { get { return m_fAnimationTime; } }

            public float StartScaleTime
            {
                get { return m_fStartScaleTime; }
                set
                {
                    m_fStartScaleTime = value;
                }
            }

            public float ScalePause
            {
                get { return m_fScalePause; }
                set
                {
                    m_fScalePause = value;
                }
            }

            protected float m_fStartScaleTime = 2.0f;
            protected float m_fScalePause = 1.0f;

            protected float m_fStartScale = 10.0f;
            protected float m_fEndScale = 1.0f;
            protected float m_fScale = 1.0f;

            public float StartScale
            {
                get { return m_fStartScale; }
                set { m_fStartScale = value; }
            }

            public float EndScale
            {
                get { return m_fEndScale; }
                set { m_fEndScale = value; }
            }

            public float Scale { get { return m_fScale; } }

            /// <summary>
            /// Length of the whole caption animation; with a pause of 1 and a scale time of 2 it is
            /// 3 seconds.
            /// </summary>
            protected float TotalTime { get { return m_fScalePause + m_fStartScaleTime; } }

            public Vector2 Position { get { return m_v2Position; } }
            public Vector2 StartPos
            {
                get { return m_v2StartPos; }
                set
                {
                    m_v2StartPos = value;
                    // Moving the start also moves the current position, so the caption sits at the
                    // start until activation.
                    m_v2Position = m_v2StartPos;
                }
            }

            public Vector2 EndPos
            {
                get { return m_v2EndPos; }
                set
                {
                    m_v2EndPos = value;
                }
            }

            public ObjectGroup(GcGameType5 game, XmlElement xml)
            {
                // A group without a text attribute is rejected; the exception is logged and
                // reaches Initialize.
                if (!xml.HasAttribute("text"))
                {
                    Exception e = new Exception("Missing \"text\" attribute from " + xml.Name + ".");
                    CYNORIA.FWDebug.Error(e);

                    throw e;
                }
                 m_sText = xml.GetAttribute("text");

                 m_lObjects = new List<GC5Object>();

                XmlNodeList xmlNodes = xml.SelectNodes("picObject");

                foreach (XmlNode xmlNode in xmlNodes)
                {
                    XmlElement xmlElement = (XmlElement)xmlNode;

                    GC5Object o5 = new GC5Object(game, xmlElement);

                    m_lObjects.Add(o5);

                    // Keeps the maximum: with pictures of 1.5 and 3 seconds the group's
                    // AnimationTime is 3, and a group with no <picObject> keeps 0.
                    if (o5.AnimationTime > m_fAnimationTime)
                        m_fAnimationTime = o5.AnimationTime;
                }

                // Puts the newly built pictures into their reset state.
                Reset();
            }

            public void Initialize()
            {
                foreach (var o in m_lObjects)
                    o.Initialize();
            }

            protected void ClearObjectsList()
            {
                foreach (var o in m_lObjects)
                    o.Dispose();

                m_lObjects.Clear();
            }

            public void Dispose()
            {
                ClearObjectsList();
            }

            public void Update(GameTime gameTime)
            {
                // Once the full pause plus scaling time has elapsed, the caption stays at its end
                // position and scale.
                if (m_fScaleTime >= TotalTime)
                    return;

                m_fScaleTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                // During the pause nothing changes, so the caption keeps the start scale and
                // position set by Activate.
                if (m_fScaleTime > m_fScalePause)
                {

                    // Clamping makes the last step land exactly on the end values.
                    if (m_fScaleTime > TotalTime)
                        m_fScaleTime = TotalTime;

                    // Linear interpolation: with pause 1, scale time 2, start scale 10 and end
                    // scale 1, at 2 seconds pos is 0.5 and inverse is 0.5, giving scale 1 + 0.5 *
                    // 9 = 5.5 and the midpoint between the two positions; at 3 seconds pos is 1
                    // and the caption reaches the end values.
                    float inverse = 1.0f - ((m_fScaleTime - m_fScalePause) / m_fStartScaleTime);

                    float pos = (m_fScaleTime - m_fScalePause) / m_fStartScaleTime;

                    m_fScale = m_fEndScale + (inverse * (m_fStartScale - m_fEndScale));
                    m_v2Position.Y = (m_v2EndPos.Y * pos) + (inverse * m_v2StartPos.Y);
                    m_v2Position.X = (m_v2EndPos.X * pos) + (inverse * m_v2StartPos.X);
                }
            }

            public void Draw(GameTime gameTime, FWText.FWFont fwFont, Color color, float scale)
            {
                foreach (GC5Object o in m_lObjects)
                {
                    o.DrawObj(gameTime, fwFont, color, scale);
                }
            }

            public void Reset()
            {
                foreach (var o in m_lObjects)
                    o.Reset();
            }

            public void Activate()
            {
                // Rewinds the caption to its start values and restarts the clock, then starts
                // every picture's animation and text delay.
                m_fScale = m_fStartScale;
                m_fScaleTime = 0.0f;
                m_v2Position = m_v2StartPos;

                foreach (var o in m_lObjects)
                    o.Activate();
            }
        }
    }
}
