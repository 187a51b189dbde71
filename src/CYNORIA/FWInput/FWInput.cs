/*
 * Polls the keyboard and mouse once per frame and answers input queries by comparing the current
 * snapshot with the one from the previous frame. The constructor registers the instance as the
 * IFWInput service and as a game component, with a low UpdateOrder so polling runs early and a
 * very high DrawOrder so the cursor sprite is drawn after lower-ordered components. Update runs
 * UpdateKeyboard and then UpdateMouse, and every pressed/released query, the any-key check and the
 * per-frame character cache depend on those two snapshots. In full screen or when the mouse is
 * locked, the hardware pointer is re-centred each frame and only its offset moves the drawn
 * cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using CYNORIA.FWTextures;

namespace CYNORIA.FWInput
{
    public class FWInput : Microsoft.Xna.Framework.DrawableGameComponent, IFWInput
    {
		/// <summary>
		/// UpdateKeyboard copies the new snapshot into the old one before reading, so an edge
		/// between them lasts exactly one frame.
		/// </summary>
		protected KeyboardState m_oldKeyState;
		protected KeyboardState m_newKeyState;

        /// <summary>
        /// State for AnyKeyPressed: a forced flag set by PressAnyKey, the key count now, the count
        /// held at Initialize, and the count seen on the previous call.
        /// </summary>
        protected bool m_bAnyKey = false;
        protected int m_iAnyKey;
        protected int m_iAnyKeyStart;
        protected int m_iLastAnyKey;

        /// <summary>
        /// Per-frame cache of translated characters, cleared at the start of every UpdateKeyboard
        /// and filled by the first CharsPressedList call that finds something to add.
        /// </summary>
        protected List<char> m_CharsPressed = new List<char>();

        /// <summary>
        /// Position of the drawn cursor; in relative mode it is accumulated and clamped instead of
        /// copied from the hardware pointer.
        /// </summary>
        protected int m_MouseX;
        protected int m_MouseY;
        protected MouseState m_oldMouse;
        protected MouseState m_newMouse;

        /// <summary>
        /// Screen centre set in LoadContent; in relative mode the pointer is moved back here each
        /// frame and offsets are measured from it.
        /// </summary>
        protected int m_xOld;
        protected int m_yOld;

        /// <summary>
        /// Reads and writes GameConfig.IsLockMouse directly, the same flag that Ctrl+F11 toggles
        /// and UpdateMouse tests.
        /// </summary>
        public bool LockMouse 
        {
            get 
            {
                return GameConfig.IsLockMouse;
            }
            set 
            {
                GameConfig.IsLockMouse = value;
            }
        }

        public int MouseX { get { return m_MouseX; } }
        public int MouseY { get { return m_MouseY; } }

        protected FWTexture m_Texture;

        protected SpriteBatch spriteBatch;

        /// <summary>
        /// UpdateKeyboard reads IsCtrlDown but sets none of these flags itself.
        /// </summary>
        public static bool IsCtrlDown = false;
        public static bool IsAltDown = false;
        public static bool IsWinDown = false;

        /// <summary>
        /// Set while the game window is inactive; the mouse then uses absolute coordinates and is
        /// not re-centred.
        /// </summary>
        protected bool m_bDectivated = false;

        /// <summary>
        /// Starts false and flips on each CapsLock press; it is not read from the keyboard's lock
        /// state, and the setter can overwrite it.
        /// </summary>
        protected bool m_bCapsLockToggle = false;

        protected Keys[] m_Keys;

        public bool CapsLock 
        {
            get { return m_bCapsLockToggle; }
            set { m_bCapsLockToggle = value; }
        }

        /// <summary>
        /// Scales both the relative movement and GetMouseMovement; the product is truncated toward
        /// zero, so at 0.5 a one-pixel move adds nothing.
        /// </summary>
        protected float m_fMouseSpeed = 1.0f;
        public float MouseSpeed 
        {
            get { return m_fMouseSpeed; }
            set { m_fMouseSpeed = value; }
        }

		public FWInput(Game game)
			: base(game)
		{
            m_CharsPressed = new List<char>();

			
			// Other components fetch this instance by the IFWInput type; AddService throws if that
			// type is already registered, so a second FWInput in the same game fails here.
			game.Services.AddService(typeof(IFWInput), this);
			game.Exiting += OnExit;
			game.Components.Add(this);

            // Higher DrawOrder draws later, placing the cursor above lower-ordered components;
            // UpdateOrder 1 polls before components with higher update orders read the state.
            DrawOrder = 999999;
            UpdateOrder = 1;

            Game.Deactivated += Game_Deactivated;
            Game.Activated += Game_Activated;
			
		}


        void Game_Activated(object sender, EventArgs e)
        {
            m_bDectivated = false;
        }

        void Game_Deactivated(object sender, EventArgs e)
        {
            m_bDectivated = true;
        }

		
		public void OnExit(object sender, EventArgs e)
		{
			
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                m_Texture.Dispose();
			}
			base.Dispose(disposing);
		}

		public override void Initialize()
		{
			// Old and new start equal, so the first frame reports no key or button edges.
			m_oldKeyState = Keyboard.GetState();
			m_newKeyState = Keyboard.GetState();

			m_oldMouse = Mouse.GetState();
			m_newMouse = Mouse.GetState();

            // Keys already held at startup are counted so that AnyKeyPressed does not fire for
            // them.
            m_iAnyKeyStart = Keyboard.GetState().GetPressedKeys().Length;
			
			base.Initialize();
		}

		protected override void LoadContent()
		{
            m_Texture = new FWTexture(Game, "Textures/Mouse.xml", true);

			spriteBatch = new SpriteBatch(GraphicsDevice);

			// Integer halves of the viewport: an 800x600 viewport gives a centre of (400, 300).
			m_xOld = GraphicsDevice.Viewport.Width / 2;
            m_yOld = GraphicsDevice.Viewport.Height / 2;

			base.LoadContent();
		}

		public override void Update(GameTime gameTime)
		{
			// A component that updates before this one in a frame sees the previous frame's
			// snapshots.
			UpdateKeyboard();
			UpdateMouse();

			base.Update(gameTime);
		}

		protected void UpdateKeyboard()
		{
            m_CharsPressed.Clear();

            m_oldKeyState = m_newKeyState;
            m_newKeyState = Keyboard.GetState();

            m_Keys = m_newKeyState.GetPressedKeys();

            // F11 toggles the lock only on the frame it goes down while the static IsCtrlDown flag
            // is true.
            if (IsCtrlDown)
            {
                if (KeyPressed(Keys.F11))
                {
                    GameConfig.IsLockMouse = !GameConfig.IsLockMouse;
                }
            }

            if (KeyPressed(Keys.CapsLock))
            {
                m_bCapsLockToggle = !m_bCapsLockToggle;
            }
		}

		protected void UpdateMouse()
		{
            m_oldMouse = m_newMouse;
            m_newMouse = Mouse.GetState();

            if(!m_bDectivated)
            {
                // Relative mode. With centre (400, 300) and speed 1.5, a pointer read at (410,
                // 295) adds 15 to m_MouseX and (int)-7.5 = -7 to m_MouseY; the result is then
                // clamped and the pointer put back at the centre.
                if(GameConfig.IsFullScreen || GameConfig.IsLockMouse)
                {
                    // Overwriting the old snapshot makes GetMouseMovement measure from the centre
                    // as well, matching the offset added below.
                    m_oldMouse.X = m_xOld;      // the cursor was put back in the centre last frame
                    m_oldMouse.Y = m_yOld;
                    m_MouseX += (int)((m_newMouse.X - m_xOld) * m_fMouseSpeed);
                    m_MouseY += (int)((m_newMouse.Y - m_yOld) * m_fMouseSpeed);

                    if (m_MouseX < 0)
                        m_MouseX = 0;

                    if (m_MouseY < 0)
                        m_MouseY = 0;

                    // The upper clamps are inclusive, so the cursor can reach the viewport width
                    // or height itself.
                    if (m_MouseX > GraphicsDevice.Viewport.Width)
                        m_MouseX = GraphicsDevice.Viewport.Width;

                    if (m_MouseY > GraphicsDevice.Viewport.Height)
                        m_MouseY = GraphicsDevice.Viewport.Height;

                    // Without re-centring, the pointer would stop at the screen edge and produce
                    // no further offset in that direction.
                    Mouse.SetPosition(m_xOld, m_yOld);
                }
                else
                {
                    // Windowed and unlocked: the drawn cursor follows the hardware pointer
                    // directly.
                    m_MouseX = m_newMouse.X;
                    m_MouseY = m_newMouse.Y;
                }
            }
            else
            {
                m_MouseX = m_newMouse.X;
                m_MouseY = m_newMouse.Y;
            }
		}

        public Point GetMouseMovement()
        {
            // Scaled difference of the two snapshots; in relative mode the old X and Y are the
            // centre, so this equals this frame's offset before clamping.
            return new Point((int)((m_newMouse.X - m_oldMouse.X) * m_fMouseSpeed), (int)((m_newMouse.Y - m_oldMouse.Y) * m_fMouseSpeed));
        }

		public override void Draw(GameTime gameTime)
		{
            // The cursor uses its own alpha-blended batch, drawn at the tracked position with the
            // texture's source rectangle and tint.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			spriteBatch.Draw(m_Texture.Texture, new Vector2(m_MouseX, m_MouseY), m_Texture.SourceRect, m_Texture.Color);
			spriteBatch.End();

			base.Draw(gameTime);
		}

		// true/false
		public bool IsButtonDown(int button)
		{
			// Buttons are numbered 1 left, 2 right, 3 middle; any other number returns false here
			// and in IsButtonUp, IsButtonPressed(int) and IsButtonReleased, so for other numbers
			// IsButtonUp is not the inverse of IsButtonDown.
			switch (button)
			{
				case 1:
					return m_newMouse.LeftButton == ButtonState.Pressed;
				case 2:
					return m_newMouse.RightButton == ButtonState.Pressed;
				case 3:
					return m_newMouse.MiddleButton == ButtonState.Pressed;
				default:
					return false;
			}
		}
		public bool IsButtonUp(int button)
		{
			switch (button)
			{
				case 1:
					return m_newMouse.LeftButton == ButtonState.Released;
				case 2:
					return m_newMouse.RightButton == ButtonState.Released;
				case 3:
					return m_newMouse.MiddleButton == ButtonState.Released;
				default:
					return false;
			}
		}

		public bool IsButtonPressed()
		{
			// Unlike the numbered overload this also checks the two extra buttons; true if any of
			// the five went from released to pressed this frame.
			if (m_oldMouse.LeftButton == ButtonState.Released && m_newMouse.LeftButton == ButtonState.Pressed)
				return true;
			if (m_oldMouse.RightButton == ButtonState.Released && m_newMouse.RightButton == ButtonState.Pressed)
				return true;
			if (m_oldMouse.MiddleButton == ButtonState.Released && m_newMouse.MiddleButton == ButtonState.Pressed)
				return true;
			if (m_oldMouse.XButton1 == ButtonState.Released && m_newMouse.XButton1 == ButtonState.Pressed)
				return true;
			if (m_oldMouse.XButton2 == ButtonState.Released && m_newMouse.XButton2 == ButtonState.Pressed)
				return true;
			return false;
		}
		public bool IsButtonPressed(int button)
		{
			switch (button)
			{
				case 1:
					return m_oldMouse.LeftButton == ButtonState.Released && m_newMouse.LeftButton == ButtonState.Pressed;
				case 2:
					return m_oldMouse.RightButton == ButtonState.Released && m_newMouse.RightButton == ButtonState.Pressed;
				case 3:
					return m_oldMouse.MiddleButton == ButtonState.Released && m_newMouse.MiddleButton == ButtonState.Pressed;
				default:
					return false;
			}


		}
		public bool IsButtonReleased(int button)
		{
			switch (button)
			{
				case 1:
					return m_oldMouse.LeftButton == ButtonState.Pressed && m_newMouse.LeftButton == ButtonState.Released;
				case 2:
					return m_oldMouse.RightButton == ButtonState.Pressed && m_newMouse.RightButton == ButtonState.Released;
				case 3:
					return m_oldMouse.MiddleButton == ButtonState.Pressed && m_newMouse.MiddleButton == ButtonState.Released;
				default:
					return false;
			}
		}


		public bool IsKeyDown(Keys key)
		{
			return m_newKeyState.IsKeyDown(key);
		}

		public bool IsKeyUp(Keys key)
		{
			return m_newKeyState.IsKeyUp(key);
		}

		public bool KeyPressed(Keys key)
		{
			// True only on the first frame a key is down; holding it gives false afterwards, so
			// there is no auto-repeat.
			return m_newKeyState.IsKeyDown(key) && !m_oldKeyState.IsKeyDown(key);
		}

		public bool KeyReleased(Keys key)
		{
			// True only on the frame the key comes back up.
			return m_newKeyState.IsKeyUp(key) && !m_oldKeyState.IsKeyUp(key);
		}

        public bool AnyKeyPressed()
        {
            // With no keys held at startup, one key gives 1 > 0 and 1 > 0, so true; holding it
            // gives 1 > 1, false; adding a second gives 2 > 1, true again. Releasing keys never
            // triggers it, and because the count is stored on each call, calling less than once
            // per frame compares with the earlier call.
            m_iAnyKey = m_newKeyState.GetPressedKeys().Length;

            if (m_bAnyKey || (m_iAnyKey > m_iAnyKeyStart && m_iAnyKey > m_iLastAnyKey))
            {
                m_iLastAnyKey = m_iAnyKey;
                // A forced press from PressAnyKey is used up by one call.
                m_bAnyKey = false;
                return true;
            }
            m_iLastAnyKey = m_iAnyKey;

            return false;
        }

        public void PressAnyKey()
        {
            m_bAnyKey = true;
        }

		public bool MouseInRect(Rectangle rect)
		{
			// Both edges are inclusive: X 10 with Width 20 matches X from 10 through 30, which is
			// 21 columns.
			if (m_MouseX >= rect.X && m_MouseX <= rect.X + rect.Width)
			{
				if (m_MouseY >= rect.Y && m_MouseY <= rect.Y + rect.Height)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// v1 is the top-left corner and v2 the size, not a second corner; both are truncated to
		/// int.
		/// </summary>
		public bool MouseInRect(Vector2 v1, Vector2 v2)
		{
			Rectangle recTemp;
			recTemp.X = (int)v1.X;
			recTemp.Y = (int)v1.Y;
			recTemp.Width = (int)v2.X;
			recTemp.Height = (int)v2.Y;

			return MouseInRect(recTemp);
		}

		public Keys[] KeysPressed()
		{
			return m_newKeyState.GetPressedKeys();
		}

        /// <summary>
        /// Generates a list of characters from the pressed keys....
        /// </summary>
        /// <returns>List of chars</returns>
        public List<char> CharsPressedList()
        {
            // Returns the same list instance, so a caller's changes are seen by later callers
            // until UpdateKeyboard clears it. If no key produced a character the cache stays empty
            // and the translation runs again on the next call.
            if (m_CharsPressed.Count > 0)
            {
                return m_CharsPressed;
            }

			Keys[] keys = m_newKeyState.GetPressedKeys();
            // Either Shift key selects the shifted symbol; letter case also follows CapsLock.
            bool bShifted = (IsKeyDown(Keys.LeftShift) || IsKeyDown(Keys.RightShift));

			foreach (Keys key in keys)
			{
                // Only keys that went down this frame are translated.
                if (!KeyPressed(key))
                    continue;

				switch (key)
				{
                    case Keys.Left:
                    case Keys.Right:
                    case Keys.Up:
                    case Keys.Down:
                    case Keys.PageUp:
                    case Keys.PageDown:
                    case Keys.End:
                    case Keys.Home:
                    case Keys.Apps:
                    case Keys.Escape:
                    case Keys.Pause:
                    case Keys.Delete:
                        continue;
                    case Keys.A:
                    case Keys.B:
                    case Keys.C:
                    case Keys.D:
                    case Keys.E:
                    case Keys.F:
                    case Keys.G:
                    case Keys.H:
                    case Keys.I:
                    case Keys.J:
                    case Keys.K:
                    case Keys.L:
                    case Keys.M:
                    case Keys.N:
                    case Keys.O:
                    case Keys.P:
                    case Keys.Q:
                    case Keys.R:
                    case Keys.S:
                    case Keys.T:
                    case Keys.U:
                    case Keys.V:
                    case Keys.W:
                    case Keys.X:
                    case Keys.Y:
                    // Letter key names are the single capital, so ToString gives "A"; Shift or
                    // CapsLock keep it upper case, and both together still give upper case.
                    case Keys.Z:
                        // Alphebet -----------------------
                        if (bShifted || CapsLock)
                            m_CharsPressed.Add((Convert.ToChar(key.ToString())));
                        else
                            m_CharsPressed.Add((Convert.ToChar(key.ToString().ToLowerInvariant())));
                        break;
                    case Keys.Space:
                        // Space --------------------------
                        m_CharsPressed.Add(' ');
                        break;
                    case Keys.Add:
                        // Addition -----------------------
                        m_CharsPressed.Add('+');
                        break;
                    case Keys.Decimal:
                        // Decimial -----------------------
                        m_CharsPressed.Add('.');
                        break;
                    case Keys.Divide:
                        // Division -----------------------
                        m_CharsPressed.Add('/');
                        break;
                    case Keys.Multiply:
                        // Multiply -----------------------
                        m_CharsPressed.Add('*');
                        break;
                    // These key names are NumPad plus one digit, so index 6 is the digit: NumPad7
                    // gives '7'.
                    case Keys.NumPad0:
                    case Keys.NumPad1:
                    case Keys.NumPad2:
                    case Keys.NumPad3:
                    case Keys.NumPad4:
                    case Keys.NumPad5:
                    case Keys.NumPad6:
                    case Keys.NumPad7:
                    case Keys.NumPad8:
                    case Keys.NumPad9:
                        // NumPad -------------------------
                        m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(6,1)));
                        break;
                    // D0 to D9 are named D plus the digit, so Substring(1, 1) of D3 gives '3'; the
                    // shifted symbols follow the US layout.
                    case Keys.D0:
                        // Numbers Shift ------------------
                        if(bShifted)
                            m_CharsPressed.Add(')');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    case Keys.D1:
                        if(bShifted)
                            m_CharsPressed.Add('!');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    case Keys.D2:
                        if(bShifted)
                            m_CharsPressed.Add('@');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    case Keys.D3:
                        if(bShifted)
                            m_CharsPressed.Add('#');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    case Keys.D4:
                        if(bShifted)
                            m_CharsPressed.Add('$');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    case Keys.D5:
                        if(bShifted)
                            m_CharsPressed.Add('%');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    case Keys.D6:
                        if(bShifted)
                            m_CharsPressed.Add('^');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    case Keys.D7:
                        if(bShifted)
                            m_CharsPressed.Add('&');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    case Keys.D8:
                        if(bShifted)
                            m_CharsPressed.Add('*');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    case Keys.D9:
                        if(bShifted)
                            m_CharsPressed.Add('(');
                        else
                            m_CharsPressed.Add(Convert.ToChar(key.ToString().Substring(1, 1)));
                        break;
                    // Gives a backslash whether or not Shift is held.
                    case Keys.OemBackslash:
                        // \ | ---------------------------------
                        m_CharsPressed.Add('\\');
                        break;
                    case Keys.OemCloseBrackets:
                        // ] } ---------------------------------
                        if(bShifted)
                            m_CharsPressed.Add('}');
                        else
                            m_CharsPressed.Add(']');
                        break;
                    case Keys.OemComma:
                        // , < ---------------------------------
                        if(bShifted)
                            m_CharsPressed.Add('<');
                        else
                            m_CharsPressed.Add(',');
                        break;
                    case Keys.OemMinus:
                        // - _ ----------------------------------
                        if (bShifted)
                            m_CharsPressed.Add('_');
                        else
                            m_CharsPressed.Add('-');
                        break;
                    case Keys.OemOpenBrackets:
                        // [ {-----------------------------------
                        if (bShifted)
                            m_CharsPressed.Add('{');
                        else
                            m_CharsPressed.Add('[');
                        break;
                    case Keys.OemPeriod:
                        // . > ---------------------------------
                        if(bShifted)
                            m_CharsPressed.Add('>');
                        else
                            m_CharsPressed.Add('.');
                        break;
                    case Keys.OemPipe:
                        // \ | ---------------------------------
                        if(bShifted)
                            m_CharsPressed.Add('|');
                        else
                            m_CharsPressed.Add('\\');
                        break;
                    case Keys.OemPlus:
                        // + =----------------------------------
                        if(bShifted)
                            m_CharsPressed.Add('+');
                        else
                            m_CharsPressed.Add('=');
                        break;
                    case Keys.OemQuestion:
                        // / ? ----------------------------------
                        if(bShifted)
                            m_CharsPressed.Add('?');
                        else
                            m_CharsPressed.Add('/');
                        break;
                    case Keys.OemQuotes:
                        // ' " ----------------------------------
                        if(bShifted)
                            m_CharsPressed.Add('"');
                        else
                            m_CharsPressed.Add('\'');
                        break;
                    case Keys.OemSemicolon:
                        // ; : ----------------------------------
                        if(bShifted)
                            m_CharsPressed.Add(':');
                        else
                            m_CharsPressed.Add(';');
                        break;
                    case Keys.OemTilde:
                        // ` ~ ----------------------------------
                        if(bShifted)
                            m_CharsPressed.Add('~');
                        else
                            m_CharsPressed.Add('`');
                        break;
                    case Keys.Subtract:
                        // - ------------------------------------
                        m_CharsPressed.Add('-');
                        break;
					// Keys with no mapping, such as function keys or modifiers, add nothing.
					default:
						continue;
				}

                
				
			}
			return m_CharsPressed;
		}

        public char[] CharsPressed()
        {
            // Returns a new array copy of the cache; an empty cache makes CharsPressedList
            // translate the keys first.
            if (m_CharsPressed.Count > 0)
                return m_CharsPressed.ToArray();

            return CharsPressedList().ToArray();
        }
	}
}
