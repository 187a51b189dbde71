/*
 * Implements a GUI value slider (a track with a movable marker button and a formatted value label)
 * and a skinned game button. FWGuiSlider creates an FWGuiSliderButton and moves it along the track
 * by rewriting its ObjectSpace from a 0-to-1 fraction. The fraction is recomputed whenever the
 * value changes through the Value setter or a mouse drag. Drags are read in UpdateObject, snapped
 * to the step size, clamped to the range and reported through the Changed delegate. Settings named
 * vertical, step, min, max and format are read through ProcessSetting; FWGuiGameButton picks its
 * skin entries from a stage suffix.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using System.Xml.Linq;

using CYNORIA;
using CYNORIA.FWText;
using CYNORIA.FWInput;

namespace CYNORIA.FWGui
{
    /// <summary>
    /// Marker drawn on a slider's track; the owning FWGuiSlider sets its position and size, so the
    /// button holds no value of its own.
    /// </summary>
    public class FWGuiSliderButton : FWGuiObject
    {
        #region Constructor
        public FWGuiSliderButton(Game game, string name, FWGuiObject parent) : base(game, name, parent) { m_Type = FWGuiTypes.Generic; }
        #endregion
        public void SetVertical(bool bVertical) { m_bVertical = bVertical; }
        #region Variables
        protected bool m_bVertical = true;
        #endregion
        #region Functions
        /// <summary>
        /// Reads text and state colors from the sliderButton skin entries, one pair per drawable
        /// state.
        /// </summary>
        protected override void SetSkinColors()
        {
            DisabledTextColor = m_Skin.GetTextColor("/sliderButton-disabled");
            EnabledTextColor = m_Skin.GetTextColor("/sliderButton-enabled");
            HoverTextColor = m_Skin.GetTextColor("/sliderButton-hover");

            DisabledColor = m_Skin.GetStateColor("/sliderButton-disabled");
            EnabledColor = m_Skin.GetStateColor("/sliderButton-enabled");
            HoverColor = m_Skin.GetStateColor("/sliderButton-hover");
        }
        #endregion
        #region Draw
        /// <summary>
        /// Draws only the first sprite of the current state's skin entry, stretched over
        /// ObjectBounds and tinted with that state's color; HasFocus draws nothing, and any state
        /// not listed returns without drawing.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;

            SortedList<int, FWSkinSprite> sprites;
            switch (m_State)
            {
                default:
                    return;
                case FWGuiObjectState.Disabled:
                    sprites = m_Skin.GetSprites("/sliderButton-disabled");
                    m_SpriteBatch.Draw(m_Skin.Texture, ObjectBounds, sprites[0].Rect, DisabledColor);
                    break;
                case FWGuiObjectState.Enabled:
                    sprites = m_Skin.GetSprites("/sliderButton-enabled");
                    m_SpriteBatch.Draw(m_Skin.Texture, ObjectBounds, sprites[0].Rect, EnabledColor);
                    break;
                case FWGuiObjectState.Hovering:
                    sprites = m_Skin.GetSprites("/sliderButton-hover");
                    m_SpriteBatch.Draw(m_Skin.Texture, ObjectBounds, sprites[0].Rect, HoverColor);
                    break;
                case FWGuiObjectState.HasFocus:
                    break;
            }
        }
        #endregion
        #region Input handling
        /// <summary>
        /// After the base processing the mouse state is forced back to NotHandled, so whatever the
        /// base did, callers see the mouse as unhandled once this button has run.
        /// </summary>
        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
        {
            base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);
            bMouse = FWInputHandleState.NotHandled;
        }
        #endregion
    }
    /// <summary>
    /// Value slider: m_Value holds the value in the range m_fMin to m_fMax, and m_fValue holds the
    /// same position as a 0-to-1 fraction along the track.
    /// </summary>
    public class FWGuiSlider : FWGuiObject
    {
        /// <summary>
        /// Signature of the change callback; it receives the snapped and clamped value.
        /// </summary>
        public delegate void _Changed(float value);

        #region Constructors
        public FWGuiSlider(Game game, string name, FWGuiObject parent) : base(game, name, parent) 
        { 
            m_Type = FWGuiTypes.Slider;
            // The button is created with this slider as its parent and is positioned only by
            // UpdateSliderPosition.
            m_Button = new FWGuiSliderButton(Game, name + ".SliderButton", this);
        }
        #endregion
        #region Variables
        protected FWGuiSliderButton m_Button;
        /// <summary>
        /// Track area in the slider's own coordinates; Initialize insets it 10 pixels from each
        /// edge, and GlobalBoundary shifts it by XPos and YPos for mouse tests.
        /// </summary>
        protected Rectangle m_Boundary;

        /// <summary>
        /// Current value, snapped to m_fStep and then clamped to the range, whether set through
        /// Value or by dragging.
        /// </summary>
        protected float m_Value;
        /// <summary>
        /// Fraction from 0 (bottom or left) to 1 (top or right) that places the button.
        /// </summary>
        protected float m_fValue;

        protected float m_fMax = 1f;
        protected float m_fMin = 0f;
        protected float m_fStep = 0.01f;

        protected Rectangle m_TextRect;
        /// <summary>
        /// Set by a drag that changes m_Value and cleared once Changed has been raised.
        /// </summary>
        protected bool m_bChanged;
        protected bool m_bVertical = true;

        /// <summary>
        /// .NET custom format in which the % specifier multiplies by 100, so 0.24 is shown as 24%.
        /// </summary>
        protected string m_sFormat = "0%";
        #endregion
        #region Variable access methods
        public float ValueMin { get { return m_fMin; } set { m_fMin = value; } }
        public float ValueMax { get { return m_fMax; } set { m_fMax = value; } }
        public float ValueStep { get { return m_fStep; } set { m_fStep = value; } }
        public string ValueFormat { get { return m_sFormat; } set { m_sFormat = value; } }

        public Rectangle Boundary { get { return m_Boundary; } set { m_Boundary = value; } }
        /// <summary>
        /// Example: Boundary X 10 on a slider at XPos 200 makes the pointer test start at global X
        /// 210.
        /// </summary>
        public Rectangle GlobalBoundary { get { return new Rectangle(m_Boundary.X + XPos, m_Boundary.Y + YPos, m_Boundary.Width, m_Boundary.Height); } }

        public float Value
        {
            get { return m_Value; }
            set 
            {
                // IEEERemainder returns the signed distance to the nearest multiple of m_fStep, so
                // subtracting it rounds to that multiple. With step 0.01, 0.237 gives a remainder
                // of about -0.003 and snaps to 0.24. Multiples are counted from zero, not from
                // m_fMin.
                float rem = (float)Math.IEEERemainder(value, m_fStep);
                m_Value = MathHelper.Clamp(value - rem, m_fMin, m_fMax);
                // The fraction is taken from the clamped value, so it stays within 0 to 1; with
                // min 0 and max 2, a value of 0.5 gives 0.25.
                m_fValue = (m_Value - m_fMin) / (m_fMax - m_fMin);
                UpdateSliderPosition();
                // Raised on every assignment, even when the value does not change.
                if (Changed != null) Changed(Value);
            }
        }
        public _Changed Changed;
        #endregion
        #region Functions
        protected override void SetSkinColors()
        {
            DisabledTextColor = m_Skin.GetTextColor("/slider-disabled");
            EnabledTextColor = m_Skin.GetTextColor("/slider-enabled");
            HoverTextColor = m_Skin.GetTextColor("/slider-hover");

            DisabledColor = m_Skin.GetStateColor("/slider-disabled");
            EnabledColor = m_Skin.GetStateColor("/slider-enabled");
            HoverColor = m_Skin.GetStateColor("/slider-hover");
        }
        /// <summary>
        /// Centers an 8-pixel button on the fraction's point along the track. Vertically the
        /// fraction is measured up from the bottom: with Boundary.Y 10, Height 100 and fraction
        /// 0.25, the button's top is 10 + 100 - 25 - 4 = 81. Horizontally it is measured right from
        /// the left edge: X 10, Width 100 and fraction 0.25 give 10 + 25 - 4 = 31.
        /// </summary>
        protected void UpdateSliderPosition()
        {
            if (m_bVertical)
                m_Button.ObjectSpace = new Rectangle(Boundary.X, (Boundary.Y + (Boundary.Height - (int)(Boundary.Height * m_fValue)) - 4), Boundary.Width, 8);
            else m_Button.ObjectSpace = new Rectangle(Boundary.X + (int)(Boundary.Width * m_fValue) - 4, Boundary.Y, 8, Boundary.Height);
        }
        #endregion
        #region Initialization
        public override void Initialize()
        {
            // The track is derived from Width and Height; a 120-by-40 slider gets a 100-by-20
            // track at (10, 10).
            Boundary = new Rectangle(10, 10, Width - 20, Height - 20);
            // m_fValue is still 0 unless Value was assigned earlier, so the button starts at the
            // bottom or left end.
            UpdateSliderPosition();
            // do this at the end of the initialization
            base.Initialize();
        }
        #endregion
        #region Draw
        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;

            // Screen-space track rectangle with the same 10-pixel inset as Boundary.
            Rectangle sldr = new Rectangle(ObjectBounds.X + 10, ObjectBounds.Y + 10, ObjectBounds.Width - 20, ObjectBounds.Height - 20);
            // The label rectangle is rebuilt every frame. For a vertical slider it is a 20-pixel
            // strip above the control. For a horizontal slider it is an area starting 25 pixels
            // right of the middle.
            if (m_bVertical)
                    m_TextRect = new Rectangle(XPos, YPos - 20, Width, 20);
                else m_TextRect = new Rectangle(XPos + Width / 2 + 25, YPos, Width, Height);

            SortedList<int, FWSkinSprite> sprites;
            // Each drawable state paints the object frame, then the track sprite, then the
            // formatted value; HasFocus and any unlisted state paint none of these but still reach
            // base.Draw.
            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    DrawSprites(m_Skin.GetSprites("/object-disabled"), m_Skin.GetStateColor("/object-disabled"));
                    sprites = m_Skin.GetSprites("/slider-disabled");
                    m_SpriteBatch.Draw(m_Skin.Texture, sldr, sprites[0].Rect, DisabledColor);
                    m_Text.DrawText(m_SpriteBatch, m_Skin.Font, Value.ToString(m_sFormat), m_Skin.GetTextColor("/slider-disabled"), m_TextRect, HorizJust.Center, VertJust.Center);
                    break;
                case FWGuiObjectState.Enabled:
                    DrawSprites(m_Skin.GetSprites("/object-enabled"), m_Skin.GetStateColor("/object-enabled"));
                    sprites = m_Skin.GetSprites("/slider-enabled");
                    m_SpriteBatch.Draw(m_Skin.Texture, sldr, sprites[0].Rect, EnabledColor);
                    m_Text.DrawText(m_SpriteBatch, m_Skin.Font, Value.ToString(m_sFormat), m_Skin.GetTextColor("/slider-enabled"), m_TextRect, HorizJust.Center, VertJust.Center);
                    break;
                case FWGuiObjectState.Hovering:
                    DrawSprites(m_Skin.GetSprites("/object-hover"), m_Skin.GetStateColor("/object-hover"));
                    sprites = m_Skin.GetSprites("/slider-hover");
                    m_SpriteBatch.Draw(m_Skin.Texture, sldr, sprites[0].Rect, HoverColor);
                    m_Text.DrawText(m_SpriteBatch, m_Skin.Font, Value.ToString(m_sFormat), m_Skin.GetTextColor("/slider-hover"), m_TextRect, HorizJust.Center, VertJust.Center);
                    break;
                case FWGuiObjectState.HasFocus:
                    break;
            }
            // do this at the end of the draw
            base.Draw(gameTime);
        }
        #endregion
        #region Input handling
        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
        {
            // A disabled slider ignores input entirely, including the base processing.
            if (!Enabled) return;

            base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);

            // Dragging is handled only while the pointer is inside the track and the mouse state
            // is Handling after the base update.
            if (m_Input.MouseInRect(GlobalBoundary) && bMouse == FWInputHandleState.Handling)
            {
                if (m_Input.IsButtonDown(1))
                {
                    if (m_bVertical)
                    {
                        // The vertical fraction is inverted so the top of the track is 1: with
                        // Height 100 and the pointer 30 pixels below the top, it is 0.7, and
                        // clamping keeps edge positions within 0 to 1.
                        float nY = m_Input.MouseY - GlobalBoundary.Y;
                        m_fValue = MathHelper.Clamp(1f - nY / Boundary.Height, 0f, 1f);
                    }
                    else
                    {
                        float nX = m_Input.MouseX - GlobalBoundary.X;
                        m_fValue = MathHelper.Clamp(nX / Boundary.Width, 0f, 1f);
                    }

                    // Maps the fraction into the range and snaps it as the Value setter does. With
                    // min 0, max 2, step 0.25 and fraction 0.7, this gives 1.4, whose remainder
                    // -0.1 snaps it to 1.5.
                    float value = m_fMin + (m_fMax - m_fMin) * m_fValue;
                    float rem = (float)Math.IEEERemainder(value, m_fStep);
                    float fValue = MathHelper.Clamp(value - rem, m_fMin, m_fMax);
                    // m_Value is written directly rather than through Value, so Changed is raised
                    // once below and only when the snapped value moves.
                    if (fValue != m_Value)
                    {
                        m_bChanged = true;
                        m_Value = fValue;
                    }

                    // m_fValue keeps the raw pointer fraction rather than the snapped value's, so
                    // the button follows the pointer smoothly while m_Value moves in steps.
                    UpdateSliderPosition();
                }
                // Raises Changed in the same update that detected the change, passing the new
                // m_Value.
                if (m_bChanged)
                {
                    m_bChanged = false;
                    if (Changed != null) Changed(Value);
                }
            }
        }
        #endregion
        public override bool ProcessSetting(string name, string value)
        {
            if(name == "vertical")
            {
                // Only the exact string 0 makes the slider horizontal; any other value keeps it
                // vertical.
                m_bVertical = (value == "0" ? false : true);
                m_Button.SetVertical(m_bVertical);
                return true;
            }
            else if (name == "step") { m_fStep = (float)Convert.ToDouble(value, CultureInfo.InvariantCulture); return true; }
            else if (name == "min") { m_fMin = (float)Convert.ToDouble(value, CultureInfo.InvariantCulture); return true; }
            else if (name == "max") { m_fMax = (float)Convert.ToDouble(value, CultureInfo.InvariantCulture); return true; }
            else if (name == "format") { m_sFormat = value; return true; }
            return base.ProcessSetting(name, value);
        }
    }
    /// <summary>
    /// Button whose skin entries are named /gameButton followed by a stage string; stage 2 reads
    /// /gameButton2-enabled, /gameButton2-hover and /gameButton2-disabled.
    /// </summary>
    public class FWGuiGameButton : FWGuiButton
    {
        #region Constructor
        public FWGuiGameButton(Game game, string name, FWGuiObject parent, string stage) : base(game, name, parent) { m_Type = FWGuiTypes.Button; m_sSkinLabel = "/gameButton" + stage; }
        #endregion
        #region Functions
        /// <summary>
        /// Reads m_sSkinLabel at call time, so the stage in effect at that moment decides which
        /// entries are used.
        /// </summary>
        protected override void SetSkinColors()
        {
            DisabledTextColor = m_Skin.GetTextColor(m_sSkinLabel + "-disabled");
            EnabledTextColor = m_Skin.GetTextColor(m_sSkinLabel + "-enabled");
            HoverTextColor = m_Skin.GetTextColor(m_sSkinLabel + "-hover");

            DisabledColor = m_Skin.GetStateColor(m_sSkinLabel + "-disabled");
            EnabledColor = m_Skin.GetStateColor(m_sSkinLabel + "-enabled");
            HoverColor = m_Skin.GetStateColor(m_sSkinLabel + "-hover");
        }
        #endregion
        #region IXmlLoadable
        public override bool ProcessSetting(string name, string value)
        {
            // Replaces the label set from the constructor's stage argument.
            if (name == "stage") { m_sSkinLabel = "/gameButton" + value; return true; }
            return base.ProcessSetting(name, value);
        }
        #endregion
    }
}
