/*
 * Declares text services keyed by font name: loading fonts from a name or XML, measuring strings,
 * line spacing, and drawing through a caller-supplied SpriteBatch at a position, with optional
 * scale, on a numbered row, or aligned inside a rectangle.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Xml;

namespace CYNORIA.FWText {
	public interface IFWText {
		string DefaultFont { get; }
		void LoadFont(string font);
		void LoadFont(XmlElement xml);
		Vector2 MeasureString(string font, string text);
		int LineSpacing(string font);
	
		void DrawText(SpriteBatch sb, string font, string text, Vector2 position, Color color);
		void DrawText(SpriteBatch sb, string font, string text, Vector2 position, Color color, float scale);
		void DrawText(SpriteBatch sb, string font, string text, Color color, int row, HorizJust hAlignment);
		void DrawText(SpriteBatch sb, string font, string text, Color color, Rectangle rect, HorizJust hAlignment, VertJust vAlignment);
		void DrawTextTruePos(SpriteBatch sb, string font, string text, Color color, int row, HorizJust hAlignment);
	}
}
