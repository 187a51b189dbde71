#region using

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

#endregion

namespace CYNORIA.FWText {
	#region Enums
	/// <summary>
	/// Horizontal alignment taken by IFWText's DrawText and DrawTextTruePos overloads.
	/// </summary>
	public enum HorizJust {Left, Center, Right};
	/// <summary>
	/// Vertical alignment, taken by the rectangle DrawText overload.
	/// </summary>
	public enum VertJust { Top, Center, Bottom};
	#endregion
}
