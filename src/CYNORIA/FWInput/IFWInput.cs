/*
 * Declares polled input queries: mouse buttons by int index and keys by XNA Keys, with down and up
 * state, press and release checks, mouse position, movement and rectangle tests, speed and lock
 * settings, and the keys and characters pressed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CYNORIA.FWInput {
	public interface IFWInput {
		bool IsButtonDown(int button);
		bool IsButtonUp(int button);
		bool IsButtonPressed();
		bool IsButtonPressed(int button);
		bool IsButtonReleased(int button);

		bool IsKeyDown(Keys key);
		bool IsKeyUp(Keys key);
		bool KeyPressed(Keys key);
		bool KeyReleased(Keys key);

		bool AnyKeyPressed();

		bool MouseInRect(Rectangle rect);
		bool MouseInRect(Vector2 v1, Vector2 v2);

		Point GetMouseMovement();

		int MouseX { get; }
		int MouseY { get; }

		bool CapsLock { get; set; }

		float MouseSpeed { get; set; }
		bool LockMouse { get; set; }

		Keys[] KeysPressed();
		char[] CharsPressed();
		List<char> CharsPressedList();

	}
}
