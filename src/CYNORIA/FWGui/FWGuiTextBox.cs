/*
 * Displays a single line of skinned text inside a GUI object, showing only the slice of the string
 * that fits the inset text area. Initialize takes the skin's textBox buffer and builds the text
 * rectangle. UpdateObject keeps that rectangle's position in step with the object and, while
 * m_bTextUpdated is set, measures the string and works out m_iDisplayStart and m_iDisplayCount.
 * The Text setter runs the same fitting at once through CreateTextLine. Draw renders that
 * substring with sprites and colours chosen by the object state, and ProcessSetting reads
 * alignment and text from name/value settings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using CYNORIA.FWInput;
using CYNORIA.FWText;

namespace CYNORIA.FWGui
{
    class FWGuiTextBox : FWGuiObject
    {
        protected FWTextBuffer m_TextBuffer;
        /// <summary>
        /// Area the text is measured against and drawn into: the object's bounds inset by the
        /// buffer's horizontal and vertical margins on every side.
        /// </summary>
        protected Rectangle m_TextSpace;
        protected string m_sText = "";
        protected bool m_bReadOnly = false;
        /// <summary>
        /// Start index and length of the part of m_sText that Draw shows; both must stay within the
        /// string, since Draw passes them straight to Substring.
        /// </summary>
        protected int m_iDisplayStart = 0;
        protected int m_iDisplayCount = 0;
        /// <summary>
        /// Starts true, so the first UpdateObject fits whatever text was set beforehand, including
        /// text from ProcessSetting; UpdateObject clears it, and no later fit happens there until
        /// something sets it again.
        /// </summary>
        protected bool m_bTextUpdated = true;
        protected HorizJust m_hAlign;
        protected VertJust m_vAlign = VertJust.Center;

        public string Text { get { return m_sText; } set { m_sText = value; CreateTextLine(); } }
        public FWTextBuffer TextBuffer { get { return m_TextBuffer; } set { m_TextBuffer = value; } }
        public bool IsReadOnly { get { return m_bReadOnly; } set { m_bReadOnly = value; } }
        /// <summary>
        /// Choosing Center also turns on read-only; any other value leaves the read-only flag as it
        /// was.
        /// </summary>
        public HorizJust HAlign { get { return m_hAlign; } set { m_hAlign = value; if (m_hAlign == HorizJust.Center) { m_bReadOnly = true; } } }


        public FWGuiTextBox( Game game, string name, FWGuiObject parent )
            : base( game, name, parent )
        {
            m_Type = FWGuiTypes.TextBox;
        }

        public override void Initialize()
        {
            //GetText
            m_TextBuffer = m_Skin.GetTextBuffer("textBox");
            
            //Calculate Text
            m_TextSpace = new Rectangle(XPos + m_TextBuffer.HorizontalBuffer, YPos + m_TextBuffer.VerticalBuffer,
                                        Width - m_TextBuffer.HorizontalBuffer*2, Height - m_TextBuffer.VerticalBuffer*2);
            base.Initialize();

        }

        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse,
                                  ref FWInputHandleState bKeyboard)
        {
            base.UpdateObject( gameTime, ref bMouse, ref bKeyboard );

            //Calculate Text Space
            m_TextSpace.X = XPos + m_TextBuffer.HorizontalBuffer;
            m_TextSpace.Y = YPos + m_TextBuffer.VerticalBuffer;

            if (m_bTextUpdated)
            {
                m_bTextUpdated = false;

                //Calculate our text position
                Vector2 vSize = m_Text.MeasureString( m_Skin.Font, m_sText );

                //Check for overflow
                if( vSize.X > m_TextSpace.Width )
                {
                    m_iDisplayCount = 0;

                    do
                    {
                        vSize = m_Text.MeasureString( m_Skin.Font, m_sText.Substring(m_iDisplayStart,++m_iDisplayCount) );
                    } while( vSize.X < m_TextSpace.Width );

                    //We have overflowed, back up one
                    m_iDisplayCount--;
                }
                else
                {
                    // The whole string fits, so the window is reset to show all of it from the
                    // first character.
                    m_iDisplayStart = 0;
                    m_iDisplayCount = m_sText.Length;
                }
            }
        }

        /// <summary>
        /// Same fitting as in UpdateObject, run straight away when Text is assigned; it does not
        /// touch m_bTextUpdated.
        /// </summary>
        protected void CreateTextLine()
        {
            //Calculate Text Space
            m_TextSpace.X = XPos + m_TextBuffer.HorizontalBuffer;
            m_TextSpace.Y = YPos + m_TextBuffer.VerticalBuffer;

            //Calculate our text position
            Vector2 vSize = m_Text.MeasureString( m_Skin.Font, m_sText );

            //Check for overflow
            if( vSize.X > m_TextSpace.Width )
            {
                m_iDisplayCount = 0;

                do
                {
                    vSize = m_Text.MeasureString( m_Skin.Font, m_sText.Substring( m_iDisplayStart, ++m_iDisplayCount ) );
                } while( vSize.X < m_TextSpace.Width );

                //We have overflowed, back up one
                m_iDisplayCount--;
            }
            else
            {
                m_iDisplayStart = 0;
                m_iDisplayCount = m_sText.Length;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;

            // Each visible state picks its own sprite set, frame colour and text colour; HasFocus
            // draws nothing, neither frame nor text.
            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    DrawSprites(m_Skin.GetSprites("/textBox-disabled"), DisabledColor);
                    m_Text.DrawText( m_SpriteBatch, m_Skin.Font, m_sText.Substring( m_iDisplayStart, m_iDisplayCount ), DisabledTextColor, m_TextSpace, m_hAlign, m_vAlign ); 
                    break;

                case FWGuiObjectState.Enabled:
                    DrawSprites(m_Skin.GetSprites("/textBox-enabled"), EnabledColor);
                    m_Text.DrawText( m_SpriteBatch, m_Skin.Font, m_sText.Substring( m_iDisplayStart, m_iDisplayCount ), EnabledTextColor, m_TextSpace, m_hAlign, m_vAlign ); 
                    break;

                case FWGuiObjectState.Hovering:
                    DrawSprites(m_Skin.GetSprites("/textBox-hover"), HoverColor);
                    m_Text.DrawText( m_SpriteBatch, m_Skin.Font, m_sText.Substring( m_iDisplayStart, m_iDisplayCount ), HoverTextColor, m_TextSpace, m_hAlign, m_vAlign ); 
                    break;

                case FWGuiObjectState.HasFocus:
                    break;
            }
        }

        public override bool ProcessSetting(string name, string value)
        {
            switch (name)
            {
                case "hAlign":
                    // Only left and right are recognised; any other value leaves the alignment
                    // unchanged, and the setting still counts as handled.
                    switch (value)
                    {
                        case "left":
                            m_hAlign = HorizJust.Left;
                            break;
                        case "right":
                            m_hAlign = HorizJust.Right;
                            break;
                    }
                    break;

                case "text":
                    // Writes the field directly rather than through Text, so no fitting happens
                    // here; the window is recomputed only by UpdateObject while m_bTextUpdated is
                    // set, or by a later Text assignment.
                    m_sText = value;
                    
                    break;

                default:
                    // Unknown names go to the base class, whose result is returned unchanged.
                    return base.ProcessSetting(name, value);
            }

            return true;
        }
    }
}
