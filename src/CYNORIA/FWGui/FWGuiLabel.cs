/*
 * Draws a text string inside the object's bounds in a color chosen from the object's state, then
 * lets the base class draw its sub-objects. The text and its alignment come either from the Text
 * property or from name/value pairs passed to ProcessSetting, which handles three names itself and
 * hands every other name to the base class.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CYNORIA;
using CYNORIA.FWInput;
using CYNORIA.FWText;
using CYNORIA.FWTextures;

namespace CYNORIA.FWGui
{
    class FWGuiLabel : FWGuiObject
    {
        /// <summary>
        /// Stays null until Text or the "text" setting assigns it; while null, Draw returns before
        /// base.Draw, so the label's sub-objects are not drawn either.
        /// </summary>
        protected String m_sText;
        public String Text
        {
            get { return m_sText; }
            set { m_sText = value; }
        }

        protected HorizJust m_hAlign = new HorizJust();
        protected VertJust m_vAlign = new VertJust();

        public FWGuiLabel(Game game, String name, FWGuiObject parent)
            : base(game, name, parent)
        {
            m_Type = FWGuiTypes.Label;
        }

        public override void Draw(GameTime gameTime)
        {
            // If we shouldn't be drawn, do not draw our sub objects..
            if (!Visible) { return; }

            // Gotta have text to draw.
            if (m_sText == null) { return; }

            // The state only picks the color; HasFocus and any unlisted state draw no text, though
            // base.Draw still runs for them.
            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_sText, DisabledTextColor, ObjectBounds, m_hAlign, m_vAlign);
                    break;
                case FWGuiObjectState.Enabled:
                    m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_sText, EnabledTextColor, ObjectBounds, m_hAlign, m_vAlign);
                    break;
                case FWGuiObjectState.Hovering:
                    m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_sText, HoverTextColor, ObjectBounds, m_hAlign, m_vAlign);
                    break;
                case FWGuiObjectState.HasFocus:
                    break;
                default:
                    break;
            }


            // Let the base class draw it's controls / sub-objects
            base.Draw(gameTime);
        }

        /// <summary>
        /// Returns true for "vAlign", "hAlign" and "text" even when the value is not recognised:
        /// hAlign=middle, for example, leaves m_hAlign unchanged but still reports the setting as
        /// handled. Matching is case-sensitive, so "Center" is ignored too.
        /// </summary>
        public override bool ProcessSetting(string name, string value)
        {
            switch (name)
            {
                case "vAlign":
                    switch (value)
                    {
                        case "top":
                            m_vAlign = VertJust.Top;
                            break;
                        case "center":
                            m_vAlign = VertJust.Center;
                            break;
                        case "bottom":
                            m_vAlign = VertJust.Bottom;
                            break;
                        default:
                            break;
                    }
                    return true;
                case "hAlign":
                    switch (value)
                    {
                        case "left":
                            m_hAlign = HorizJust.Left;
                            break;
                        case "center":
                            m_hAlign = HorizJust.Center;
                            break;
                        case "right":
                            m_hAlign = HorizJust.Right;
                            break;
                        default:
                            break;
                    }
                    return true;
                case "text":
                    m_sText = value;
                    return true;
                default:
                    // Any other name, including a differently cased "Text", is left to
                    // FWGuiObject.
                    return base.ProcessSetting(name, value);
            }
        }
    }
}
