/*
 * Reads a skin XML file and builds tables the GUI looks up by object and state: sprite rectangles
 * with an offset, a state color, a text color and text padding. The root element must name a
 * texture and a font. LoadSkin records both names, and LoadTexture later uses them; FWGui calls
 * this component's Initialize and then LoadTexture from its own Initialize and LoadContent. Text
 * padding is keyed by the bare object name, while sprites and colors are keyed by the full path
 * built during recursion, such as "/window/button-hover". The getters index the tables directly,
 * so an unknown key throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System.Xml;
using CYNORIA.FWTextures;
using CYNORIA.FWText;

namespace CYNORIA.FWGui
{
    public class FWSkin : GameComponent, IFWSkin
    {
        /// <summary>
        /// Keyed by object path plus "-" plus state name, the same key used for both color tables.
        /// </summary>
        protected SortedList<string, FWSprites> m_Sprites;
        protected string m_sTexture;
        protected FWTexture m_Texture;
        protected SortedList<string, Color> m_StateColor;
        protected SortedList<string, Color> m_TextColor;
        /// <summary>
        /// Keyed by the bare object name, so two objects with the same name anywhere in the skin
        /// make LoadObject throw on Add.
        /// </summary>
        protected SortedList<string, FWTextBuffer> m_slTextBuffer;
        protected string m_sFont;

        /// <summary>
        /// Only valid after LoadTexture has created m_Texture.
        /// </summary>
        public Texture2D Texture { get { return m_Texture.Texture; } }
        public string Font { get { return m_sFont; } }

        public FWSkin(Game game) : base(game)
        {
            m_Sprites = new SortedList<string, FWSprites>();
            m_StateColor = new SortedList<string, Color>();
            m_TextColor = new SortedList<string, Color>();
            m_slTextBuffer = new SortedList<string, FWTextBuffer>();

            Game.Services.AddService(typeof(IFWSkin), this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // m_Texture is only set by LoadTexture, so a skin that never loaded has nothing to
                // dispose.
                if (m_Texture != null)
                    m_Texture.Dispose();
            }

            base.Dispose(disposing);
        }

        //------------------------------------------- Loading the skin texture ---
        public void LoadTexture()
        {
            FWDebug.Info("Loading skin texture [" + m_sTexture + "]");
            m_Texture = new FWTexture(Game, m_sTexture, true);
            IFWText text = (IFWText)Game.Services.GetService(typeof(IFWText));
            // Loads the skin font through the text service, using the name recorded by LoadSkin.
            text.LoadFont(m_sFont);
        }

        //--------------------------------------------------- Sprite Retrieval ---
        public SortedList<int, FWSkinSprite> GetSprites(string name)
        {
            // The inner list is keyed 0, 1, 2 and so on, in the document order of the object's
            // sprite elements.
            return m_Sprites[name].m_Sprites;
        }

        public Color GetStateColor(string s)
        {
            return m_StateColor[s];
        }

        public Color GetTextColor(string s)
        {
            return m_TextColor[s];
        }

        public FWTextBuffer GetTextBuffer(string s)
        {
            return m_slTextBuffer[s];
        }

        //---------------------------------------------------- Loading the XML ---
        public bool LoadSkin(string file)
        {
            
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            
            // Both root attributes are required; loading stops at the first one that is missing.
            if (!doc.DocumentElement.HasAttribute("file"))
            {
                FWDebug.Error("\"file\" attribute missing from the skin element.");
                return false;
            }

            m_sTexture = doc.DocumentElement.GetAttribute("file");

            if (!doc.DocumentElement.HasAttribute("font"))
            {
                FWDebug.Error("\"font\" attribute missing from the skin element.");
                return false;
            }
            m_sFont = doc.DocumentElement.GetAttribute("font");

            // The absolute path only finds top-level object elements under a root named skin. "/"
            // starts the key prefix for each of them.
            XmlNodeList xObjList = doc.DocumentElement.SelectNodes("/skin/object");
            foreach (XmlNode xNode in xObjList)
            {
                XmlElement xElement = (XmlElement)xNode;

                if (!LoadObject(xElement, "/"))
                {
                    FWDebug.Error("Failed to load object.");
                    return false;   
                }

            }

            return true;
        }

        //------------------------------------ Loading xml children elements ---
        protected bool LoadObject(XmlElement eObj, string pName)
        {
            if (!eObj.HasAttribute("name"))
            {
                FWDebug.Error("\"name\" attribute missing from <object>");
                return false;
            }
            string name = eObj.GetAttribute("name");

            // Every object gets a text buffer, even without padding attributes.
            m_slTextBuffer.Add(name, new FWTextBuffer());  
            if (eObj.HasAttribute("hTextBuffer"))
            {
                m_slTextBuffer[name].HorizontalBuffer = Convert.ToInt32(eObj.GetAttribute("hTextBuffer"));
            }
            if (eObj.HasAttribute("vTextBuffer"))
            {
                m_slTextBuffer[name].VerticalBuffer = Convert.ToInt32(eObj.GetAttribute("vTextBuffer"));
            }

            // Children are loaded before this object's own states, with a longer prefix. Example:
            // a top-level "window" with a child "button" gives the child the prefix "/window/".
            XmlNodeList xObjList = eObj.SelectNodes("object");
            foreach (XmlNode xNode in xObjList)
            {
                XmlElement xElement = (XmlElement)xNode;

                if (!LoadObject(xElement, pName + name + "/"))
                {
                    FWDebug.Error("Failed to load child object.");
                    return false;
                }
            }

            XmlNodeList xStateList = eObj.SelectNodes("state");
            foreach (XmlNode xNode in xStateList)
            {
                XmlElement eState = (XmlElement)xNode;

                if (!eState.HasAttribute("name"))
                {
                    FWDebug.Error("\"name\" attribute missing from <state>.");
                    return false;
                    
                }
                string sName = eState.GetAttribute("name");

                Point p;
                Color c, ct;
                if (!LoadState(eState, out p, out c, out ct))
                {
                    FWDebug.Error("Failed to load the state.");
                    return false;
                }

                // Example key: state "hover" of that child becomes "/window/button-hover". The
                // sprites are read from the object element, so every state of an object reuses the
                // same rectangles, each paired with that state's offset.
                if (!LoadSprite(eObj, pName + name + "-" + sName, p))
                {
                    FWDebug.Error("Failed to load sprites.");
                    return false;
                }

                // Add throws ArgumentException if the same object path and state name appear
                // twice.
                m_StateColor.Add(pName+name+"-"+sName, c);
                m_TextColor.Add(pName + name + "-" + sName, ct);

            }

            return true;
        }

        //----------------------------------------------- Loading xml states ---
        protected bool LoadState(XmlElement eObj, out Point p, out Color c, out Color ct)
        {
            // C# requires out parameters to be assigned before any return, including the failure
            // returns below.
            p = Point.Zero;
            c = Color.White;
            ct = Color.White;
            if (!eObj.HasAttribute("xOffset") || !eObj.HasAttribute("yOffset"))
            {
                FWDebug.Error("Missing \"xOffset\" and/or \"yOffset\" attributes from <state>.");
                return false;
            }
            p = new Point(Convert.ToInt32(eObj.GetAttribute("xOffset")), Convert.ToInt32(eObj.GetAttribute("yOffset")));

            XmlElement eColor = (XmlElement)eObj.SelectSingleNode("color");
            if (!eColor.HasAttribute("red") || !eColor.HasAttribute("green") || !eColor.HasAttribute("blue") || !eColor.HasAttribute("alpha"))
            {
                FWDebug.Error("Missing \"red\" and/or \"green\" and/or \"blue\" and/or \"alpha\" attributes from <state/color>.");
                return false;
            }
            // Convert.ToByte limits each channel to 0–255; larger values throw OverflowException.
            c = new Color(Convert.ToByte(eColor.GetAttribute("red")), Convert.ToByte(eColor.GetAttribute("green")), Convert.ToByte(eColor.GetAttribute("blue")), Convert.ToByte(eColor.GetAttribute("alpha")));
            
            eColor = (XmlElement)eObj.SelectSingleNode("textColor");
            if (!eColor.HasAttribute("red") || !eColor.HasAttribute("green") || !eColor.HasAttribute("blue") || !eColor.HasAttribute("alpha"))
            {
                FWDebug.Error("Missing \"red\" and/or \"green\" and/or \"blue\" and/or \"alpha\" attributes from <state/textColor>.");
                return false;
            }
            ct = new Color(Convert.ToByte(eColor.GetAttribute("red")), Convert.ToByte(eColor.GetAttribute("green")), Convert.ToByte(eColor.GetAttribute("blue")), Convert.ToByte(eColor.GetAttribute("alpha")));

            return true;
        }

        //---------------------------------------------- Loading xml sprites ---
        protected bool LoadSprite(XmlElement eObj, string name, Point p)
        {
            int i = 0;

            // Add throws if this path-and-state key was already loaded. An object without sprite
            // elements gets an empty list and still succeeds.
            m_Sprites.Add(name, new FWSprites());

            XmlNodeList xSpriteList = eObj.SelectNodes("sprite");
            foreach (XmlNode xNode in xSpriteList)
            {
                XmlElement eSprite = (XmlElement)xNode;

                if (!eSprite.HasAttribute("x") || !eSprite.HasAttribute("y") || !eSprite.HasAttribute("width") || !eSprite.HasAttribute("height"))
                {
                    FWDebug.Error("Missing \"x\" and/or \"y\" and/or \"width\" and/or \"height\" attributes from <Object/sprite>.");
                    return false;
                }

                Rectangle r = new Rectangle(Convert.ToInt32(eSprite.GetAttribute("x")), Convert.ToInt32(eSprite.GetAttribute("y")), Convert.ToInt32(eSprite.GetAttribute("width")), Convert.ToInt32(eSprite.GetAttribute("height")));
                // Each sprite pairs the state's offset point with its rectangle on the skin
                // texture.
                m_Sprites[name].m_Sprites.Add(i++, new FWSkinSprite(p, r));

            } 

            return true;
        }
    }
}
