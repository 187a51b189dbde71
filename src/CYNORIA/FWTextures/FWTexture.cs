/*
 * A game component that plays one sprite's animation over an image shared through the
 * IFWTextureStorage service. The constructor asks the storage for the shared FWAnimTexture, picks
 * the start animation and adds itself to the game's components. Each Update then advances this
 * instance's own seconds and frame through the current animation, and the size, source rectangle
 * and colour properties read that state. Dispose removes the component and hands the reference
 * back to the storage, so each constructed instance should be disposed once.
 */
using CYNORIA;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace CYNORIA.FWTextures
{
    public class FWTexture : GameComponent
    {
        #region member variables

        /// <summary>
        /// Playback position owned by this instance; the shared texture and animation change it
        /// only through ref parameters.
        /// </summary>
        protected float m_fSeconds;
        protected int m_iFrame;
        protected FWAnimation m_Animation;
        protected FWAnimTexture m_Texture;
        protected IFWTextureStorage m_Storage;
        protected string m_sFile;
        protected bool m_bSystemTexture;
        public FWTextureSounds PlaySounds
        {
            get
            {
                return m_Texture.PlaySounds;
            }
            set
            {
                m_Texture.PlaySounds = value;
            }
        }
        public bool IsAnimated
        {
            get
            {
                return m_Texture.Animated;
            }
        }
        public int Width
        {
            get
            {
                // For an animated texture the size is the current frame's source rectangle, so it
                // can change between frames. A plain image uses the whole Texture2D, which must
                // already be loaded.
                if (m_Texture.Animated)
                {
                    return m_Animation.SourceRect(m_iFrame).Width;
                }
                return m_Texture.Texture.Width;
            }
        }
        public int Height
        {
            get
            {
                if (m_Texture.Animated)
                {
                    return m_Animation.SourceRect(m_iFrame).Height;
                }
                return m_Texture.Texture.Height;
            }
        }
        public Texture2D Texture
        {
            get
            {
                return m_Texture.Texture;
            }
        }
        public Rectangle SourceRect
        {
            get
            {
                if (m_Texture.Animated)
                {
                    return m_Animation.SourceRect(m_iFrame);
                }
                return new Rectangle(0, 0, m_Texture.Texture.Width, m_Texture.Texture.Height);
            }

        }
        public Color Color
        {
            get
            {
                if (m_Texture.Animated)
                {
                    return m_Animation.FrameColor(m_iFrame);
                }
                return Color.White;
            }
        }
        public string FileName
        {
            get
            {
                return m_sFile;
            }
        }
        protected Vector2 m_Center = Vector2.Zero;
        public Vector2 Center
        {
            get
            {
                return m_Center;
            }
        }
        public float AnimationTime(string animation)
        {
            return m_Texture.AnimationTime(animation);
        }
        #endregion

        #region constructor
        public FWTexture(Game game, string file, bool bSystem)
            : base(game)
        {

            m_sFile = file;
            // The storage service must be registered before any texture is built; FWTextureStorage
            // does this in its constructor.
            m_Storage = (IFWTextureStorage)base.Game.Services.GetService(typeof(IFWTextureStorage));
            m_bSystemTexture = bSystem;
            if (m_bSystemTexture)
            {
                m_Texture = m_Storage.LoadSystemTexture(m_sFile);
            }
            else
            {
                m_Texture = m_Storage.LoadTexture(m_sFile);
            }
            if (!m_Texture.Animated)
            {
                // The game loop skips disabled components, which keeps Update from using the null
                // m_Animation of a plain image.
                Enabled = false;
            }
            else
            {
                m_Animation = m_Texture.GetAnimation(m_Texture.StartAnimation, ref m_fSeconds, ref m_iFrame);
            }
            // The centre is fixed here from the first frame and is not updated when the animation
            // or frame changes. For a plain image this reads the Texture2D, so the storage must
            // already have run LoadContent.
            m_Center = new Vector2(Width / 2f, Height / 2f);
            base.Game.Components.Add(this);
        }
        /// <summary>
        /// Behaves like the three-argument constructor with bSystem false.
        /// </summary>
        public FWTexture(Game game, string file)
            : base(game)
        {

            m_sFile = file;
            m_Storage = (IFWTextureStorage)base.Game.Services.GetService(typeof(IFWTextureStorage));
            m_Texture = m_Storage.LoadTexture(m_sFile);
            if (!m_Texture.Animated)
            {
                Enabled = false;
            }
            else
            {
                m_Animation = m_Texture.GetAnimation(m_Texture.StartAnimation, ref m_fSeconds, ref m_iFrame);
            }
            m_Center = new Vector2(Width / 2f, Height / 2f);
            base.Game.Components.Add(this);
        }
        #endregion

        public bool IsPointVisible(uint x, uint y, uint threshold)
        {
            return m_Texture.IsPointVisible(x, y, threshold);
        }

        public void Reset()
        {
            m_fSeconds = 0;
            m_iFrame = 0;
            // GetAnimation runs after the zeroing, so a start animation with variance may begin at
            // a new random offset.
            if (m_Texture.Animated)
            {
                m_Animation.StopSounds();
                m_Animation = m_Texture.GetAnimation(m_Texture.StartAnimation, ref m_fSeconds, ref m_iFrame);
            }
        }

        public void SetAnimation(string animation)
        {
            // An empty name is ignored, and any other unknown name falls back to the start
            // animation. This may only be called on an animated texture, because m_Animation is
            // null otherwise.
            if (animation != "")
            {
                m_Animation.StopSounds();
                m_fSeconds = 0;
                m_iFrame = 0;
                m_Animation = m_Texture.GetAnimation(animation, ref m_fSeconds, ref m_iFrame);
            }
        }
        #region IGameComponent Members
        // Perform necessary freeing up of resources.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                base.Game.Components.Remove(this);
                // Drops one reference; the storage removes the shared texture once no user is
                // left.
                m_Storage.UnloadTexture(FileName, m_bSystemTexture);
            }
            base.Dispose(disposing);
        }


        public override void Update(GameTime gameTime)
        {
            m_Animation.Update(gameTime, ref m_fSeconds, ref m_iFrame);

            base.Update(gameTime);
        }
        #endregion
    }

}
