/*
 * Draws the sliding part of a scroll bar using skin sprites and colours under the "/scrollbarBox-"
 * keys, chosen by the object's state. Its size and position are set by the owning scroll bar.
 */
using Microsoft.Xna.Framework;

namespace CYNORIA.FWGui
{
    class FWGuiScrollBox : FWGuiObject
    {
        public FWGuiScrollBox(Game game, string name, FWGuiObject parent)
            : base(game, name, parent)
        {

        }

        protected override void SetSkinColors()
        {
            // Text colours and fill colours are read from the same three state keys that Draw uses
            // for sprites.
            DisabledTextColor = m_Skin.GetTextColor("/scrollbarBox-disabled");
            EnabledTextColor = m_Skin.GetTextColor("/scrollbarBox-enabled");
            HoverTextColor = m_Skin.GetTextColor("/scrollbarBox-hover");

            DisabledColor = m_Skin.GetStateColor("/scrollbarBox-disabled");
            EnabledColor = m_Skin.GetStateColor("/scrollbarBox-enabled");
            HoverColor = m_Skin.GetStateColor("/scrollbarBox-hover");
        }

        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
        {
            // Update position, and fire events.
            base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }

            // Only the box's own sprites are drawn here, because base.Draw is not called. In the
            // HasFocus state nothing is drawn.
            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    DrawSprites(m_Skin.GetSprites("/scrollbarBox-disabled"), DisabledColor);
                    break;
                case FWGuiObjectState.Enabled:
                    DrawSprites(m_Skin.GetSprites("/scrollbarBox-enabled"), EnabledColor);
                    break;
                case FWGuiObjectState.Hovering:
                    DrawSprites(m_Skin.GetSprites("/scrollbarBox-hover"), HoverColor);
                    break;
                case FWGuiObjectState.HasFocus:
                    break;
            }

            return;
        }
    }
}
