/*
 * Game component that saves the current back buffer as a bitmap when its key is pressed while
 * either Control key is held. The constructor looks up the input service in Game.Services, so that
 * service must be registered first. The component adds itself to Game.Components and removes
 * itself again when disposed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
namespace CYNORIA
{
    public class FWScreenShot : Microsoft.Xna.Framework.GameComponent
    {
        #region Privates
        protected CYNORIA.FWInput.IFWInput m_FWInput;
        protected Keys m_key = Keys.F12;
        #endregion

        #region Public Functions
        public FWScreenShot(Microsoft.Xna.Framework.Game game, Keys key)
            : base(game)
        {
            // Set this key.
            m_key = key;
            m_FWInput = (CYNORIA.FWInput.IFWInput)Game.Services.GetService(typeof(CYNORIA.FWInput.IFWInput));

            // Order 100 runs this after components with lower UpdateOrder values.
            UpdateOrder = 100;

            Game.Components.Add(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Game.Components.Remove(this);
            }

            base.Dispose(disposing);
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (m_FWInput.KeyPressed(m_key))
            {
                if (m_FWInput.IsKeyDown(Keys.LeftControl) || m_FWInput.IsKeyDown(Keys.RightControl))
                {
                    // Take the screenshot.
                    Microsoft.Xna.Framework.Graphics.ResolveTexture2D resolveTexture = null;
                    try
                    {
                        // One mip level, the viewport size and the back buffer's own format, so
                        // the resolve copies the frame as it is.
                        resolveTexture = new Microsoft.Xna.Framework.Graphics.ResolveTexture2D(Game.GraphicsDevice, Game.GraphicsDevice.Viewport.Width, Game.GraphicsDevice.Viewport.Height, 1, Game.GraphicsDevice.PresentationParameters.BackBufferFormat);
                        Game.GraphicsDevice.ResolveBackBuffer(resolveTexture);
                        if (!System.IO.Directory.Exists("ScreenShots"))
                        {
                            System.IO.Directory.CreateDirectory("ScreenShots");
                        }
                        // Names use local time to the second, so two shots within one second write
                        // the same file.
                        string filename = "ScreenShots/ScreenShot_" + System.DateTime.Now.ToString("yyyy_MM_ddTHH_mm_ss") + ".bmp";
                        resolveTexture.Save(filename, Microsoft.Xna.Framework.Graphics.ImageFileFormat.Bmp);
                        resolveTexture.Dispose();
                    }
                    catch
                    {
                        // Any failure disposes the texture if it was created and is only logged,
                        // so the game keeps running.
                        if (resolveTexture != null)
                            resolveTexture.Dispose();
                        FWDebug.Error("Failed to write screenshot.");
                    }
                }
            }
            base.Update(gameTime);
        }
        #endregion
    }
}
