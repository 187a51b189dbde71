/*
 * A draggable, titled window that can build itself and its children from an XML file and registers
 * with the GUI service under its name. XML setting elements go through ProcessSetting.
 * Window-specific names are handled here and the rest are passed to the base class. Each
 * children/object element is handed to the GUI service's LoadObject with this window as parent.
 * Drawing splits the bounds into a title strip m_iTitleBarHeight pixels tall and a body below it,
 * both drawn as nine-slice sprites from state-specific skin entries, with the title centred on the
 * strip. Dragging starts on a button-1 press inside the title strip and ends when the button is
 * released.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CYNORIA.FWText;
using CYNORIA.FWInput;

namespace CYNORIA.FWGui
{
	public class FWGuiWindow : FWGuiObject
	{
		/// <summary>
		/// Cleared after the load attempt, whether it succeeded or not.
		/// </summary>
		protected string				m_sXmlFile = "";

		/// <summary>
		/// Set by the "titleBarHeight" setting; at zero, both the title strip and the drag area are
		/// empty.
		/// </summary>
		protected int					m_iTitleBarHeight;
		protected string				m_sTitle;
		/// <summary>
		/// Must be decided while the XML loads, because Initialize uses it to create the close
		/// button.
		/// </summary>
		protected bool					m_bShowClose = true;
		protected FWGuiWindowClose		m_butClose;
		/// <summary>
		/// Stays true across frames until button 1 is released.
		/// </summary>
		protected bool					m_bMoving;


		public string Title
		{
			get { return m_sTitle; }
			set { m_sTitle = value; }
		}


		/// <summary>
		/// The base constructor attaches this window to its parent first, then the XML applies
		/// settings and creates children, and only then is the window registered with the GUI
		/// service.
		/// </summary>
		public FWGuiWindow(Game game, string name, FWGuiObject parent, string file)
			: base(game, name, parent)
		{
			m_Type				= FWGuiTypes.Window;
			m_sXmlFile			= file;
			LoadXml();

			m_Gui.AddWindow(this, name);
		}

		/// <summary>
		/// Loads no XML and does not register with the GUI service.
		/// </summary>
		public FWGuiWindow(Game game, string name, FWGuiObject parent)
			: base(game, name, parent)
		{
			m_Type = FWGuiTypes.Window;
		}

        protected override void Dispose(bool disposing)
        {
            m_Gui.DelWindow(Name);
            base.Dispose(disposing);
        }

		public override void Initialize()
		{
			// The close button attaches itself as a child in its constructor, so the base
			// Initialize below initialises it together with the other children.
			if (m_bShowClose)
				m_butClose = new FWGuiWindowClose(Game, Name + "-Close", this);

			base.Initialize();
		}

		public override void ShowWindow()
		{
			// Places the button 2 pixels inside the right edge, relative to the window: width 300
			// with a 16-wide button gives 282. This needs Initialize to have run, since m_butClose
			// is created only there.
			if (m_bShowClose)
				m_butClose.XPos		= Width - m_butClose.Width - 2;

			base.ShowWindow();
		}

		protected void LoadXml()
		{
			if (m_sXmlFile != "")
			{
				try
				{
					XmlDocument xmlDoc = new XmlDocument();
					// No external resources are fetched while the document loads.
					xmlDoc.XmlResolver = null;
					xmlDoc.Load(m_sXmlFile);
					LoadXml(xmlDoc.DocumentElement);
				}
				catch (Exception e) { FWDebug.Error(e); }
			}
			m_sXmlFile = "";
		}

		protected void LoadXml(XmlElement eXml)
		{
			try
			{
				// Reads only direct setting children, using the name attribute and the element's
				// inner text as the value.
				XmlNodeList nlSettings		= eXml.SelectNodes("setting");
				foreach (XmlNode node in nlSettings)
				{
					XmlElement e			= (XmlElement)node;
					ProcessSetting(e.GetAttribute("name"), e.InnerText);
				}

				XmlNodeList nlChildren		= eXml.SelectNodes("children/object");
				foreach (XmlNode node in nlChildren)
				{
					// A failed child throws into the catch below, so loading stops at that child
					// and the rest are skipped; the error is reported at the throw and again by
					// the catch.
					if (!m_Gui.LoadObject((XmlElement)node, this))
					{
						Exception e = new Exception("Failed to load window/child.");
						FWDebug.Error(e);
						throw e;
					}
				}
			}
			catch (Exception e) { FWDebug.Error(e); }
		}
	
		public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
		{
			// Runs first so the mouse flag already reflects children; a drag starts only when it
			// is still Handling, meaning no hovered child claimed the mouse.
			base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);

			if (bMouse == FWInputHandleState.Handling && m_Input.IsButtonPressed(1))
			{
				Rectangle titleTest = ObjectBounds;
				// The drag area is the top strip of the absolute bounds.
				titleTest.Height = m_iTitleBarHeight;
				if (m_Input.MouseInRect(titleTest))
					m_bMoving = true;
			}

			// A release anywhere ends the drag, even outside the window.
			if (m_Input.IsButtonReleased(1))
				m_bMoving = false;

			if (m_bMoving)
			{
				// Added to the relative position directly, bypassing the XPos and YPos setters, so
				// negative values are not wrapped.
				Point pMouse = m_Input.GetMouseMovement();
				m_ObjectSpace.X += pMouse.X;
				m_ObjectSpace.Y += pMouse.Y;
			}

		}

		public override void Draw(GameTime gameTime)
		{
			if (!Visible)
				return;

			// HasFocus has no case below, so in that state only the children are drawn.
			Rectangle rTitle = ObjectBounds;
			rTitle.Height = m_iTitleBarHeight;
			// Draw visual window

			switch (m_State)
			{
				case FWGuiObjectState.Disabled:
					DrawWindow(m_Skin.GetSprites("/window-disabled"), DisabledColor);
					DrawTitleBar(m_Skin.GetSprites("/titleBar-disabled"), DisabledColor);
					m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_sTitle,
						DisabledTextColor, rTitle, HorizJust.Center, VertJust.Center);
					break;

				case FWGuiObjectState.Enabled:
					DrawWindow(m_Skin.GetSprites("/window-enabled"), EnabledColor);
					DrawTitleBar(m_Skin.GetSprites("/titleBar-enabled"), EnabledColor);
					m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_sTitle,
						EnabledTextColor, rTitle, HorizJust.Center, VertJust.Center);
					break;

				case FWGuiObjectState.Hovering:
					DrawWindow(m_Skin.GetSprites("/window-hover"), HoverColor);
					DrawTitleBar(m_Skin.GetSprites("/titleBar-hover"), HoverColor);
					m_Text.DrawText(m_SpriteBatch, m_Skin.Font, m_sTitle,
						HoverTextColor, rTitle, HorizJust.Center, VertJust.Center);
					break;


			}

			base.Draw(gameTime);
		}

        /// <summary>
        /// Same nine-slice layout as DrawSprites, but over the area below the title strip: bounds
        /// at y=50 with height 300 and a 24-pixel title give a body at y=74 with height 276.
        /// </summary>
        protected void DrawWindow(SortedList<int, FWSkinSprite> sprites, Color c)
        {
			if (!m_bDrawSprites)
				return;

			Rectangle rect = ObjectBounds;

			// Remove space for title bar
            rect.Height -= m_iTitleBarHeight;
            rect.Y += m_iTitleBarHeight;

            int width = rect.Width - sprites[0].Rect.Width - sprites[2].Rect.Width;
            int height = rect.Height - sprites[0].Rect.Height - sprites[6].Rect.Height;

            int nx = 0;
            int ny = 0;

            // First Row
            m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(rect.X, rect.Y, sprites[0].Rect.Width, sprites[0].Rect.Height), sprites[0].Rect, c);
            nx = rect.X + sprites[0].Rect.Width;
            m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, rect.Y, width, sprites[1].Rect.Height), sprites[1].Rect, c);
            nx += width;
            m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, rect.Y, sprites[2].Rect.Width, sprites[2].Rect.Height), sprites[2].Rect, c);

            // Second Row
            ny = rect.Y + sprites[0].Rect.Height;
            m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(rect.X, ny, sprites[3].Rect.Width, height), sprites[3].Rect, c);
            nx = rect.X + sprites[3].Rect.Width;
            m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, ny, width, height), sprites[4].Rect, c);
            nx += width;
            m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, ny, sprites[5].Rect.Width, height), sprites[5].Rect, c);

            // Third Row
            ny += height;
            m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(rect.X, ny, sprites[6].Rect.Width, sprites[6].Rect.Height), sprites[6].Rect, c);
            nx = rect.X + sprites[6].Rect.Width;
            m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, ny, width, sprites[7].Rect.Height), sprites[7].Rect, c);
            nx += width;
            m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, ny, sprites[8].Rect.Width, sprites[8].Rect.Height), sprites[8].Rect, c);
        }

        /// <summary>
        /// Nine-slice over the title strip alone: with a 24-pixel strip and 8-pixel top and bottom
        /// corners, the middle row is 24-8-8=8 pixels tall.
        /// </summary>
        protected void DrawTitleBar(SortedList<int, FWSkinSprite> sprites, Color c)
        {
			if (!m_bDrawSprites)
				return;

			Rectangle rect		= ObjectBounds;
			rect.Height			= m_iTitleBarHeight;
			
            int width = rect.Width - sprites[0].Rect.Width - sprites[2].Rect.Width;
            int height = rect.Height - sprites[0].Rect.Height - sprites[6].Rect.Height;

            int nx = 0;
            int ny = 0;

            // First Row
			m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(rect.X, rect.Y, sprites[0].Rect.Width, sprites[0].Rect.Height), sprites[0].Rect, c);
			nx			= rect.X + sprites[0].Rect.Width;
			m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, rect.Y, width, sprites[1].Rect.Height), sprites[1].Rect, c);
			nx			+= width;
			m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, rect.Y, sprites[2].Rect.Width, sprites[2].Rect.Height), sprites[2].Rect, c);

			// Second Row
			ny			= rect.Y + sprites[0].Rect.Height;
			m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(rect.X, ny, sprites[3].Rect.Width, height), sprites[3].Rect, c);
			nx			= rect.X + sprites[3].Rect.Width;
			m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, ny, width, height), sprites[4].Rect, c);
			nx			+= width;
			m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, ny, sprites[5].Rect.Width, height), sprites[5].Rect, c);

			// Third Row
			ny			+= height;
			m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(rect.X, ny, sprites[6].Rect.Width, sprites[6].Rect.Height), sprites[6].Rect, c);
			nx			= rect.X + sprites[6].Rect.Width;
			m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, ny, width, sprites[7].Rect.Height), sprites[7].Rect, c);
			nx			+= width;
			m_SpriteBatch.Draw(m_Skin.Texture, new Rectangle(nx, ny, sprites[8].Rect.Width, sprites[8].Rect.Height), sprites[8].Rect, c);
        }

		protected override void SetSkinColors()
		{
			DisabledTextColor	= m_Skin.GetTextColor("/window-disabled");
			EnabledTextColor	= m_Skin.GetTextColor("/window-enabled");
			HoverTextColor		= m_Skin.GetTextColor("/window-hover");

			DisabledColor		= m_Skin.GetStateColor("/window-disabled");
			EnabledColor		= m_Skin.GetStateColor("/window-enabled");
			HoverColor			= m_Skin.GetStateColor("/window-hover");
		}

		/// <summary>
		/// Each window-specific name returns true and is not stored. NoCloseButton disables the
		/// close button whatever its value.
		/// </summary>
		public override bool ProcessSetting(string name, string value)
		{
			if (name == "titleBarHeight")
			{
				FWVarType var		= new FWVarType(value);
				m_iTitleBarHeight	= var.GetInt;
				return true;
			}
			
			else if (name == "title")
			{
				m_sTitle			= value;
				return true;
			}

			else if (name == "NoCloseButton")
			{
				m_bShowClose		= false;
				return true;
			}

			return base.ProcessSetting(name, value);
		}
	}
}
