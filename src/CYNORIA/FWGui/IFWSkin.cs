/*
 * Declares a skin loaded from a file, exposing its texture, font name, named sprites, and state
 * and text colors by key.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYNORIA.FWGui
{
    public interface IFWSkin
    {
        SortedList<int, FWSkinSprite> GetSprites(string name);
		Texture2D Texture { get; }
		Color GetStateColor(string s);
		Color GetTextColor(string s);
		string Font { get;}
		FWTextBuffer GetTextBuffer(string s);
		bool LoadSkin(string file);
    }
}
