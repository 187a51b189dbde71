/*
 * Provides a button whose skin keys are built by appending a state name to a prefix given at
 * construction, so one class serves both arrow buttons of a scroll bar. Each update records
 * whether the button is hovered while input button 1 is down. Draw uses that flag to show a
 * separate "click" sprite and colour in place of the hover look.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYNORIA.FWGui
{
    internal class FWGuiScrollButton : FWGuiButton
    {
           #region Member Variables
        /// <summary>
        /// Recomputed on every update. It is true only while the button is hovered and button 1 is
        /// held.
        /// </summary>
        protected bool m_bClicked = false;
        /// <summary>
        /// A prefix such as "/scrollbarUp-". It needs its trailing dash, because state names are
        /// appended to it directly.
        /// </summary>
        protected string m_sSkinType = "";
        protected Color ClickColor = Color.White;
        #endregion

        #region Construction
        public FWGuiScrollButton(Game game, string name, FWGuiObject parent, string sSkinType)
            : base(game, name, parent)
        {
            m_sSkinType = sSkinType;
            Label = "X";
        }

        protected override void SetSkinColors()
        {
            // For example, the prefix "/scrollbarDown-" plus "disabled" gives the key
            // "/scrollbarDown-disabled".
            DisabledTextColor = m_Skin.GetTextColor(m_sSkinType + "disabled");
            EnabledTextColor = m_Skin.GetTextColor(m_sSkinType + "enabled");
            HoverTextColor = m_Skin.GetTextColor(m_sSkinType + "hover");

            DisabledColor = m_Skin.GetStateColor(m_sSkinType + "disabled");
            EnabledColor = m_Skin.GetStateColor(m_sSkinType + "enabled");
            HoverColor = m_Skin.GetStateColor(m_sSkinType + "hover");
            // The click colour has no base-class counterpart and is used only by Draw.
            ClickColor = m_Skin.GetStateColor(m_sSkinType + "click");
        }
        #endregion

        #region Runtime
        /// <summary>
        /// Update the object.
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        /// <param name="bMouse">The mouse handle flag.</param>
        /// <param name="bKeyboard">The keyboard handle flag.</param>
        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
        {
            // Update position, and fire events.
            base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);

            // Runs after the base update, so m_State already reflects this frame's hover state.
            if (m_State == FWGuiObjectState.Hovering && m_Input.IsButtonDown(1))
            {
                m_bClicked = true;
            }
            else
            {
                m_bClicked = false;
            }

            return;
        }

        /// <summary>
        /// Draw the button, since we want to use a different texture based upon state.
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }

            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    DrawSprites(m_Skin.GetSprites(m_sSkinType + "disabled"), DisabledColor);
                    break;
                case FWGuiObjectState.Enabled:
                    DrawSprites(m_Skin.GetSprites(m_sSkinType + "enabled"), EnabledColor);
                    break;
                case FWGuiObjectState.Hovering:

                    // Holding the button while hovering swaps in the click sprites. Once the state
                    // leaves Hovering, the normal sprites for that state are drawn instead.
                    if ((m_bClicked) == false)
                    {
                        DrawSprites(m_Skin.GetSprites(m_sSkinType + "hover"), HoverColor);
                    }
                    else
                    {
                        DrawSprites(m_Skin.GetSprites(m_sSkinType + "click"), ClickColor);
                    }

                    break;
                case FWGuiObjectState.HasFocus:
                    break;
            }

            return;
        }
        #endregion
    }
}
