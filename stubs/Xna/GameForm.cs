// Stand-in for the XNA Framework 3.1 game window: a Windows Forms window that shows the back buffer
// and feeds its own key and mouse button events to Keyboard and Mouse.
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    internal class GameForm : Form
    {
        internal static GameForm Current;
        readonly Game m_Game;
        Bitmap m_Shown;

        public GameForm(Game game)
        {
            m_Game = game;
            Current = this;
            Text = game.GetType().Name;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            KeyPreview = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.Opaque, true);
        }

        /// <summary>
        /// Shows a frame by copying the back buffer into a bitmap and repainting the form, where
        /// XNA presents through the Direct3D device straight to the window.
        /// </summary>
        internal void Present(GraphicsDevice device)
        {
            Viewport size = device.Viewport;
            if (m_Shown == null || m_Shown.Width != size.Width || m_Shown.Height != size.Height)
                m_Shown = new Bitmap(size.Width, size.Height);
            device.CopyBackBuffer(m_Shown);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (m_Shown != null) e.Graphics.DrawImageUnscaled(m_Shown, 0, 0);
        }

        protected override void OnKeyDown(KeyEventArgs e) { Keyboard.Set(e.KeyCode, true); e.Handled = true; }
        protected override void OnKeyUp(KeyEventArgs e) { Keyboard.Set(e.KeyCode, false); e.Handled = true; }
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData) { return false; }
        protected override void OnMouseDown(MouseEventArgs e) { Mouse.Set(e.Button, true); }
        protected override void OnMouseUp(MouseEventArgs e) { Mouse.Set(e.Button, false); }
        protected override void OnActivated(EventArgs e) { base.OnActivated(e); m_Game.RaiseActivated(true); }
        protected override void OnDeactivate(EventArgs e) { base.OnDeactivate(e); Keyboard.Clear(); m_Game.RaiseActivated(false); }
        protected override void OnFormClosing(FormClosingEventArgs e) { m_Game.RaiseExiting(); base.OnFormClosing(e); }
    }
}
