// Stand-in for the XNA Framework 3.1 input (Microsoft.Xna.Framework.Input): keyboard and mouse state
// taken from the game window's own events. Only what src/ calls.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    // Windows virtual-key codes, as in XNA.
    public enum Keys
    {
        None = 0, Back = 8, Enter = 13, Pause = 19, CapsLock = 20, Escape = 27, Space = 32,
        PageUp = 33, PageDown = 34, End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40, Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Apps = 93,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add = 107, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164,
        OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191, OemTilde = 192,
        OemOpenBrackets = 219, OemPipe = 220, OemCloseBrackets = 221, OemQuotes = 222, OemBackslash = 226
    }

    public enum ButtonState { Released, Pressed }

    public struct KeyboardState
    {
        readonly Keys[] m_Keys;
        internal KeyboardState(Keys[] keys) { m_Keys = keys; }
        public Keys[] GetPressedKeys() { return m_Keys ?? new Keys[0]; }
        public bool IsKeyDown(Keys key) { return System.Array.IndexOf(GetPressedKeys(), key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
    }

    public static class Keyboard
    {
        static readonly List<Keys> s_Down = new List<Keys>();

        public static KeyboardState GetState() { lock (s_Down) return new KeyboardState(s_Down.ToArray()); }

        /// <summary>
        /// A right Shift, Ctrl or Alt therefore comes out as the left one here, while XNA's own
        /// keyboard state tells RightShift, RightControl and RightAlt apart.
        /// </summary>
        internal static void Set(System.Windows.Forms.Keys code, bool down)
        {
            // Windows Forms names the modifier keys without their side: XNA has the left one.
            Keys key = code == System.Windows.Forms.Keys.ShiftKey ? Keys.LeftShift
                : code == System.Windows.Forms.Keys.ControlKey ? Keys.LeftControl
                : code == System.Windows.Forms.Keys.Menu ? Keys.LeftAlt : (Keys)(int)code;
            lock (s_Down)
            {
                s_Down.Remove(key);
                if (down) s_Down.Add(key);
            }
        }

        internal static void Clear() { lock (s_Down) s_Down.Clear(); }
    }

    /// <summary>
    /// Has no ScrollWheelValue, which XNA's MouseState has, and its members are writable fields
    /// where XNA's are read-only properties.
    /// </summary>
    public struct MouseState
    {
        public int X, Y;
        public ButtonState LeftButton, RightButton, MiddleButton, XButton1, XButton2;
    }

    public static class Mouse
    {
        static MouseState s_State;

        // The pointer's position is read from the display, inside the window or not, as XNA does.
        public static MouseState GetState()
        {
            GameForm form = GameForm.Current;
            if (form != null && form.IsHandleCreated)
            {
                System.Drawing.Point p = form.PointToClient(Cursor.Position);
                s_State.X = p.X;
                s_State.Y = p.Y;
            }
            return s_State;
        }

        public static void SetPosition(int x, int y)
        {
            GameForm form = GameForm.Current;
            if (form != null && form.IsHandleCreated)
                Cursor.Position = form.PointToScreen(new System.Drawing.Point(x, y));
        }

        internal static void Set(MouseButtons button, bool down)
        {
            ButtonState state = down ? ButtonState.Pressed : ButtonState.Released;
            if (button == MouseButtons.Left) s_State.LeftButton = state;
            else if (button == MouseButtons.Right) s_State.RightButton = state;
            else if (button == MouseButtons.Middle) s_State.MiddleButton = state;
            else if (button == MouseButtons.XButton1) s_State.XButton1 = state;
            else if (button == MouseButtons.XButton2) s_State.XButton2 = state;
        }
    }
}
