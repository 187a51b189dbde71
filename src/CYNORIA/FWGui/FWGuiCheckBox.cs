/*
 * A GUI check box that flips its checked flag when a mouse button is released while the pointer
 * hovers over it, then reports the new value through the Clicked delegate. The checked flag
 * selects a skin label prefix. Draw adds a suffix for the current state to that prefix and draws
 * the first sprite of the matching skin entry, tinted by state. A "checked" setting can set the
 * starting value.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYNORIA.FWGui
{
    public class FWGuiCheckBox : FWGuiObject
    {
        public delegate void _Clicked(bool value);
        public _Clicked Clicked;

        protected bool m_bChecked = false;
        /// <summary>
        /// Skin label prefix that stays in step with m_bChecked. Draw appends "-disabled",
        /// "-enabled" or "-hover" to it to build the skin key.
        /// </summary>
        protected string m_sSkinLabel = "/checkBox-empty";
        public bool Checked
        {
            get { return m_bChecked; }
            // Setting the value in code switches the skin label but does not raise Clicked. Only a
            // mouse toggle in UpdateObject does.
            set 
            {
                m_bChecked = value;
                if (m_bChecked == true)
                {
                    m_sSkinLabel = "/checkBox-checked";
                }
                else
                {
                    m_sSkinLabel = "/checkBox-empty";
                }
            }
        }

        public FWGuiCheckBox(Game game, string name, FWGuiObject parent)
            :base(game, name, parent)
        {
            m_Type = FWGuiTypes.CheckBox;
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible)
            {
                return;
            }

            SortedList<int, FWSkinSprite> sprites;

            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    {
                        // Only the first sprite stored under the key is drawn, scaled to fill
                        // ObjectBounds.
                        sprites = m_Skin.GetSprites(m_sSkinLabel + "-disabled");
                        m_SpriteBatch.Draw(m_Skin.Texture, ObjectBounds, sprites[0].Rect, DisabledColor);
                    }
                    break;
                case FWGuiObjectState.Enabled:
                    {
                        sprites = m_Skin.GetSprites(m_sSkinLabel + "-enabled");
                        m_SpriteBatch.Draw(m_Skin.Texture, ObjectBounds, sprites[0].Rect, EnabledColor);
                    }
                    break;
                case FWGuiObjectState.Hovering:
                    {
                        sprites = m_Skin.GetSprites(m_sSkinLabel + "-hover");
                        m_SpriteBatch.Draw(m_Skin.Texture, ObjectBounds, sprites[0].Rect, HoverColor);
                    }
                    break;
                // A focused box reuses the hover sprite and hover color, so it looks the same as a
                // hovered one.
                case FWGuiObjectState.HasFocus:
                    {
                        sprites = m_Skin.GetSprites(m_sSkinLabel + "-hover");
                        m_SpriteBatch.Draw(m_Skin.Texture, ObjectBounds, sprites[0].Rect, HoverColor);
                    }
                    break;
            }
        }

        public override bool ProcessSetting(string name, string value)
        {
            if (name == "checked")
            {
                // Any value other than "0" counts as checked, so "1" and "true" both check the
                // box.
                Checked = (value == "0") ? false : true;
                return true;
            }
            return base.ProcessSetting(name, value);
        }

        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
        {
            // A disabled box skips the base update as well, so its hover state and input handling
            // stay frozen.
            if (!Enabled)
            {
                return;
            }

            base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);

            // Reacts only while the mouse handle state is at or below Handling in enum order,
            // after the base update has had its turn at it.
            if (bMouse <= FWInputHandleState.Handling)
            {
                if (m_State == FWGuiObjectState.Hovering)
                {
                    if (m_Input.IsButtonReleased(1))
                    {
                        // Flips the field directly and repeats the setter's label switch, then
                        // passes the new value to the Clicked subscriber, if one is set.
                        m_bChecked = !m_bChecked;
                        if (m_bChecked)
                        {
                            m_sSkinLabel = "/checkBox-checked";
                        }
                        else
                        {
                            m_sSkinLabel = "/checkBox-empty";
                        }
                        if (Clicked != null)
                        {
                            Clicked(m_bChecked);
                        }
                    }
                }
            }
        }
    }
}
