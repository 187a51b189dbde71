/*
 * Implements a bitmap font read from an XML description. The root element must carry fontTexture,
 * may carry lineHeight (default 16), and holds char elements, each giving an id, a glyph rectangle
 * in the texture and a moveSpace advance. The constructor adds the font to Game.Components only
 * after everything has parsed; any failure is logged and rethrown. MeasureText adds up the
 * advances, and the three DrawText overloads place the glyphs around a centre point, from a
 * top-left point, or justified in a rectangle. Characters with no entry are skipped by both, so
 * they take no width.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CYNORIA.FWTextures;


namespace CYNORIA.FWText
{
    public class FWFont : GameComponent
    {
        /// <summary>
        /// One glyph: its source rectangle in the font texture and how far the pen moves after
        /// drawing it.
        /// </summary>
        protected class CharClass
        {
            public Rectangle    Rect;
            public int          MoveSpace;

            public CharClass(XmlElement xml)
            {
                Rect        = FWHelper.RectFromXml(xml);
                // moveSpace must parse as an integer, or Convert.ToInt32 throws and the font fails
                // to load.
                MoveSpace   = Convert.ToInt32(xml.GetAttribute("moveSpace"));
            }
        }

        /// <summary>
        /// The font texture; this font owns it and disposes it.
        /// </summary>
        protected FWTexture m_fwTexture;

        /// <summary>
        /// Glyphs keyed by character; a duplicate id makes SortedList.Add throw, which aborts the
        /// load.
        /// </summary>
        protected SortedList<char, CharClass> m_slChars;

        public int LineHeight
        {
            get { return m_iLineHeight; }
        }
        protected int m_iLineHeight = 16;

        public FWFont(Game game, string xmlFontFile)
            : base( game )
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                
                FWDebug.Info("Loading font file [" + xmlFontFile + "].");
                xmlDoc.Load(xmlFontFile);

                XmlElement xmlRoot = xmlDoc.DocumentElement;

                if (! xmlRoot.HasAttribute("fontTexture") )
                {
                    FWDebug.Error("Missing \"fontTexture\" attribute!");
                    throw new Exception( "Missing \"fontTexture\" attribute!" );
                }

                FWDebug.Info("Loading our font texture [" + xmlRoot.GetAttribute("fontTexture") + "].");
                m_fwTexture = new FWTexture(Game, xmlRoot.GetAttribute("fontTexture"));

                if( xmlRoot.HasAttribute("lineHeight") )
                {
                    m_iLineHeight = Convert.ToInt32(xmlRoot.GetAttribute("lineHeight"));
                }

                m_slChars = new SortedList<char, CharClass>();

                XmlNodeList nodeList = xmlRoot.SelectNodes("char");
                
                foreach( XmlNode _node in nodeList)
                {
                    XmlElement node = (XmlElement)_node;

                    if( !node.HasAttribute("id") )
                    {
                        Exception e = new Exception("Missing \"id\" attribute for <char>.");
                        FWDebug.Error(e);

                        throw e;
                    }

                    FWDebug.Info( "Loading <char id=\"" + node.GetAttribute("id") + "\">" );
                    CharClass cc = new CharClass( node );

                    // Convert.ToChar on a string requires exactly one character, so a
                    // multi-character id fails the load.
                    m_slChars.Add( Convert.ToChar(node.GetAttribute("id")), cc );
                }

                // Registered only after the whole file has parsed, so a font that fails is never
                // added to the game's components.
                Game.Components.Add(this);
            }
            catch (Exception ex)
            {
                FWDebug.Error(ex);
                // The bare throw rethrows the original exception with its stack trace after it has
                // been logged.
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if( disposing )
            {
                m_fwTexture.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Adds up the advances, not the glyph widths: "Hi" with advances 10 and 4 at scale 2
        /// measures 28.
        /// </summary>
        public float MeasureText( string text, float scale )
        {
            float retval = 0;

            CharEnumerator ce = text.GetEnumerator();

            while (ce.MoveNext())
            {
                if (m_slChars.ContainsKey(ce.Current))
                {
                    CharClass cc = m_slChars[ce.Current];

                    retval += cc.MoveSpace * scale;
                }
            }

            return retval;
        }

        /// <summary>
        /// Treats pos as the centre of the text. Width 28, LineHeight 16, scale 2 and pos (100, 50)
        /// start drawing at (86, 34). Glyphs are drawn with scaling at layer depth 0.5.
        /// </summary>
        public void DrawText(SpriteBatch sb, string text, Vector2 pos, Color color, float scale)
        {
            // Get the size of the text
            float width = MeasureText( text, scale );

            // Adjust position of text so we start drawing at correct spot
            pos.X = pos.X - (width / 2);
            pos.Y = pos.Y - (LineHeight * scale / 2);

            // Iterate through each character in the string
            CharEnumerator ce = text.GetEnumerator();

            while (ce.MoveNext())
            {
                if( m_slChars.ContainsKey( ce.Current  ) )
                {
                    CharClass cc = m_slChars[ce.Current];

                    sb.Draw(m_fwTexture.Texture, pos, cc.Rect, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
                    pos.X += cc.MoveSpace * scale;
                }
            }
        }

        /// <summary>
        /// Draws from (x, y) as the top-left corner. Each destination rectangle is the glyph size
        /// times scale, truncated to int.
        /// </summary>
        public void DrawText(SpriteBatch sb, string text, int x, int y, Color color, float scale)
        {
            Vector2 v = new Vector2(x, y);

            CharEnumerator ce = text.GetEnumerator();

            while (ce.MoveNext())
            {
                if (m_slChars.ContainsKey(ce.Current))
                {
                    CharClass cc = m_slChars[ce.Current];

                    Rectangle drawDest = new Rectangle((int)v.X, (int)v.Y, (int)(cc.Rect.Width * scale), (int)(cc.Rect.Height * scale));

                    sb.Draw(m_fwTexture.Texture, drawDest, cc.Rect, color);
                    v.X += cc.MoveSpace * scale;
                }
            }
        }

        /// <summary>
        /// Places the first glyph by justification, then advances the pen like the other overloads.
        /// Centring in a rectangle at x 0 and width 200 with text 28 wide starts at 86; Bottom
        /// starts at rect bottom minus LineHeight times scale.
        /// </summary>
        public void DrawText(SpriteBatch sb, string text, Rectangle rect, HorizJust hAdj, VertJust vJust, Color color, float scale)
        {
            Vector2 v = Vector2.Zero;

            switch (vJust)
            {
                case VertJust.Top:      v.Y = rect.Y;   break;
                case VertJust.Center:   v.Y = (rect.Y + rect.Height / 2) - (LineHeight * scale / 2); break;
                case VertJust.Bottom:   v.Y = (rect.Y + rect.Height) - (LineHeight * scale); break;
            }

            switch (hAdj)
            {
                case HorizJust.Left:    v.X = rect.X; break;
                case HorizJust.Center:  
                    float w1 = MeasureText(text, scale);
                    v.X = (rect.X + rect.Width / 2) - (w1 / 2);
                    break;
                case HorizJust.Right:   
                    float w2 = MeasureText(text, scale);
                    // The measured width is truncated to int only for right justification.
                    v.X = rect.X + rect.Width - (int)w2;
                    break;
            }

            CharEnumerator ce = text.GetEnumerator();

            while (ce.MoveNext())
            {
                if (m_slChars.ContainsKey(ce.Current))
                {
                    CharClass cc = m_slChars[ce.Current];

                    Rectangle drawDest = new Rectangle((int)v.X, (int)v.Y, (int)(cc.Rect.Width * scale), (int)(cc.Rect.Height * scale));

                    sb.Draw(m_fwTexture.Texture, drawDest, cc.Rect, color);
                    v.X += cc.MoveSpace * scale;
                }
            }
        }
    }
}
