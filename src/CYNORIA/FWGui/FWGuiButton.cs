/*
 * Implements a clickable GUI button and a window close box built on it. FWGuiButton draws a sprite
 * set and a centred label for each state. It picks the sprites by adding "-disabled", "-enabled"
 * or "-hover" to m_sSkinLabel. UpdateObject raises Clicked when the base update has left the
 * button Hovering and mouse button 1 is released. The "label" and "autosize" settings arrive
 * through ProcessSetting, and AutoSize must be set before Initialize, the only place the size is
 * measured. FWGuiWindowClose keeps the same state handling but is a fixed 26x26 box at (2,2),
 * draws only one sprite with no text, and hooks its own Close to Clicked.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CYNORIA;
using CYNORIA.FWText;

namespace CYNORIA.FWGui
{
    public class FWGuiButton : FWGuiObject
    {
        /// <summary>
        /// Handlers receive the button that was clicked, so one handler can serve several buttons.
        /// </summary>
        public delegate void _Clicked( FWGuiButton button );
        /// <summary>
        /// Public multicast field that stays null until someone subscribes, which is why
        /// UpdateObject checks it before invoking.
        /// </summary>
        public _Clicked Clicked;

        public string Label
        {
            get { return m_Label; }
            set { m_Label = value; }
        }

        public bool AutoSize
        {
            get { return m_AutoSize; }
            set { m_AutoSize = value; }
        }

        /// <summary>
        /// Read only in Initialize, so changing it afterwards does not resize the button.
        /// </summary>
        protected bool m_AutoSize;
        /// <summary>
        /// Prefix for the skin sprite keys; Draw appends the state suffix, giving for example
        /// "/button-hover". Subclasses replace it, as FWGuiWindowClose does with "/winClose".
        /// </summary>
        protected string m_sSkinLabel   = "/button";
        protected string m_Label        = "None";

        public FWGuiButton(Game game, string name, FWGuiObject parent )
            : base(game, name, parent)
        {
            m_Type = FWGuiTypes.Button;
        }

        /// <summary>
        /// With AutoSize on, the button takes the measured label size, truncated to int: a label
        /// measuring 80.6 x 20.2 gives Width 80 and Height 20. The size is set before
        /// base.Initialize runs.
        /// </summary>
        public override void Initialize()
        {
            if (AutoSize)
            {
                Vector2 v = m_Text.MeasureString(m_Skin.Font, m_Label);
                Width = (int)v.X;
                Height = (int)v.Y;
            }
            
            base.Initialize();
        }

        /// <summary>
        /// Uses fixed "/button-..." keys rather than m_sSkinLabel, so a subclass with its own
        /// prefix has to override this to get matching colours.
        /// </summary>
        protected override void SetSkinColors()
        {
            DisabledTextColor   = m_Skin.GetTextColor("/button-disabled");
            EnabledTextColor    = m_Skin.GetTextColor("/button-enabled");
            HoverTextColor      = m_Skin.GetTextColor("/button-hover");

            DisabledColor       = m_Skin.GetStateColor("/button-disabled");
            EnabledColor        = m_Skin.GetStateColor("/button-enabled");
            HoverColor          = m_Skin.GetStateColor("/button-hover");
        }

        /// <summary>
        /// Each state draws its sprites and then its label, centred both ways in ObjectBounds;
        /// HasFocus draws nothing at all.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;

            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    DrawSprites(m_Skin.GetSprites(m_sSkinLabel + "-disabled"), DisabledColor);
                    m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_Label, DisabledTextColor, 
                                    ObjectBounds, HorizJust.Center, VertJust.Center);
                    break;
                case FWGuiObjectState.Enabled:
                    DrawSprites(m_Skin.GetSprites(m_sSkinLabel + "-enabled"), EnabledColor);
                    m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_Label, EnabledTextColor,
                                    ObjectBounds, HorizJust.Center, VertJust.Center);
                    break;
                case FWGuiObjectState.Hovering:
                    DrawSprites(m_Skin.GetSprites(m_sSkinLabel + "-hover"), HoverColor);
                    m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_Label, HoverTextColor,
                                    ObjectBounds, HorizJust.Center, VertJust.Center);
                    break;
                case FWGuiObjectState.HasFocus:
                    break;
            }
        }

        /// <summary>
        /// Returns true when this class consumed the setting; any other name falls through to the
        /// base. Any autosize value other than "0" turns it on, so "1", "yes" and "" all give true.
        /// </summary>
        public override bool ProcessSetting(string name, string value)
        {
            if (name == "label")
            {
                Label = value;
                return true;
            }

            if (name == "autosize")
            {
                AutoSize = value == "0" ? false : true;
                return true;
            }

            return base.ProcessSetting(name, value);
        }



        /// <summary>
        /// A disabled button returns before the base update as well, so its state is not refreshed
        /// while disabled.
        /// </summary>
        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
        {
            if (!Enabled) return;

            base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);

            // The mouse handling state is passed by ref and shared with other objects; the
            // comparison relies on the enum order, accepting Handling and any value before it.
            if( bMouse <= FWInputHandleState.Handling && m_State == FWGuiObjectState.Hovering )
            {
                if (m_Input.IsButtonReleased(1))
                {
                    if (Clicked != null)
                    {
                        Clicked(this);
                    }
                }
            }
        }
    }

    public class FWGuiWindowClose : FWGuiButton
    {
        public FWGuiWindowClose(Game game, string name, FWGuiObject parent)
            : base(game, name, parent)
        {
            m_Type = FWGuiTypes.Button;
            m_sSkinLabel = "/winClose";

            XPos = 2;
            YPos = 2;
            Width = 26;
            Height = 26;

            // Subscribed in the constructor, so every close box hides its parent window on click
            // without any outside wiring.
            Clicked += new _Clicked(Close);
        }

        /// <summary>
        /// Builds the keys from m_sSkinLabel, giving "/winClose-disabled" and so on, instead of the
        /// base class's fixed "/button" keys.
        /// </summary>
        protected override void SetSkinColors()
        {
            DisabledTextColor   = m_Skin.GetTextColor(m_sSkinLabel + "-disabled");
            EnabledTextColor    = m_Skin.GetTextColor(m_sSkinLabel + "-enabled");
            HoverTextColor      = m_Skin.GetTextColor(m_sSkinLabel + "-hover");

            DisabledColor       = m_Skin.GetStateColor(m_sSkinLabel + "-disabled");
            EnabledColor        = m_Skin.GetStateColor(m_sSkinLabel + "-enabled");
            HoverColor          = m_Skin.GetStateColor(m_sSkinLabel + "-hover");
        }

        public override bool ProcessSetting(string name, string value)
        {
            return base.ProcessSetting(name, value);
        }

        /// <summary>
        /// The button argument is ignored; m_Parent must be set, since HideWindow is called on it
        /// directly.
        /// </summary>
        public void Close(FWGuiButton button)
        {
            m_Parent.HideWindow();
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;

            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    DrawSprites(m_Skin.GetSprites(m_sSkinLabel + "-disabled"), DisabledColor);
                    break;
                case FWGuiObjectState.Enabled:
                    DrawSprites(m_Skin.GetSprites(m_sSkinLabel + "-enabled"), EnabledColor);
                    break;
                case FWGuiObjectState.Hovering:
                    DrawSprites(m_Skin.GetSprites(m_sSkinLabel + "-hover"), HoverColor);
                    break;
                case FWGuiObjectState.HasFocus:
                    break;
            }

        }

        /// <summary>
        /// Stretches only the sprite stored under key 0 across ObjectBounds. The SortedList indexer
        /// looks up by key, so the sprite set must contain key 0 or a KeyNotFoundException is
        /// thrown.
        /// </summary>
        protected override void DrawSprites(SortedList<int, FWSkinSprite> sprites, Color c)
        {
            if (!m_bDrawSprites) return;

            m_SpriteBatch.Draw(m_Skin.Texture, ObjectBounds, sprites[0].Rect, c);
        }

        /// <summary>
        /// Overridden to draw nothing, so the close box never shows text.
        /// </summary>
        protected override void DrawText(string text)
        {
            return;
        }
    }
}
