/*
 * A tree of GUI elements built on XNA's DrawableGameComponent. Each object registers itself with
 * its parent by name when constructed. The parent's Initialize, LoadContent, UnloadContent, Draw
 * and UpdateObject calls then recurse into the children in sorted name order. Positions are stored
 * relative to the parent and turned into screen coordinates by walking up the parent chain. The
 * input, text, skin and GUI services are read from Game.Services in the constructor, so they must
 * be registered before any object is built, or those fields stay null. Settings arrive as
 * name/value strings through ProcessSetting, and names it does not recognise go into a custom
 * property table.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections;
using System.Collections.Generic;
using CYNORIA.FWInput;
using CYNORIA.FWText;

namespace CYNORIA.FWGui
{
	public class FWGuiObject : DrawableGameComponent
	{
		//Member Variables
		protected FWGuiTypes			m_Type;
		protected string				m_Name				= "";
		/// <summary>
		/// Keyed by child name, so iteration follows sorted name order rather than insertion order,
		/// and adding a second child with an existing name throws.
		/// </summary>
		protected SortedList<string, FWGuiObject> m_Children;
		/// <summary>
		/// Null for a root object, whose relative position is then its absolute screen position.
		/// </summary>
		protected FWGuiObject			m_Parent;

		protected IFWInput				m_Input;
		protected IFWText				m_Text;
		protected IFWSkin				m_Skin;
		protected IFWGui				m_Gui;

		public bool						IsReady				= false;
		protected SpriteBatch			m_SpriteBatch;
		protected SortedList<string, string> m_CustomSettings;

		protected ComponentState		m_ComponentState;

		/// <summary>
		/// X and Y are relative to the parent; Width and Height are this object's own size.
		/// </summary>
		protected Rectangle				m_ObjectSpace;


		protected FWGuiObjectState		m_State;

		protected Color					EnabledTextColor	= Color.White;
		protected Color					DisabledTextColor	= Color.Gray;
		protected Color					HoverTextColor		= Color.Red;
		protected Color					EnabledColor		= Color.White;
		protected Color					DisabledColor		= Color.Gray;
		protected Color					HoverColor			= Color.Red;

		protected bool					m_bDrawSprites		= true;

        //Public Variables
        public SpriteBatch SpriteBatch { 
			get { return m_SpriteBatch; }
			set { m_SpriteBatch = value; } 
		}

		public FWGuiTypes				ObjectType			{ get { return m_Type; } }
		public string					Name				{ get { return m_Name; } }

		public int XPos
		{
			// Sums the relative X of this object and every ancestor; for example, a child at 10
			// inside a parent at 100 inside a root at 50 resolves to 160.
			get { return m_ObjectSpace.X + (m_Parent == null ? 0 : m_Parent.XPos); }
			set 
			{ 
				// Stores a relative value, but a negative one counts back from the right edge of
				// the viewport, not the parent: -120 on an 800-wide viewport becomes 680.
				m_ObjectSpace.X = value;
				if (m_ObjectSpace.X < 0)
					m_ObjectSpace.X += Game.GraphicsDevice.Viewport.Width;
			}
		}
		public int YPos
		{
			get { return m_ObjectSpace.Y + (m_Parent == null ? 0 : m_Parent.YPos); }
			set
			{
				// Same wrap as XPos, measured from the bottom edge of the viewport height.
				m_ObjectSpace.Y = value;
				if (m_ObjectSpace.Y < 0)
					m_ObjectSpace.Y += Game.GraphicsDevice.Viewport.Height;
			}
		}
		public virtual int Width
		{
			get { return m_ObjectSpace.Width; }
			set { m_ObjectSpace.Width = value; }
		}
		public virtual int Height
		{
			get { return m_ObjectSpace.Height; }
			set { m_ObjectSpace.Height = value; }
		}

		public Rectangle				ObjectSpace			{ get { return m_ObjectSpace; } set { m_ObjectSpace = value; } }
		/// <summary>
		/// Absolute screen rectangle, used for mouse hit tests and as the drawing area.
		/// </summary>
		public Rectangle				ObjectBounds		{ get { return new Rectangle(XPos, YPos, Width, Height); } }
		public FWGuiObjectState			State				{ get { return m_State; } set { m_State = value; } }

		public FWGuiObject(Game game, string name, FWGuiObject parent)
			: base(game)
		{
			m_Parent			= parent;
			// Registration happens before m_Name and m_Children are assigned, so an AddChild
			// override in the parent sees this object with an empty Name and no child list yet.
			if (m_Parent != null)
				m_Parent.AddChild(name, this);
			m_Name				= name;		

			m_Children			= new SortedList<string,FWGuiObject>();
			m_CustomSettings	= new SortedList<string, string>();

			m_Input				= (IFWInput)Game.Services.GetService(typeof(IFWInput));
			m_Text				= (IFWText)Game.Services.GetService(typeof(IFWText));
			m_Skin				= (IFWSkin)Game.Services.GetService(typeof(IFWSkin));
			m_Gui				= (IFWGui)Game.Services.GetService(typeof(IFWGui));

			// Children take the parent's batch at construction; LoadContent pushes it down again,
			// so a batch set on the root later still reaches every child.
			if (parent != null)
				m_SpriteBatch	= parent.SpriteBatch;
		}


		public override void Initialize()
		{
			m_ComponentState = ComponentState.Initialized;

			// Runs before the children are initialised, and needs the skin service to be present.
			SetSkinColors();

			foreach (FWGuiObject co in m_Children.Values)
				co.Initialize();

			base.Initialize();
		}


		protected virtual void SetSkinColors()
		{
			DisabledTextColor	= m_Skin.GetTextColor("/object-disabled");
			EnabledTextColor	= m_Skin.GetTextColor("/object-enabled");
			HoverTextColor		= m_Skin.GetTextColor("/object-hover");

			DisabledColor		= m_Skin.GetStateColor("/object-disabled");
			EnabledColor		= m_Skin.GetStateColor("/object-enabled");
			HoverColor			= m_Skin.GetStateColor("/object-hover");
		}

		protected override void LoadContent()
		{
			// Assigns the current batch to each child and then loads it through LoadGraphics,
			// which recurses, so only children get IsReady set here; this object's own flag is set
			// by LoadGraphics alone.
			m_ComponentState = ComponentState.Ready;

			foreach (FWGuiObject co in m_Children.Values)
			{
				co.SpriteBatch = m_SpriteBatch;
				co.LoadGraphics();
			}
			base.LoadContent();
		}

		public void LoadGraphics()
		{
			LoadContent();
			IsReady = true;
		}

		protected override void UnloadContent()
		{
			// Children unload first, then this object drops back to the Initialized state.
			foreach (FWGuiObject co in m_Children.Values)
				co.UnloadGraphics();

			m_ComponentState = ComponentState.Initialized;

			base.UnloadContent();
		}

		public void UnloadGraphics()
		{
			IsReady = false;
			UnloadContent();
		}

		public override void Draw(GameTime gameTime)
		{
			// A hidden object skips its whole subtree. Subclasses draw their own frame before
			// calling this, so children end up on top.
			if (!Visible)
				return;

			foreach (FWGuiObject co in m_Children.Values)
				co.Draw(gameTime);

			base.Draw(gameTime);
		}

		/// <summary>
		/// Children update first, so the deepest hovered object sees the mouse flag before its
		/// ancestors. A hovered object turns Handling into AlreadyHandled and any other value into
		/// Handling. For example, with the cursor over a button inside a window, the button sets
		/// Handling and the window changes it to AlreadyHandled. The keyboard flag is only passed
		/// down.
		/// </summary>
		public virtual void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
		{
			// A disabled object skips its subtree and leaves m_State as it was.
			if (!Enabled)
				return;

			foreach (FWGuiObject co in m_Children.Values)
				co.UpdateObject(gameTime, ref bMouse, ref bKeyboard);

			if (m_Input.MouseInRect(ObjectBounds))
			{
				m_State = FWGuiObjectState.Hovering;
				if (bMouse == FWInputHandleState.Handling)
					bMouse = FWInputHandleState.AlreadyHandled;
				else
					bMouse = FWInputHandleState.Handling;
			}
			else
				m_State = FWGuiObjectState.Enabled;
		}

		/// <summary>
		/// Resolves a path relative to this object, never returning the object itself: "Panel/OK"
		/// looks up child "Panel" and asks it for "OK". Any segment that does not match a child
		/// yields null.
		/// </summary>
		public FWGuiObject GetObject(string path)
		{
			// / => path deliminator

			// Look for child with name, pass remainder along
			if (path.Contains("/"))
			{
				int delim		= path.IndexOf('/');
				string sNext	= path.Substring(delim + 1);
				string sChild	= path.Substring(0, delim);

				return m_Children.ContainsKey(sChild) ? m_Children[sChild].GetObject(sNext) : null;
			}

			// Found child, return it
			else if (m_Children.ContainsKey(path))
				return m_Children[path];

			else
				return null;
            
		}

		public IList<FWGuiObject> GetChildren()
		{
			// SortedList's Values view is read-only and live, so it reflects children added or
			// removed afterwards.
			return m_Children.Values;
		}


		public virtual void ShowWindow()
		{
			Enabled = true;
			Visible = true;
			// Brings this object to the top in the GUI service by name.
			m_Gui.BringToTop(m_Name);
		}

		public virtual void HideWindow()
		{
			Enabled = false;
			Visible = false;
		}

		public virtual string GetCustomProperty(string name)
		{
			// Returns null when the property was never set.
			if (m_CustomSettings.ContainsKey(name))
				return m_CustomSettings[name];
			else
				return (null);
		}

		public virtual void SetCustomProperty(string name, string value)
		{
			if (m_CustomSettings.ContainsKey(name))
				m_CustomSettings[name] = value;
			else
				m_CustomSettings.Add(name, value);
		}

		//Return false to save setting
		public virtual bool ProcessSetting(string name, string value)
		{
			if (name == "visible")
				Visible = (value == "0" ? false : true);

			else if (name == "enabled")
				Enabled = (value == "0" ? false : true);

			else if (name == "xpos")
			{
				// Writes the field directly, but applies the same negative wrap as the XPos
				// setter.
				FWVarType var = new FWVarType(value);
				m_ObjectSpace.X = var.GetInt;
				if (m_ObjectSpace.X < 0)
					m_ObjectSpace.X += Game.GraphicsDevice.Viewport.Width;
			}

			else if (name == "ypos")
			{
				FWVarType var = new FWVarType(value);
				m_ObjectSpace.Y = var.GetInt;
				if (m_ObjectSpace.Y < 0)
					m_ObjectSpace.Y += Game.GraphicsDevice.Viewport.Height;
			}

			else if (name == "width")
				m_ObjectSpace.Width = Convert.ToInt32(value);

			else if (name == "height")
				m_ObjectSpace.Height = Convert.ToInt32(value);
			
			else if (name == "drawSprites")
			{
				if (value == "0")
					m_bDrawSprites = false;
				else
					m_bDrawSprites = true;
			}

			else
			{
				// Unknown names are kept as custom properties, overwriting an earlier value of the
				// same name.
				if (!m_CustomSettings.ContainsKey(name))
					m_CustomSettings.Add(name, value);
				else
					m_CustomSettings[name] = value;
				return false;
			}
			return true;
		}

		public virtual void AddChild(string name, FWGuiObject child)
		{
			m_Children.Add(name, child);
		}

		public virtual void DelChild(FWGuiObject child)
		{
			m_Children.Remove(child.Name);
		}

		#region Default Gui Rendering

				/// <summary>
				/// Nine-slice renderer over the absolute bounds. Sprite keys 0 to 8 run row by row
				/// from the top-left corner to the bottom-right one; a missing key throws. Corners
				/// keep their source size, while edges and the centre stretch to fill the rest.
				/// </summary>
				protected virtual void DrawSprites(SortedList<int, FWSkinSprite> sprites, Color c)
				{
					if (!m_bDrawSprites)
						return;

					Rectangle rect = ObjectBounds;

					// For 200x100 bounds with 8-pixel corners, the stretched width is 200-8-8=184
					// and the height 100-8-8=84, so the top row starts at x, x+8 and x+192.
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

				//Draw text at the object's position
				protected virtual void DrawText(string text)
				{
					// Text goes at the top-left of the absolute bounds in the colour for the
					// current state; HasFocus draws nothing.
					switch (m_State)
					{
						case FWGuiObjectState.Disabled:
							m_Text.DrawText(m_SpriteBatch, m_Skin.Font, text,
								new Vector2(XPos, YPos), DisabledTextColor);
							break;

						case FWGuiObjectState.Enabled:
							m_Text.DrawText(m_SpriteBatch, m_Skin.Font, text,
								new Vector2(XPos, YPos), EnabledTextColor);
							break;

						case FWGuiObjectState.Hovering:
							m_Text.DrawText(m_SpriteBatch, m_Skin.Font, text,
								new Vector2(XPos, YPos), HoverTextColor);
							break;

						case FWGuiObjectState.HasFocus:
							break;
					}
				}

		#endregion
	}

}
