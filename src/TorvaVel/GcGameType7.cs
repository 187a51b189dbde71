/*
 * Implements an XML-driven scene built from a master animation plus a list of object animations.
 * Moving the mouse highlights the topmost visible object under it. Pressing mouse button 1 or 2
 * activates that object and shows its text in the configured text area for the object's
 * AnimationTime seconds, with selection frozen during that time. Initialize creates the list,
 * calls LoadXml, which fills it, and then activates the master and every object. Update does
 * nothing while the GUI is open. Draw paints the master first and then the objects in list order,
 * so the last object in the list is on top, matching the reverse scan in Update.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CYNORIA;
using CYNORIA.FWGui;
using CYNORIA.FWInput;
using CYNORIA.FWText;
using CYNORIA.FWTextures;

namespace TorvaVel
{
    public class GcGameType7 : GcBaseGame
    {
        /// <summary>
        /// List order is draw order; the last entry is drawn topmost.
        /// </summary>
        protected List<AnimationObject> m_lObjects;
        protected AnimationObject m_aoMaster;
        protected AnimationObject m_CurrentObject;

        protected bool m_bForceSelect;

        protected Point pMouseMove;
        /// <summary>
        /// Set during a scan once an object has been chosen, so objects lower down under the same
        /// point are deselected.
        /// </summary>
        protected bool m_bSelected;

        /// <summary>
        /// Time left before selection is scanned again after a click.
        /// </summary>
        protected float m_fSeconds;
        /// <summary>
        /// True while a clicked object's text is shown; it blocks new selection and clicks.
        /// </summary>
        protected bool m_bClicked;

        protected Rectangle m_rectText;
        protected string m_sFont;
        protected Color m_cFont = Color.White;

        public GcGameType7( Game game, XmlDocument xmlDoc, string sFileName ) : base( game, xmlDoc, sFileName )
        {
        }

        public override void Initialize()
        {
            try
            {
                // Must exist before LoadXml, which adds the loaded objects to it.
                m_lObjects = new List<AnimationObject>();

                LoadXml();

                m_aoMaster.Activate();

                foreach (AnimationObject ao in m_lObjects)
                {
                    ao.Activate();
                }
            }
            catch (Exception ex)
            {
                FWDebug.Error(ex.Message);

                // The original exception is kept as the inner exception; base.Initialize is not
                // reached on failure.
                throw new Exception("Failed to load the GcGameType7 XmlFile.", ex);
            }

            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_lObjects.Clear();
            }

            base.Dispose(disposing);
        }

        public override void Update( GameTime gameTime )
        {
            // Don't do anything while the Gui is open
            if (m_Gui.IsGuiOpen) return;

            /// See if we have been clicked
            if (m_bClicked)
            {
                // Counts down by real frame time: an AnimationTime of 2.5 lasts about 150 frames
                // at 60 fps.
                m_fSeconds -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (m_fSeconds <= 0)
                {
                    m_bClicked = false;
                }
            }
            else
            {
                // Cleared at the start of each scan so the first qualifying object found from the
                // top wins.
                m_bSelected = false;

                // Go through our list backwards so the topmost object is first
                for (int i = m_lObjects.Count - 1; i >= 0; i--)
                {
                    if (m_lObjects[i].IsMouseHover)
                    {
                        // A Threshold of 0 means hovering is enough; otherwise IsPointVisible must
                        // also hold, so an object can refuse selection at some points.
                        if (m_lObjects[i].Threshold == 0 || m_lObjects[i].IsPointVisible())
                        {
                            if (!m_bSelected)
                            {
                                m_lObjects[i].IsSelected = true;
                                m_bSelected = true;

                                // Triggers on the first frame either button is held down, not on
                                // release.
                                if (!m_bClicked && (m_FWInput.IsButtonDown(1) || m_FWInput.IsButtonDown(2)))
                                {
                                    m_bClicked = true;
                                    m_lObjects[i].Activate();
                                    m_fSeconds = m_lObjects[i].AnimationTime;
                                }
                            }
                            else
                            {
                                // A higher object already took the selection this frame.
                                m_lObjects[i].IsSelected = false;
                            }
                        }
                        else
                        {
                            m_lObjects[i].IsSelected = false;
                        }
                    }
                    else
                    {
                        m_lObjects[i].IsSelected = false;
                    }
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            PreDraw(gameTime);

            m_aoMaster.Draw(gameTime);

            // Draw our animation objects
            foreach (AnimationObject fwa in m_lObjects)
            {
                fwa.Draw(gameTime);

                // Draw any text associated with the object.
                if (m_bClicked && fwa.IsSelected)
                {
                    m_Text.DrawText(m_SpriteBatch, m_sFont, fwa.Text, m_cFont, m_rectText, HorizJust.Center, VertJust.Top);
                }
            }

            PostDraw(gameTime);

            base.Draw(gameTime);
        }

        /// <summary>
        /// The base class loads first. objectFont, fontColor and textArea are optional,
        /// masterObject is required, and any object that fails to load aborts the whole load.
        /// </summary>
        protected override void LoadXml()
        {
            base.LoadXml();

            XmlElement xmlRoot = m_xmlDoc.DocumentElement;

            // The default font is used if there is no objectFont element or if loading it fails.
            m_sFont = m_Text.DefaultFont;

            XmlElement fontElement = (XmlElement)xmlRoot.SelectSingleNode("objectFont");

            if (fontElement != null)
            {
                try
                {
                    m_Text.LoadFont(fontElement);
                    // Assigned only after LoadFont succeeds; a failure is logged and otherwise
                    // ignored.
                    m_sFont = fontElement.GetAttribute("font");
                }
                catch( Exception e)
                {
                    FWDebug.Error(e);
                }
            }

            XmlElement fontColor = (XmlElement)xmlRoot.SelectSingleNode("fontColor");

            if (fontColor != null)
            {
                m_cFont = FWHelper.ColorFromXml(fontColor);
            }

            XmlElement textArea = (XmlElement)xmlRoot.SelectSingleNode("textArea");

            if (textArea != null)
            {
                m_rectText = FWHelper.RectFromXml(textArea);
            }
            else
            {
                // Fallback text area used when no textArea element is given.
                m_rectText = new Rectangle(0, 0, 100, 100);
            }

            XmlElement xmlMasterObject = (XmlElement)xmlRoot.SelectSingleNode("masterObject");

            if (xmlMasterObject != null)
            {
                m_aoMaster = new AnimationObject(this, xmlMasterObject);
            }
            else
            {
                Exception e = new Exception("Missing <masterObject> element.");
                FWDebug.Error(e);

                throw e;
            }

            // Get our FWAnimationObjects
            XmlNodeList anObjects = xmlRoot.SelectNodes("object");

            // Create our user pictures
            foreach (XmlNode node in anObjects)
            {
                XmlElement xmlObject = (XmlElement)node;

                try
                {
                    AnimationObject ao = new AnimationObject(
                        this,
                        xmlObject);

                    m_lObjects.Add(ao);

                }
                catch (Exception e)
                {
                    FWDebug.Error(e);
                    // Wrapping the error means one bad object fails Initialize, which wraps it
                    // once more.
                    throw new Exception("Failed to load object.", e);
                }
            }
        }
    }
}
