/*
 * Runs a typing game mode. LoadXml maps key names to entries that produce either an image or a
 * text string. Each new press of a mapped key in Update creates a TypeObject and plays its
 * optional sound cue. Objects are laid out left to right in rows, like text: a row wraps at the
 * screen width, and the whole page is cleared when a row would pass the screen bottom. Each object
 * starts at the mouse position and glides to its slot in about a second. Draw renders all of them
 * between PreDraw and PostDraw, and input and motion pause while the GUI is open.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TorvaVel
{
    public class GcGameType3 : GcBaseGame
    {
        /// <summary>
        /// Height of the tallest item in the current row. On a wrap it is added to m_iLine and then
        /// reset to 0.
        /// </summary>
        protected int m_iLineHeight;
        /// <summary>
        /// Top of the current row, in pixels.
        /// </summary>
        protected int m_iLine;
        /// <summary>
        /// X position, in pixels, where the next item goes in the current row.
        /// </summary>
        protected int m_iColumn;
        /// <summary>
        /// Gap in pixels after each item. The root "spacing" attribute can override it.
        /// </summary>
        protected int m_iSpacing = 5;

        protected List<TypeObject> m_lObjects;
        /// <summary>
        /// Keyed by the "key" attribute and looked up with Keys.ToString(), so key="A" matches
        /// Keys.A.
        /// </summary>
        protected SortedList<string, KeyObject> m_slKeyObjects;

        public GcGameType3(Game game, System.Xml.XmlDocument xml, string sFileName)
            :base(game, xml, sFileName)
        {
        }

        public override void Initialize()
        {
            try
            {
                // The collections must exist before LoadXml, which fills m_slKeyObjects.
                m_lObjects = new List<TypeObject>();
                m_slKeyObjects = new SortedList<string, KeyObject>();
                LoadXml();
            }
            catch (Exception e)
            {
                CYNORIA.FWDebug.Error(e);
                // Any load failure is logged, then rethrown wrapped with the original as its inner
                // exception.
                throw new Exception("Failed to load the GcGameType1 XmlFile.", e);
            }
            base.Initialize();
        }

        protected override void LoadContent()
        {
            base.LoadContent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearObjectsList();
                ClearKeyObjectsList();
            }
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            // While the GUI is open, object motion and base.Update are skipped as well as input.
            if (m_Gui.IsGuiOpen)
            {
                return;
            }

            foreach (TypeObject ty in m_lObjects)
            {
                ty.Update(gameTime);
            }

            if (m_FWInput.AnyKeyPressed() || m_FWInput.IsButtonPressed())
            {
                // KeysPressed supplies the candidate keys, and KeyPressed(k) decides for each one
                // whether it counts as a new press this frame.
                Keys[] keysPressed = m_FWInput.KeysPressed();
                foreach(Keys k in keysPressed)
                {
                    if (m_FWInput.KeyPressed(k))
                    {
                        if (m_slKeyObjects.ContainsKey(k.ToString()))
                        {
                            KeyObject kObject = m_slKeyObjects[k.ToString()];
                            if (kObject.IsImage)
                            {
                                // The object is created first so its scaled Width and Height can
                                // drive the layout. Its positions are reset below.
                                TypeObject tObject = new TypeObject(Game, kObject, new Vector2(m_iColumn, m_iLine), new Vector2(0, 0));
                                // Row wrap. For example, with a screen width of 800, column 760
                                // and an item width of 64, 824 > 800, so the item moves to column
                                // 0 of the next row.
                                if ((m_iColumn + tObject.Width) > m_ScreenWidth)
                                {
                                    m_iColumn = 0;
                                    m_iLine += m_iLineHeight;
                                    m_iLineHeight = 0;
                                }
                                if (tObject.Height > m_iLineHeight)
                                {
                                    m_iLineHeight = tObject.Height;
                                }
                                // A page overflow disposes every placed object and restarts at the
                                // top. The row height carries over.
                                if ((m_iLine + tObject.Height) > m_ScreenHeight)
                                {
                                    m_iLine = 0;
                                    ClearObjectsList();
                                }
                                tObject.TargetPosition = new Vector2(m_iColumn, m_iLine);
                                // The image starts at the mouse pointer and glides to its slot.
                                tObject.Position = new Vector2(m_FWInput.MouseX, m_FWInput.MouseY);
                                m_lObjects.Add(tObject);
                                // The next slot begins after this item's width plus the spacing.
                                m_iColumn += m_iSpacing + tObject.Width;
                            }
                            else
                            {
                                // Text width is measured at the game's font scale. It is a float,
                                // and it is truncated only when the column advances.
                                float fwidth = m_fwFont.MeasureText(kObject.Text, m_fFontScale);
                                if ((m_iColumn + fwidth) > m_ScreenWidth)
                                {
                                    m_iColumn = 0;
                                    m_iLine += m_iLineHeight;
                                    m_iLineHeight = 0;
                                }
                                if ((m_fwFont.LineHeight * m_fFontScale) > m_iLineHeight)
                                {
                                    // The row height is stored as a truncated int, so a scaled
                                    // line height of 30.7 counts as 30.
                                    m_iLineHeight = (int)(m_fwFont.LineHeight * m_fFontScale);
                                }
                                if ((m_iLine + m_fwFont.LineHeight * m_fFontScale) > m_ScreenHeight)
                                {
                                    m_iLine = 0;
                                    ClearObjectsList();
                                }
                                TypeObject tObject = new TypeObject(Game, kObject, new Vector2(m_iColumn + (fwidth / 2), m_iLine + (m_fwFont.LineHeight * m_fFontScale / 2)), new Vector2(m_FWInput.MouseX, m_FWInput.MouseY));
                                m_lObjects.Add(tObject);
                                m_iColumn += m_iSpacing + (int)fwidth;
                            }
                            // The sound cue plays for both images and text.
                            if (kObject.HasSound)
                            {
                                m_AudioStorage.PlaySound(kObject.SoundQue);
                            }
                        }
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            PreDraw(gameTime);

            foreach (TypeObject ty in m_lObjects)
            {
                if (ty.IsImage)
                {
                    // Images are drawn at their top-left corner, with their texture color and key
                    // scale, on layer 0.5.
                    m_SpriteBatch.Draw(ty.Texture.Texture, ty.Position, ty.Texture.SourceRect, ty.Texture.Color, 0, Vector2.Zero, ty.Scale, SpriteEffects.None, 0.5f);
                }
                else
                {
                    // Text uses the game's font color and scale, not the key's scale.
                    m_fwFont.DrawText(m_SpriteBatch, ty.Text, ty.Position, m_cFontColor, m_fFontScale);
                }
            }

            PostDraw(gameTime);
            base.Draw(gameTime);
        }

        /// <summary>
        /// Disposing each object frees its texture before the list is emptied.
        /// </summary>
        protected void ClearObjectsList()
        {
            foreach (TypeObject ty in m_lObjects)
            {
                ty.Dispose();
            }
            m_lObjects.Clear();
        }

        protected void ClearKeyObjectsList()
        {
            m_slKeyObjects.Clear();
        }

        protected override void LoadXml()
        {
            // The base settings load first. After that, the root element is read for this mode's
            // settings.
            base.LoadXml();
            System.Xml.XmlElement xeRoot = m_xmlDoc.DocumentElement;

            if (xeRoot.HasAttribute("spacing"))
            {
                // Convert.ToInt32 throws on a non-numeric value, and Initialize then rethrows the
                // error.
                m_iSpacing = Convert.ToInt32(xeRoot.GetAttribute("spacing"));
            }

            System.Xml.XmlNodeList xlKeys = xeRoot.SelectNodes("key");

            foreach (System.Xml.XmlNode xn in xlKeys)
            {
                System.Xml.XmlElement xeKey = (System.Xml.XmlElement)xn;
                try
                {
                    KeyObject kObject = new KeyObject(xeKey);
                    // A duplicate "key" makes SortedList.Add throw. The catch below logs it, so
                    // the first entry for that key is kept.
                    m_slKeyObjects.Add(xeKey.GetAttribute("key"), kObject);
                }
                catch (Exception e)
                {
                    // A bad key element is logged and skipped, and loading goes on with the rest.
                    CYNORIA.FWDebug.Error(e);
                }
            }
        }

        /// <summary>
        /// One placed item, either an image or a text. GcGameType3.Update ticks it to move it from
        /// its start toward its target position.
        /// </summary>
        protected class TypeObject : GameComponent
        {
            protected CYNORIA.FWTextures.FWTexture m_fwTexture;
            public CYNORIA.FWTextures.FWTexture Texture
            {
                get { return m_fwTexture; }
            }


            protected string m_sText;
            public string Text 
            {
                get { return m_sText; }
            }

            protected bool m_bIsImage;
            public bool IsImage
            {
                get { return m_bIsImage; }
            }

            protected Vector2 m_vPosition = Vector2.Zero;
            public Vector2 Position
            {
                get { return m_vPosition; }
                set { m_vPosition = value; }
            }

            protected Vector2 m_vTargetPosition = Vector2.Zero;
            public Vector2 TargetPosition
            {
                get { return m_vTargetPosition; }
                set { m_vTargetPosition = value; }
            }
            protected float m_fTime = 0;
            protected float m_fTravelTime = 1.0f;

            /// <summary>
            /// Width and Height read the texture, so they only apply to image objects. Text objects
            /// have no texture.
            /// </summary>
            public int Width
            {
                get { return (int)(m_fwTexture.Width * m_fScale); }
            }

            public int Height
            {
                get { return (int)(m_fwTexture.Height * m_fScale); }
            }

            protected float m_fScale = 1.0f;
            public float Scale
            {
                get { return m_fScale; }
            }

            public TypeObject(Game game, KeyObject keyObject, Vector2 targetPosition, Vector2 position)
                :base(game)
            {
                if (keyObject.IsImage)
                {
                    m_fwTexture = new CYNORIA.FWTextures.FWTexture(Game, keyObject.Image);
                    m_bIsImage = true;
                }
                else
                {
                    m_sText = keyObject.Text;
                }
                m_vPosition = position;
                m_vTargetPosition = targetPosition;
                m_fTime = 0;
                m_fScale = keyObject.Scale;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && m_fwTexture != null)
                {
                    m_fwTexture.Dispose();
                }
                base.Dispose(disposing);
            }

            public override void Update(GameTime gameTime)
            {
                // Each frame blends from the current, already moved position toward the target.
                // The path therefore eases out: from 0 toward 100, a position of 25 at t=0.25 s
                // becomes 62.5 at t=0.5 s. At 1 s it snaps onto the target.
                if (m_vPosition != m_vTargetPosition)
                {
                    m_fTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    float fPercentage = m_fTime / m_fTravelTime;
                    if (m_fTime >= m_fTravelTime)
                    {
                        m_vPosition = m_vTargetPosition;
                    }
                    else
                    {
                        m_vPosition.X = (m_vPosition.X * (1.0f - fPercentage)) + (m_vTargetPosition.X * fPercentage);
                        m_vPosition.Y = (m_vPosition.Y * (1.0f - fPercentage)) + (m_vTargetPosition.Y * fPercentage);
                    }
                }
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Settings for one mapped key, parsed from a "key" element.
        /// </summary>
        protected class KeyObject
        {
            protected string m_sName;
            public string Name
            {
                get { return m_sName; }
                set { m_sName = value; }
            }

            protected string m_sText;
            public string Text 
            {
                get { return m_sText; }
            }

            protected bool m_bImage = false;
            public bool IsImage
            {
                get { return m_bImage; }
                set { m_bImage = value; }
            }

            protected string m_sImage;
            public string Image
            {
                get { return m_sImage; }
                set { m_sImage = value; }
            }

            protected string m_sSoundQue;
            public string SoundQue
            {
                get { return m_sSoundQue; }
                set { m_sSoundQue = value; }
            }
            protected bool m_bHasSound = false;
            public bool HasSound
            {
                get { return m_bHasSound; }
            }

            protected float m_fScale = 1.0f;
            public float Scale
            {
                get { return m_fScale; }
            }

            public KeyObject(System.Xml.XmlElement xml)
            {
                // Without "key" the entry can't be looked up. The exception is caught and logged
                // by LoadXml.
                if (!xml.HasAttribute("key"))
                {
                    throw new Exception("Missing \"key\" attribute from " + xml.Name + ".");
                }

                m_sName = xml.GetAttribute("key");

                if (xml.HasAttribute("text"))
                {
                    m_sText = xml.GetAttribute("text");
                }
                else
                {
                    // With no "text" attribute, the key name itself is typed, so key="A" shows
                    // "A".
                    m_sText = m_sName;
                }

                if (xml.HasAttribute("img"))
                {
                    m_sImage = xml.GetAttribute("img");
                    // An "img" attribute makes the entry an image. Its text is still set but never
                    // drawn.
                    m_bImage = true;
                }

                if (xml.HasAttribute("soundCue"))
                {
                    m_sSoundQue = xml.GetAttribute("soundCue");
                    m_bHasSound = true;
                }

                if (xml.HasAttribute("scale"))
                {
                    // Scale is copied into TypeObject and applies only to images. Text is drawn at
                    // the game's font scale.
                    m_fScale = (float)Convert.ToDouble(xml.GetAttribute("scale"), CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
