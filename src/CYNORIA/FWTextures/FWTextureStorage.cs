/*
 * Caches textures by file name for the whole game and loads their images through two content
 * managers, one for ordinary textures and one for system textures, so the ordinary set can be
 * unloaded without the system set. It registers itself as the IFWTextureStorage service and as a
 * component that is neither drawn nor updated, so it is used only for its LoadContent and
 * UnloadContent calls. Textures requested before LoadContent are kept without an image and are
 * loaded there; after that, new requests load at once. LoadTexture, LoadSystemTexture and
 * UnloadTexture share and reference-count each name's FWAnimTexture.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CYNORIA.FWText;

namespace CYNORIA.FWTextures
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class FWTextureStorage : DrawableGameComponent, IFWTextureStorage
    {
        #region member variables
        /// <summary>
        /// Sound mode given to each newly created texture and, through SetTextureSounds, to the
        /// ordinary textures already held.
        /// </summary>
        protected FWTextureSounds m_Sounds = FWTextureSounds.REPEAT;
        /// <summary>
        /// True between LoadContent and UnloadContent. While it is false, a new texture waits for
        /// the next LoadContent to get its image.
        /// </summary>
        protected bool m_LoadImmediate = false;
        protected ContentManager m_ContentManager;
        protected ContentManager m_ContentManagerSys;
        protected IFWText m_Text;
        protected SortedList<string, FWAnimTexture> m_Textures = new SortedList<string, FWAnimTexture>();
        protected SortedList<string, FWAnimTexture> m_SystemTextures = new SortedList<string, FWAnimTexture>();
        #endregion

        /// <summary>
        /// Constructor of FWTextureStorage Game Component
        /// </summary>
        /// <param name="game">game instance</param>
        public FWTextureStorage(Game game)
            : base(game)
        {
            Visible = false;
            Enabled = false;
            // add this game component to the game's list of components.
            base.Game.Components.Add(this);
            // add this class's service to the game's service container
            base.Game.Services.AddService(typeof(IFWTextureStorage), this);
            // Separate managers let Unload on the ordinary one release those textures while the
            // system textures stay loaded.
            m_ContentManager = new ContentManager(base.Game.Services);
            m_ContentManagerSys = new ContentManager(base.Game.Services);
        }

        #region override DrawableGameComponent
        protected override void LoadContent()
        {
            // Loads images for every texture requested before this point. The entries also survive
            // UnloadContent, so this runs again after an unload.
            foreach (FWAnimTexture t in m_Textures.Values)
            {
                _LoadTexture(t, false);

            }
            foreach (FWAnimTexture t in m_SystemTextures.Values)
            {
                _LoadTexture(t, true);

            }
            m_LoadImmediate = true;
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // The lists are kept, so the next LoadContent reloads every texture still held.
            m_LoadImmediate = false;
            m_ContentManager.Unload();
            m_ContentManagerSys.Unload();
            base.UnloadContent();
        }

        protected void _LoadTexture(FWAnimTexture t, bool bSystem)
        {
            try
            {
                if (bSystem)
                {
                    // The file name is tried first as a content asset name; TextureFile is either
                    // the plain name or the XML's img attribute.
                    t.Texture = m_ContentManagerSys.Load<Texture2D>(t.TextureFile);
                }
                else
                {
                    t.Texture = m_ContentManager.Load<Texture2D>(t.TextureFile);
                }
                t.ContentPipeline = true;
            }
            catch (ContentLoadException)
            {
                try
                {
                    // An asset the pipeline cannot load is read straight from the file, and
                    // ContentPipeline records which route succeeded.
                    t.Texture = Texture2D.FromFile(GraphicsDevice, t.TextureFile);
                    t.ContentPipeline = false;
                }

                catch (FileNotFoundException fe)
                {
                    FWDebug.Error(fe.Message);
                    // A failure of the fallback is logged and rethrown with the file name, so the
                    // request that triggered the load fails.
                    Exception e2 = new Exception(t.TextureFile + " was not found.", fe);
                    FWDebug.Error(e2);
                    throw e2;
                }
                catch (Exception y)
                {
                    FWDebug.Error(y.Message);
                    Exception e2 = new Exception("An unknown exception occured while loading " + t.TextureFile + ".", y);
                    FWDebug.Error(e2);
                    throw e2;
                }
            }
        }
        #endregion
        public FWAnimTexture LoadSystemTexture(string name)
        {
            // Returns the shared instance and counts one more user: two sprites on the same file
            // get the same object and a count of 2.
            if (m_SystemTextures.ContainsKey(name))
            {
                m_SystemTextures[name].ReferenceCount++;
                return m_SystemTextures[name];
            }
            // This throws for a bad XML description, and in that case nothing is added to the
            // list.
            FWAnimTexture t = new FWAnimTexture(base.Game, name);
            if (m_LoadImmediate)
            {
                _LoadTexture(t, true);

            }
            // Set after construction through the PlaySounds setter, so the parsed animations also
            // get the current mode.
            t.PlaySounds = m_Sounds;
            t.ReferenceCount = 1;
            m_SystemTextures.Add(name, t);
            return m_SystemTextures[name];
        }

        public FWAnimTexture LoadTexture(string name)
        {
            if (m_Textures.ContainsKey(name))
            {
                m_Textures[name].ReferenceCount++;
                return m_Textures[name];
            }
            FWAnimTexture t = new FWAnimTexture(base.Game, name);
            if (m_LoadImmediate)
            {
                _LoadTexture(t, false);

            }
            t.PlaySounds = m_Sounds;
            t.ReferenceCount = 1;
            m_Textures.Add(name, t);
            return m_Textures[name];
        }


        /// <summary>
        /// Only ordinary textures are updated in place; system textures already held keep their
        /// mode, while new textures of both kinds get the stored value.
        /// </summary>
        public void SetTextureSounds(FWTextureSounds sound)
        {
            m_Sounds = sound;
            foreach (FWAnimTexture t in m_Textures.Values)
            {
                t.PlaySounds = m_Sounds;
            }

        }

        public void UnloadTexture(string name, bool bSystemTexture)
        {
            if (!bSystemTexture)
            {
                if (m_Textures.ContainsKey(name))
                {
                    m_Textures[name].ReferenceCount--;
                    // At zero the entry is dropped, and a later request for the same name builds
                    // and loads a fresh instance.
                    if (m_Textures[name].ReferenceCount <= 0)
                    {
                        m_Textures.Remove(name);
                        if (m_Textures.Count <= 0)
                        {
                            // Once no ordinary texture is held, every asset loaded through the
                            // ordinary manager is released in one call.
                            m_ContentManager.Unload();
                        }
                    }
                }
            }
            else
            {
                if (m_SystemTextures.ContainsKey(name))
                {
                    m_SystemTextures[name].ReferenceCount--;
                    if (m_SystemTextures[name].ReferenceCount <= 0)
                    {
                        // The entry is removed from the list, but the system manager is unloaded
                        // only in UnloadContent.
                        m_SystemTextures.Remove(name);
                    }
                }
            }
        }
        /// <summary>
        /// Disposes each texture's animations and empties the list, without touching the content
        /// manager or the reference counts.
        /// </summary>
        protected void ClearTexturesList()
        {
            foreach (FWAnimTexture a in m_Textures.Values)
            {
                a.Dispose();
            }
            m_Textures.Clear();
        }
        protected void ClearSystemTexturesList()
        {
            foreach (FWAnimTexture a in m_SystemTextures.Values)
            {
                a.Dispose();
            }
            m_SystemTextures.Clear();
        }
    }
}
