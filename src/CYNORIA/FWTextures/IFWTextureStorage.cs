#region using

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CYNORIA.FWAudio;

#endregion

namespace CYNORIA.FWTextures {
#region enums
	/// <summary>
	/// Sound modes passed to SetTextureSounds: mute, play once, or repeat.
	/// </summary>
	public enum FWTextureSounds { MUTE, PLAYONCE, REPEAT };
#endregion
    /// <summary>
    /// Loads animated textures by name through a regular or a system call, unloads them, and sets
    /// texture sound mode.
    /// </summary>
    public interface IFWTextureStorage {
		FWAnimTexture LoadTexture(string name);
		FWAnimTexture LoadSystemTexture(string name);
		void UnloadTexture(string name, bool bSystem);
        void SetTextureSounds(FWTextureSounds sound);
    }
}
