/*
 * Implements a scrolling multi-line text box. It word-wraps its text into line items one font line
 * tall and shows m_iRowCount of them, starting at the scroll bar's position, in the colour for the
 * current state. Initialize narrows the box by the scroll-bar strip and computes m_TextSpace and
 * m_iRowCount before calling base.Initialize. CreateTextLines reads both values, so wrapping only
 * gives correct results once they are set. The "text" setting just stores the string, and
 * LoadContent does the wrapping, while the Text property and AddLine wrap at once. UpdateObject
 * lays out the visible lines again every frame, and Draw renders only that window.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CYNORIA;
using CYNORIA.FWInput;
using CYNORIA.FWText;

namespace CYNORIA.FWGui
{
    /// <summary>
    /// Multi-Line Text Box GUI Item.
    /// </summary>
    class FWGuiTextBoxMM : FWGuiObject
    {
        /// <summary>
        /// One wrapped line of text together with the rectangle it is drawn into.
        /// </summary>
        protected class FWGuiMMLineItem
        {
            public Rectangle    m_Rect;
            public string       m_sText = "";
        }

        /// <summary>
        /// Pixel width of the strip on the right that the scroll bar occupies.
        /// </summary>
        protected const int m_ScrollWidth = 30;

        /// <summary>
        /// Wrapped lines in display order; the scroll bar's ScrollPosition indexes directly into
        /// this list.
        /// </summary>
        protected List<FWGuiMMLineItem> m_lStrings;
        protected bool m_bReadOnly;

        protected FWTextBuffer m_TextBuffer;
        protected Rectangle m_TextSpace;
        protected FWGuiScrollBar m_ScrollBar;

        protected int m_iStartRow;
        /// <summary>
        /// Only a placeholder until Initialize replaces it with the font's line spacing.
        /// </summary>
        protected int m_iLineHeight = 40;
        /// <summary>
        /// Number of lines visible at once, computed in Initialize.
        /// </summary>
        protected int m_iRowCount;

        protected CYNORIA.FWText.HorizJust m_hAlign;
        protected CYNORIA.FWText.VertJust m_vAlign;

        protected string m_sText = "";

        /// <summary>
        /// Setting the text discards every wrapped line and wraps the whole new string again.
        /// </summary>
        public string Text
        {
            get { return m_sText; }
            set
            {
                m_sText = value;
                m_lStrings.Clear();
                CreateTextLines(m_sText);
            }
        }

        /// <summary>
        /// ProcessSetting writes m_hAlign directly, so the read-only coupling applies only when the
        /// property is used.
        /// </summary>
        public CYNORIA.FWText.HorizJust HAlign
        {
            get { return m_hAlign; }
            set
            {
                m_hAlign = value;

                // HAlign Center only works when the text box is read-only.
                if (m_hAlign == CYNORIA.FWText.HorizJust.Center)
                {
                    m_bReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Centre is rewritten to Top here; ProcessSetting accepts only "top" and "bottom", so it
        /// never produces Centre.
        /// </summary>
        public CYNORIA.FWText.VertJust VAlign
        {
            get { return m_vAlign; }
            set
            {
                m_vAlign = value;

                // VAlign for this object can only top or bottom.  If it is set to center it defaults to top.
                if (m_vAlign == CYNORIA.FWText.VertJust.Center)
                {
                    m_vAlign = CYNORIA.FWText.VertJust.Top;
                }
            }
        }

        public FWGuiTextBoxMM( Game game, string name, FWGuiObject parent ) : base(game, name, parent)
        {
            m_Type = FWGuiTypes.TextBoxMM;
            // The scroll bar is a child GUI object named after this box with "_Scroll" appended.
            m_ScrollBar = new FWGuiScrollBar(game, name + "_Scroll", this);

            m_lStrings = new List<FWGuiMMLineItem>();
        }

        /// <summary>
        /// Example: Height 200 with a line spacing of 24 gives 200/24 - 1 = 7 rows. Width 300 puts
        /// the 30-pixel scroll bar at x=270 and leaves Width 270. With buffers of 5 and the box at
        /// (10,10), the text space becomes (15, 15, 260, 190).
        /// </summary>
        public override void Initialize()
        {
            // Get the height of the font we are using.
            m_iLineHeight = m_Text.LineSpacing(m_Skin.Font);

            // determine how many rows will be visible at a time.
            m_iRowCount = Height / m_iLineHeight - 1;

            // Set up our scrollbar
            m_ScrollBar.Width = m_ScrollWidth;
            m_ScrollBar.Height = Height;
            m_ScrollBar.XPos = Width - m_ScrollWidth;
            m_ScrollBar.YPos = 0;

            // Done after the scroll bar has been positioned from the original width, and before
            // m_TextSpace is built from the reduced width.
            Width -= m_ScrollWidth;

            m_TextBuffer = m_Skin.GetTextBuffer("textBoxMM");

            m_TextSpace = new Rectangle(XPos + m_TextBuffer.HorizontalBuffer, YPos + m_TextBuffer.VerticalBuffer, Width - m_TextBuffer.HorizontalBuffer * 2, Height - m_TextBuffer.VerticalBuffer * 2);

            base.Initialize();
        }

        protected override void SetSkinColors()
        {
            DisabledTextColor   = m_Skin.GetTextColor("/textBoxMM-disabled");
            EnabledTextColor    = m_Skin.GetTextColor("/textBoxMM-enabled");
            HoverTextColor      = m_Skin.GetTextColor("/textBoxMM-hover");

            DisabledColor       = m_Skin.GetStateColor("/textBoxMM-disabled");
            EnabledColor        = m_Skin.GetStateColor("/textBoxMM-enabled");
            HoverColor          = m_Skin.GetStateColor("/textBoxMM-hover");
        }

        /// <summary>
        /// Wrapping happens here so that text given through ProcessSetting, which only stores the
        /// string, gets turned into lines.
        /// </summary>
        protected override void LoadContent()
        {
            // Clear our textlines list
            m_lStrings.Clear();

            // Create the lines of text
            CreateTextLines( m_sText );

            base.LoadContent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Get rid of the text lines.. garbage collection needs to be soon later.
                m_lStrings.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Unknown alignment values are ignored but still count as handled, because the method
        /// returns true.
        /// </summary>
        public override bool ProcessSetting(string name, string value)
        {
            if (name == "hAlign")
            {
                switch (value)
                {
                    case "left": m_hAlign = HorizJust.Left; break;
                    case "center": m_hAlign = HorizJust.Center; break;
                    case "right": m_hAlign = HorizJust.Right; break;
                }

                return true;
            }

            if (name == "vAlign")
            {
                switch (value)
                {
                    case "top": m_vAlign = FWText.VertJust.Top; break;
                    case "bottom": m_vAlign = FWText.VertJust.Bottom; break;
                }

                return true;
            }

            if (name == "text")
            {
                // Stored without wrapping; LoadContent wraps it later.
                m_sText = value;
                return true;
            }

            return base.ProcessSetting(name, value);
        }

        /// <summary>
        /// Greedy word wrap. For each line, the candidate length grows to the next space found from
        /// StartPos+iCount+1, and iLineWidth keeps the last candidate that fitted. For "aa bb cc",
        /// the first candidate is "aa" (length 2); if "aa bb" is too wide, the loop exits with
        /// iLineWidth 2, and the next line starts at index 3, past the space.
        /// </summary>
        protected void CreateTextLines( string sText )
        {
            int StartPos = 0;

            // Set up our text lines
            while (StartPos < sText.Length)
            {
                int iLineWidth = 1;
                int iCount = 1;

                int iEnd = 0;

                Vector2 size;

                do
                {
                    iLineWidth = iCount;

                    iEnd = StartPos + iCount + 1;

                    // Once iEnd passes the end of the string, it counts as "no further space"
                    // rather than calling IndexOf with an out-of-range start.
                    iCount = (iEnd <= sText.Length ? sText.IndexOf(' ', iEnd) : -1) - StartPos;

                    // With no space left, the candidate is the rest of the text. If it fits, the
                    // whole remainder becomes the line. Otherwise continue re-tests the loop
                    // condition with the too-wide size, which ends the loop, and the previous
                    // iLineWidth is kept.
                    if (iCount < 0)
                    {
                        iCount = sText.Length - StartPos;

                        size = m_Text.MeasureString(m_Skin.Font, sText.Substring(StartPos, iCount));

                        if (size.X < m_TextSpace.Width)
                        {
                            iLineWidth = iCount;
                            break;
                        }

                        continue;
                    }

                    size = m_Text.MeasureString(m_Skin.Font, sText.Substring(StartPos, iCount));

                } while (size.X < m_TextSpace.Width);

                // A word wider than the line stands on a line of its own.
                if (iLineWidth == 1 && iCount > 1 && sText[StartPos + 1] != ' ')
                    iLineWidth = iCount;

                FWGuiMMLineItem line = new FWGuiMMLineItem();

                line.m_sText = sText.Substring(StartPos, iLineWidth);
                // The vertical position comes from the number of lines already in the list, which
                // is why the Text setter and LoadContent clear the list before wrapping.
                line.m_Rect = new Rectangle(m_TextSpace.X, m_TextSpace.Y + (m_lStrings.Count * m_Text.LineSpacing(m_Skin.Font)), m_TextSpace.Width, m_Text.LineSpacing(m_Skin.Font));

                m_lStrings.Add(line);

                // The +1 skips the space that separated this line from the next.
                StartPos = StartPos + iLineWidth + 1;
            }

            // Number of lines might have changed, set our ScrollSize.
            if (m_lStrings.Count > m_iRowCount)
            {
                // Scroll range is the number of lines beyond the visible rows: 10 lines with 7
                // rows allows scrolling by 3.
                m_ScrollBar.ScrollSize = m_lStrings.Count - m_iRowCount;
            }
            else
            {
                m_ScrollBar.ScrollSize = 0;
            }
        }

        /// <summary>
        /// Appends to m_sText with no separator and wraps only the new text. Its line items go
        /// after the existing ones, so earlier lines are not wrapped again.
        /// </summary>
        public void AddLine( string text )
        {
            m_sText += text;
            CreateTextLines(text);
        }

        #region GUI Draw Function
        /// <summary>
        /// Rebuilds the text space from the current position and size each frame, then stacks the
        /// visible window of lines from the top of that space; lines outside the window keep their
        /// old rectangles.
        /// </summary>
        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
        {
            // Just incase something has changed.
            m_TextSpace = new Rectangle(XPos + m_TextBuffer.HorizontalBuffer, YPos + m_TextBuffer.VerticalBuffer, Width - m_TextBuffer.HorizontalBuffer * 2, Height - m_TextBuffer.VerticalBuffer * 2);

            int iStartHeight = 0;

            // With ScrollPosition 2 and 7 rows, indices 2 to 8 are laid out, or fewer if the list
            // is shorter.
            for (int i = m_ScrollBar.ScrollPosition; i < m_iRowCount + m_ScrollBar.ScrollPosition && i < m_lStrings.Count; i++)
            {
                m_lStrings[i].m_Rect = new Rectangle(m_TextSpace.X, m_TextSpace.Y + iStartHeight, m_TextSpace.Width, m_Text.LineSpacing(m_Skin.Font));
                iStartHeight += m_iLineHeight;
            }

            base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);
        }

        /// <summary>
        /// Draws the state background first and the text on top of it. HasFocus gets no background
        /// and keeps the enabled text colour.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!Visible) return;

            switch (m_State)
            {
                case FWGuiObjectState.Disabled:
                    DrawSprites(m_Skin.GetSprites("/textBoxMM-disabled"), DisabledColor);
                    break;
                case FWGuiObjectState.Enabled:
                    DrawSprites(m_Skin.GetSprites("/textBoxMM-enabled"), EnabledColor);
                    break;
                case FWGuiObjectState.Hovering:
                    DrawSprites(m_Skin.GetSprites("/textBoxMM-hover"), HoverColor);
                    break;
                case FWGuiObjectState.HasFocus:
                    break;
            }

            Color textColor = EnabledTextColor;

            switch (m_State)
            {
                case FWGuiObjectState.Disabled: textColor = DisabledTextColor;
                    break;
                case FWGuiObjectState.Hovering: textColor = HoverTextColor;
                    break;
                case FWGuiObjectState.HasFocus: break;
            }

            for (int i = m_ScrollBar.ScrollPosition; i < m_iRowCount + m_ScrollBar.ScrollPosition && i < m_lStrings.Count; i++)
            {
                m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_lStrings[i].m_sText, textColor, m_lStrings[i].m_Rect, m_hAlign, m_vAlign);
            }

            // The base draw runs after the text.
            base.Draw(gameTime);
        }

        #endregion
    }
}
