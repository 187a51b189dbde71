using System;
using System.Windows.Forms;

using CYNORIA;
using CYNORIA.FWInput;

namespace TorvaVel
{
	/// <summary>
	/// The game's keyboard guard: watches the keys that reach the game window, keeps the
	/// modifier flags of FWInput, and swallows the keys that would take a child out of the game.
	/// </summary>
	public class Hooks : IMessageFilter
	{
		#region Constants

		private const int WM_KEYDOWN = 0x100;
		private const int WM_KEYUP = 0x101;
		private const int WM_SYSKEYDOWN = 0x104;
		private const int WM_SYSKEYUP = 0x105;

		#endregion

		public delegate void SpecialKeyPress();

		/// <summary>
		/// Raised for each special key that is swallowed, so that it still counts as a key for the game.
		/// </summary>
		public static event SpecialKeyPress AnyKey;

		private GameTorvaVel m_Game;
		private bool m_bHooked = false;
		private bool m_bSpecialKeysOff = false;

		public Hooks( GameTorvaVel game )
		{
			m_Game = game;
		}

		public void EnableHook( object sender )
		{
			if ( !m_bHooked )
			{
				FWDebug.Info( "Enable keyboard hook." );
				Application.AddMessageFilter( this );
				m_bHooked = true;
			}
		}

		public void DisableHook()
		{
			FWDebug.Info( "Disable keyboard hook." );
			Application.RemoveMessageFilter( this );
			m_bHooked = false;
			// Key-ups stop reaching this filter once it is removed, so the modifier flags are
			// cleared here instead of staying set as pressed.
			FWInput.IsCtrlDown = FWInput.IsAltDown = FWInput.IsWinDown = false;
		}

		public void SpecialKeysOff()
		{
			m_bSpecialKeysOff = true;
		}

		public void SpecialKeysOn()
		{
			m_bSpecialKeysOff = false;
		}

		public bool PreFilterMessage( ref Message m )
		{
			bool down = m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN;

			if ( !down && m.Msg != WM_KEYUP && m.Msg != WM_SYSKEYUP )
				return false;

			// Masking with KeyCode keeps the virtual key and drops any modifier bits.
			Keys key = (Keys) ( m.WParam.ToInt32() & (int) Keys.KeyCode );

			// Modifier flags are updated on key-up as well, and before IsSpecialKey reads them
			// below.
			switch ( key )
			{
				case Keys.ControlKey:
				case Keys.LControlKey:
				case Keys.RControlKey:
					FWInput.IsCtrlDown = down;
					break;
				case Keys.Menu:
				case Keys.LMenu:
				case Keys.RMenu:
					FWInput.IsAltDown = down;
					break;
				case Keys.LWin:
				case Keys.RWin:
					FWInput.IsWinDown = down;
					break;
			}

			if ( !down )
				return false;

			// Only key-downs can be swallowed; key-ups always pass on.
			bool swallow = m_bSpecialKeysOff && IsSpecialKey( key );

			if ( swallow && AnyKey != null )
				AnyKey();

			// This check runs whether or not special keys are off.
			if ( FWInput.IsCtrlDown && FWInput.IsAltDown && key == Keys.Delete )
				m_Game.CtrlAltDelete();

			return swallow;
		}

		/// <summary>
		/// The Windows keys, Alt+Tab, Alt+F4 and Ctrl+Esc.
		/// </summary>
		private static bool IsSpecialKey( Keys key )
		{
			return key == Keys.LWin || key == Keys.RWin
				|| ( FWInput.IsAltDown && ( key == Keys.Tab || key == Keys.F4 ) )
				|| ( FWInput.IsCtrlDown && key == Keys.Escape );
		}
	}
}
