/*
 * Builds a vertical scroll bar from an up button, a down button and a box that slides between
 * them, and tracks an integer position from 0 to ScrollSize. The buttons' Clicked events call Up
 * and Down, which step the position by one and move the box two pixels per step. The Width, Height
 * and ScrollSize setters all recompute the box height so that the box plus its 2 * ScrollSize
 * pixels of travel fill the gap between the buttons. The bar starts disabled and is enabled only
 * by setting a nonzero ScrollSize.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYNORIA.FWGui
{
    class FWGuiScrollBar : FWGuiObject
    {
        #region Member Variables
        protected FWGuiScrollButton m_Up;
        protected FWGuiScrollButton m_Down;
        protected FWGuiScrollBox m_Box;

        /// <summary>
        /// Current step, kept within 0..m_iScrollSize by Up and Down.
        /// </summary>
        protected int m_iScrollPosition;
        /// <summary>
        /// Number of steps available; each step moves the box 2 pixels.
        /// </summary>
        protected int m_iScrollSize;

        #endregion

        #region Properties
        public override int Width
        {
            get { return base.Width; }
            set
            {
                base.Width = value;
                // The buttons are made square with the bar's width as their side. The Height
                // setter places the down button using this height, so that placement reflects
                // whatever Width was set before it.
                m_Up.Width = value;
                m_Up.Height = value;
                m_Down.Width = value;
                m_Down.Height = value;
                m_Box.Width = value;
                // Puts the box directly below the up button, whose height now equals value.
                m_Box.YPos = value;
                // Example: Height 200, Width 20 and ScrollSize 10 give 200 - 20 - 20 - 20 + 1 =
                // 141, leaving room for the box to travel 10 steps of 2 pixels.
                m_Box.Height = Height - m_Up.Height - m_Down.Height - (2 * m_iScrollSize) + 1;
            }
        }

        public override int Height
        {
            get { return base.Height; }
            set
            {
                base.Height = value;
                m_Down.YPos = value - m_Down.Height;
                m_Box.Height = Height - m_Up.Height - m_Down.Height - (2 * m_iScrollSize) + 1;
            }
        }

        public int ScrollPosition
        {
            get { return (m_iScrollPosition); }
        }

        public int ScrollSize
        {
            get { return (m_iScrollSize); }
            set
            {  
                m_iScrollSize = value;
                m_Box.Height = Height - m_Up.Height - m_Down.Height - (2 * m_iScrollSize) + 1;
                if (m_iScrollSize == 0)
                {
                    Enabled = false;
                }
                else
                {
                    Enabled = true;
                }
            }
        }
        #endregion

        public FWGuiScrollBar(Game game, string name, FWGuiObject parent): base(game, name, parent)
        {
            m_Type = FWGuiTypes.ScrollBar;
 
            m_Up = new FWGuiScrollButton(game, name + "_Up", this, "/scrollbarUp-");
            m_Down = new FWGuiScrollButton(game, name + "_Down", this, "/scrollbarDown-");
            m_Box = new FWGuiScrollBox(game, name + "_Box", this);
  
            m_Up.Clicked += new FWGuiButton._Clicked(Up);
            m_Down.Clicked += new FWGuiButton._Clicked(Down);

            Enabled = false;
        }

        public void Up(FWGuiButton button)
        {
            // The decrement happens before the test. At position 0 it briefly becomes -1 and is
            // reset to 0, and the box does not move.
            if ((--m_iScrollPosition) < 0)
            {
                m_iScrollPosition = 0;
            }
            else
            {
                m_Box.YPos = m_Box.ObjectSpace.Y - 2;
            }
        }

        /// <summary>
        /// Scroll the list box by one item.
        /// </summary>
        /// <param name="button">The button that generated this event.</param>
        public void Down(FWGuiButton button)
        {
            // At a position equal to ScrollSize, the increment overshoots by one and is pulled
            // back. The box therefore moves only when a step was really taken.
            if ((++m_iScrollPosition) > m_iScrollSize)
            {
                m_iScrollPosition = m_iScrollSize;
            }
            else
            {
                m_Box.YPos = m_Box.ObjectSpace.Y + 2;
            }
        }

        protected override void SetSkinColors()
        {
            DisabledTextColor = m_Skin.GetTextColor("/scrollbar-disabled");
            EnabledTextColor = m_Skin.GetTextColor("/scrollbar-enabled");
            HoverTextColor = m_Skin.GetTextColor("/scrollbar-hover");

            DisabledColor = m_Skin.GetStateColor("/scrollbar-disabled");
            EnabledColor = m_Skin.GetStateColor("/scrollbar-enabled");
            HoverColor = m_Skin.GetStateColor("/scrollbar-hover");
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }

            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    DrawSprites(m_Skin.GetSprites("/scrollbar-disabled"), DisabledColor);
                    break;
                case FWGuiObjectState.Enabled:
                    DrawSprites(m_Skin.GetSprites("/scrollbar-enabled"), EnabledColor);
                    break;
                case FWGuiObjectState.Hovering:
                    DrawSprites(m_Skin.GetSprites("/scrollbar-hover"), HoverColor);
                    break;
                case FWGuiObjectState.HasFocus:
                    break;
            }
            // The HasFocus state draws no bar sprites. The base draw still runs after the bar's
            // sprites in every visible state.
            base.Draw(gameTime);
            return;
        }
    }
}
