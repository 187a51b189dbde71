/*
 * Runs a show in which each key press or mouse click brings up the next object from an XML list
 * and plays its frame animation. Initialize fills a name-sorted color table and the object list
 * through LoadXml; LoadContent then hands every object the shared sprite batch it draws with.
 * Update waits until the current object stops animating. On input it resets that object, moves
 * cyclically to the next one, tints it with a random color unless it has a fixed one, starts it
 * and passes its name to SetFunny. Only the current object is updated and drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using CYNORIA;
using CYNORIA.FWText;
using CYNORIA.FWInput;
using CYNORIA.FWTextures;
using System.Xml;

namespace TorvaVel
{
    public class GcGameType1 : GcBaseGame
    {
        #region ObjectColor
        /// <summary>
        /// Named color set read from a color element: the element itself gives the main color, and
        /// optional textColor and highlightColor children override the white and green-yellow
        /// defaults.
        /// </summary>
        protected class ObjectColor
        {
            public ObjectColor(XmlElement e)
            {
                // A missing name throws, which aborts the whole load in LoadXml.
                if (e.HasAttribute("name")) m_Name = e.GetAttribute("name");
                else throw new Exception("Missing \"name\" attribute from <Objects/color>.");

                m_Color = FWHelper.ColorFromXml(e);
                XmlElement xe = (XmlElement)e.SelectSingleNode("textColor");
                if (xe != null) m_TextColor = FWHelper.ColorFromXml(xe);

                xe = (XmlElement)e.SelectSingleNode("highlightColor");
                if (xe != null) m_HighlightColor = FWHelper.ColorFromXml(xe);
            }
            #region Variables
            protected Color m_Color = Color.Black;

            protected string m_Name;
            protected Color m_TextColor = Color.White;
            protected Color m_HighlightColor = Color.GreenYellow;
            #endregion
            #region Variable access methods
            public string Name { get { return m_Name; } }
            public Color Color { get { return m_Color; } }
            public Color TextColor { get { return m_TextColor; } }
            public Color HighlightColor { get { return m_HighlightColor; } }
            #endregion
        }
        #endregion
        #region Object
        /// <summary>
        /// One animated object: a texture, an ordered list of frames and a set of AnimationObjects
        /// that play alongside them; m_fAnimationTime is its full duration, which Start, Update and
        /// Animating count down.
        /// </summary>
        protected class Object
        {
            public Object(GcBaseGame game, XmlElement e)
            {
                Game = game.GetGame;
                m_Text = (IFWText)Game.Services.GetService(typeof(IFWText));
                m_FWInput = (IFWInput)Game.Services.GetService(typeof(IFWInput));
                m_Frames = new SortedList<int, AnimationFrame>();
                m_RealObjects = new List<AnimationObject>();

                if (e.HasAttribute("name")) m_Name = e.GetAttribute("name");
                else throw new Exception("Missing \"name\" attribute from <Objects/Object>.");
                // Only the exact value 1 shows the name; any other value hides it, and leaving the
                // attribute out keeps the default of true.
                if (e.HasAttribute("showName")) m_bShowName = (e.GetAttribute("showName") == "1");
                if (e.HasAttribute("img")) m_Texture = new FWTexture(Game, e.GetAttribute("img"));
                else throw new Exception("Missing \"img\" attribute from <Objects/Object@" + m_Name + ">.");

                // Frames get ids 0, 1, 2 in document order and their display times add up: frames
                // of 0.5, 0.25 and 0.25 seconds give 1 second.
                XmlNodeList nl = e.SelectNodes("frame");
                int id = 0;
                foreach (XmlNode n in nl)
                {
                    XmlElement xe = (XmlElement)n;
                    try
                    {
                        AnimationFrame frame = new AnimationFrame(game, xe);
                        m_fAnimationTime += frame.DisplaySeconds;
                        m_Frames.Add(id++, frame);
                    }
                    catch (Exception ex)
                    {
                        // The cause is logged, then rethrown wrapped with the object's name, so
                        // one bad frame fails the whole object.
                        FWDebug.Error(ex);
                        Exception e2 = new Exception("Failed to load \"" + m_Name + "\" frames.", ex);
                        FWDebug.Error(e2.Message);
                        throw e2;
                    }
                }
                // Since ids start at 0, this fails only when the element has no frame children,
                // and it ensures Update and Draw always have a frame to index.
                if (!m_Frames.ContainsKey(0)) throw new Exception("Starting frame with id=\"0\" not found.");

                nl = e.SelectNodes("picObject");
                foreach (XmlNode n in nl)
                {
                    XmlElement xe = (XmlElement)n;
                    try
                    {
                        AnimationObject po = new AnimationObject(game, xe);
                        // The duration becomes the longer of the summed frames and any single
                        // AnimationObject: frames totalling 1 second with a 1.5-second object give
                        // 1.5.
                        if (po.AnimationTime > m_fAnimationTime) m_fAnimationTime = po.AnimationTime;
                        m_RealObjects.Add(po);
                    }
                    catch (Exception ex)
                    {
                        FWDebug.Error(ex);
                        Exception e2 = new Exception("Failed to load \"" + m_Name + "\" picObject.", ex);
                        FWDebug.Error(e2.Message);
                        throw e2;
                    }
                }
                m_CurrentFrame = 0;
            }
            #region Disposal
            /// <summary>
            /// Frames are only removed from their list, while AnimationObjects are disposed one by
            /// one.
            /// </summary>
            public void Dispose()
            {
                if (m_Texture != null) m_Texture.Dispose();
                m_SpriteBatch = null;
                ClearFramesList();
                ClearRealObjectsList();
            }
            #endregion
            #region Variables
            protected Game Game;
            protected IFWText m_Text;
            protected IFWInput m_FWInput;
            protected SpriteBatch m_SpriteBatch;

            protected string m_Name;
            protected string m_sFont;
            protected string m_sCue;
            protected Cue m_Cue;
            protected FWTexture m_Texture;
            protected Rectangle m_ObjectSource;
            protected int m_CurrentFrame;
            protected float m_fAnimationTime;
            protected float m_fTime;

            protected ObjectColor m_ObjectColors;
            protected ObjectColor m_SetColors;

            protected bool m_bVisible;

            protected SortedList<int, AnimationFrame> m_Frames;
            protected List<AnimationObject> m_RealObjects;
            #endregion
            #region Variable access methods
            public SpriteBatch SpriteBatch { get { return m_SpriteBatch; } set { m_SpriteBatch = value; } }
            public string Name { get { return m_Name; } }
            public string Font { get { return m_sFont; } set { m_sFont = value; } }
            /// <summary>
            /// Once a fixed color has been given through SetColor, every assignment installs that
            /// fixed color instead of the value passed, so the random pick in GcGameType1.Update
            /// has no effect on such objects.
            /// </summary>
            public ObjectColor ObjectColor { get { return m_ObjectColors; } set { if (m_SetColors == null) m_ObjectColors = value; else m_ObjectColors = m_SetColors; } }
            public ObjectColor SetColor { set { m_SetColors = value; } }
            public bool Visible { get { return m_bVisible; } }
            /// <summary>
            /// True from Start until Update has consumed the full animation time; the game uses it
            /// to decide when the next object may be shown.
            /// </summary>
            public bool Animating { get { return m_fTime > 0f; } }
            #endregion
            #region Functions
            protected void ClearFramesList() { m_Frames.Clear(); }
            protected void ClearRealObjectsList()
            {
                foreach (AnimationObject o in m_RealObjects) o.Dispose();
                m_RealObjects.Clear();
            }
            protected bool m_bShowName = true;
            /// <summary>
            /// Hides the object and rewinds frames and AnimationObjects; m_fTime is left as it is
            /// and is refilled by Start.
            /// </summary>
            public void Reset()
            {
                m_bVisible = false;
                foreach (AnimationFrame af in m_Frames.Values) af.Reset();
                foreach (AnimationObject ab in m_RealObjects) ab.Reset();
                m_CurrentFrame = 0;
            }
            /// <summary>
            /// Makes the object visible and activates its AnimationObjects; a color must already be
            /// assigned, since Draw reads m_ObjectColors.
            /// </summary>
            public void Start()
            {
                m_bVisible = true;
                foreach (AnimationObject ab in m_RealObjects)
                    ab.Activate();
                m_fTime = m_fAnimationTime;
            }
            #endregion
            #region Update
            public void Update(GameTime gameTime)
            {
                if (!Visible) return;

                // The countdown keeps running after the last frame has finished, so it alone
                // decides when Animating turns false.
                m_fTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_CurrentFrame < m_Frames.Count)
                {
                    m_Frames[m_CurrentFrame].Update(gameTime);
                    // When the last frame expires the index is bumped and stepped back, so the
                    // object holds its final frame: with 3 frames, 2 becomes 3 and returns to 2.
                    if (m_Frames[m_CurrentFrame].SecondsLeft <= 0f)
                        if (++m_CurrentFrame >= m_Frames.Count) m_CurrentFrame -= 1;
                }
            }
            #endregion
            #region Draw
            /// <summary>
            /// Draws the current frame twice at the same position and rotation: SourceRect1 tinted
            /// with the main color and SourceRect2 with the highlight color, both at depth 0.5 with
            /// the origin at the top-left. The name, if shown, is centered on the frame position at
            /// the given scale, and the AnimationObjects draw last.
            /// </summary>
            public void Draw(GameTime gameTime, FWFont fwFont, float scale)
            {
                if (!Visible) return;

                m_SpriteBatch.Draw(m_Texture.Texture, m_Frames[m_CurrentFrame].Position, m_Frames[m_CurrentFrame].SourceRect1, m_ObjectColors.Color, m_Frames[m_CurrentFrame].Rotation, Vector2.Zero, SpriteEffects.None, 0.5f);
                m_SpriteBatch.Draw(m_Texture.Texture, m_Frames[m_CurrentFrame].Position, m_Frames[m_CurrentFrame].SourceRect2, m_ObjectColors.HighlightColor, m_Frames[m_CurrentFrame].Rotation, Vector2.Zero, SpriteEffects.None, 0.5f);
                if (m_bShowName)
                    fwFont.DrawText(m_SpriteBatch, m_Name, m_Frames[m_CurrentFrame].Position, HorizJust.Center, VertJust.Center, m_ObjectColors.TextColor, scale);

                foreach (AnimationObject ab in m_RealObjects) ab.Draw(gameTime);
            }
            #endregion
        }
        #endregion
        #region Constructors
        public GcGameType1(Game game, XmlDocument xmlDoc, string sFileName) : base(game, xmlDoc, sFileName) { }
        #endregion
        #region Initialization
        public override void Initialize()
        {
            try
            {
                // The collections are created before LoadXml fills them, and the emitter is
                // fetched afterwards. Any failure is logged and rethrown wrapped, so
                // base.Initialize is not reached.
                m_ObjectColors = new SortedList<string, ObjectColor>();
                m_Objects = new List<Object>();
                LoadXml();

                m_Emitter = m_Particle.GetEmitter("MouseEmitter");
            }
            catch (Exception e) { FWDebug.Error(e.Message); throw new Exception("Failed to load the GcGameType1 XmlFile.", e); }
            base.Initialize();
        }
        #endregion
        #region Disposal
        protected override void Dispose(bool disposing)
        {
            // Objects own textures and AnimationObjects and are disposed one by one; colors are
            // simply dropped.
            if (disposing)
            {
                ClearObjectsList();
                ClearObjectColorsList();
            }
            base.Dispose(disposing);
        }
        #endregion
        #region Load Content
        protected override void LoadContent()
        {
            // Runs after base.LoadContent, so each object receives m_SpriteBatch as it stands once
            // the base has loaded its content.
            base.LoadContent();
            foreach (Object o in m_Objects) o.SpriteBatch = m_SpriteBatch;
        }
        #endregion
        #region Update
        public override void Update(GameTime gameTime)
        {
            // While a GUI is open nothing advances, including base.Update.
            if (m_Gui.IsGuiOpen) return;

            // A color index is drawn every frame but used only when a new object starts;
            // Random.Next excludes the upper bound, so the index falls within the color table.
            int c = m_Random.Next(0, m_ObjectColors.Count);
            // A new object may start only when none has started yet (-1) or the current one has
            // finished its countdown; a finished object stays visible on its last frame until the
            // next press.
            if (m_CurrentObject < 0 || !m_Objects[m_CurrentObject].Animating)
            {
                if (m_FWInput.AnyKeyPressed() || m_FWInput.IsButtonPressed())
                {
                    if (m_CurrentObject >= 0) m_Objects[m_CurrentObject].Reset();
                    // Wraps around: with 3 objects, index 2 advances to 0.
                    if (++m_CurrentObject >= m_Objects.Count) m_CurrentObject = 0;

                    // Values is ordered by color name, so c indexes the name-sorted table.
                    m_Objects[m_CurrentObject].ObjectColor = m_ObjectColors.Values[c]; 
                    m_Objects[m_CurrentObject].Start();

                    SetFunny(m_Objects[m_CurrentObject].Name);
                }
            }
            if (m_CurrentObject >= 0) m_Objects[m_CurrentObject].Update(gameTime);
            // A press of mouse button 2 moves the MouseEmitter emitter to the pointer and enables
            // it, independently of the object cycle.
            if (m_FWInput.IsButtonPressed(2)) { m_Emitter.SetPosition(m_FWInput.MouseX, m_FWInput.MouseY); m_Particle.EnableEmitter("MouseEmitter"); }
            base.Update(gameTime);
        }
        #endregion
        #region Draw
        public override void Draw(GameTime gameTime)
        {
            PreDraw(gameTime);
            // Only the current object is drawn, between PreDraw and PostDraw.
            if (m_CurrentObject >= 0) m_Objects[m_CurrentObject].Draw(gameTime, m_fwFont, m_fFontScale);
            PostDraw(gameTime);
            // do this only at the end of the draw
            base.Draw(gameTime);
        }
        #endregion
        #region XmlLoad
        protected override void LoadXml()
        {
            // get the root element from the xml document
            base.LoadXml();
            XmlElement xmlRoot = m_xmlDoc.DocumentElement;

            // load the shape font
            string sFont = m_Text.DefaultFont;
            // An optional shapeFont element loads a font and names it through its font attribute;
            // if loading fails, the error is logged and the default font name is kept.
            XmlElement xmlAux = (XmlElement)xmlRoot.SelectSingleNode("shapeFont");
            if (xmlAux != null)
            {
                try
                {
                    m_Text.LoadFont(xmlAux);
                    sFont = xmlAux.GetAttribute("font");
                }
                catch (Exception e) { FWDebug.Error(e); }
            }

            // Colors are read before objects so that an object's color attribute can be looked up;
            // a repeated name keeps the first definition and ignores later ones.
            XmlNodeList xmlNodeList = xmlRoot.SelectNodes("color");
            foreach (XmlNode n in xmlNodeList)
            {
                XmlElement e = (XmlElement)n;
                try
                {
                    if (!e.HasAttribute("name")) throw new Exception("Missing \"name\" attribute from <color>.");
                    if (!m_ObjectColors.ContainsKey(e.GetAttribute("name")))
                        m_ObjectColors.Add(e.GetAttribute("name"), new ObjectColor(e));
                }
                catch (Exception e2) { throw new Exception("Failed to load color.", e2); }
            }

            xmlNodeList = xmlRoot.SelectNodes("object");
            foreach (XmlNode n in xmlNodeList)
            {
                XmlElement e = (XmlElement)n;
                try
                {
                    Object obj = new Object(this, e);
                    obj.Font = sFont;
                    // A known color name fixes the object's color; an unknown one is only logged,
                    // and the object is still added and gets random colors.
                    if (e.HasAttribute("color"))
                    {
                        if (m_ObjectColors.ContainsKey(e.GetAttribute("color")))
                            obj.SetColor = m_ObjectColors[e.GetAttribute("color")];
                        else FWDebug.Error("Color \"" + e.GetAttribute("color") + "\" is not defined.");
                    }
                    m_Objects.Add(obj);
                }
                catch (Exception e2) { throw new Exception("Failed to load object.", e2); }
            }
        }
        #endregion
        #region Functions
        protected void ClearObjectColorsList() { m_ObjectColors.Clear(); }

        /// <summary>
        /// Disposes each object's texture and AnimationObjects before emptying the list.
        /// </summary>
        protected void ClearObjectsList()
        {
            foreach (Object o in m_Objects) o.Dispose();
            m_Objects.Clear();
        }
        #endregion
        #region Variables
        /// <summary>
        /// Emitter named MouseEmitter, fetched in Initialize and positioned by presses of mouse
        /// button 2.
        /// </summary>
        protected CYNORIA.FWParticleEmitter m_Emitter;

        protected SortedList<string, ObjectColor> m_ObjectColors;
        protected List<Object> m_Objects;

        /// <summary>
        /// Index into m_Objects of the object on show; -1 until the first press.
        /// </summary>
        protected int m_CurrentObject = -1;
        protected Random m_Random = new Random();
        #endregion
    }
}
