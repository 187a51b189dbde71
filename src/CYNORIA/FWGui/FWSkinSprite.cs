/*
 * Small skin data holders: a sprite whose rectangle is shifted by an offset once at construction,
 * a collection of such sprites kept sorted by integer key, and a pair of freely settable
 * horizontal and vertical buffer sizes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace CYNORIA.FWGui
{
    public class FWSkinSprite
    {
        protected Rectangle m_Rect;
        public Rectangle Rect
        {
            get
            {
                return m_Rect;
            }
        }

        public FWSkinSprite(Point offset, Rectangle r)
        {
            // Only the position moves and width and height are kept, so offset (5,10) with
            // rectangle (2,3,40,20) stores (7,13,40,20).
            m_Rect = new Rectangle(r.X + offset.X, r.Y + offset.Y, r.Width, r.Height);
        }
    }

    public class FWSprites
    {
        public SortedList<int, FWSkinSprite> m_Sprites;

        public FWSprites()
        {
            m_Sprites = new SortedList<int, FWSkinSprite>();
        }
    }

    public class FWTextBuffer
    {
        protected int m_ihBuffer;
        protected int m_ivBuffer;
        public int HorizontalBuffer
        {
            get
            {
                return m_ihBuffer;
            }
            set
            {
                m_ihBuffer = value;
            }
        }
        public int VerticalBuffer
        {
            get
            {
                return m_ivBuffer;
            }
            set
            {
                m_ivBuffer = value;
            }
        }

        public FWTextBuffer()
        {
        }
    }
}
