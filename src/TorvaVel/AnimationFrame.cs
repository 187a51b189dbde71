using System;
using System.Globalization;
using System.Linq;
using System.Xml;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using CYNORIA;

namespace TorvaVel
{
    /// <summary>
    /// An animation frame. 
    /// </summary>
	public class AnimationFrame
	{
        /// <summary>
        /// An animation type.
        /// </summary>
        protected enum eAnimationType
        {
            /// <summary>
            /// The frame will end at a TargetPoition.
            /// </summary>
            TARGETPOS,

            /// <summary>
            /// The frame will use a velocity to animate.
            /// </summary>
            VELOCITY
        }


        #region Member Variables
        /// <summary>
        /// The source rectangle.
        /// </summary>
        protected Rectangle m_SourceRect1;

        /// <summary>
        /// The source rectangle.
        /// </summary>
        protected Rectangle m_SourceRect2;

        /// <summary>
        /// The Xscale factor.
        /// </summary>
        protected float m_fXScale = 1.0f;

        /// <summary>
        /// The Yscale factor.
        /// </summary>
        protected float m_fYScale = 1.0f;

        /// <summary>
        /// How long to display this frame in seconds.
        /// </summary>
        protected float m_DisplaySeconds;

        /// <summary>
        /// How long the frame has been displayed in seconds.
        /// </summary>
        protected float m_Seconds;

        /// <summary>
        /// The color of the texture.
        /// </summary>
        protected Color m_Color = Color.White;

        /// <summary>
        /// A second color of the texture.
        /// </summary>
        protected Color m_Color2 = Color.White;

        /// <summary>
        /// The animation that should play on the texture.
        /// </summary>
        protected string m_TextureAnimation = "";

        /// <summary>
        /// The position of the frame.
        /// </summary>
        protected Rectangle m_Position;

        /// <summary>
        /// The starting position of the frame.
        /// </summary>
        protected Rectangle m_StartPosition;

        /// <summary>
        /// The ending position of the frame.
        /// </summary>
        protected Rectangle m_TargetPoition;

        /// <summary>
        /// The rotation of the frame.
        /// </summary>
        protected float m_Rotation;

        /// <summary>
        /// The starting rotation of the frame.
        /// </summary>
        protected float m_StartRotation;

        /// <summary>
        /// The ending rotation of the frame.
        /// </summary>
        protected float m_TargetRotation;

        /// <summary>
        /// The velocity of the frame.
        /// </summary>
        protected Vector2 m_Velocity;

        /// <summary>
        /// The type of animation to use.
        /// </summary>
        protected eAnimationType m_AnimationType;

        /// <summary>
        /// An optional sound that will play on frame start.
        /// </summary>
        protected GCSound m_Sound;

        /// <summary>
        /// Should the sound auto play on frame start?
        /// </summary>
        protected bool m_bAutoPlaySound = true;

        /// <summary>
        /// The percentage of the frame that has been played.
        /// </summary>
        protected float m_FramePercent;

        /// <summary>
        /// Cached parent to help with XScale and YScale.
        /// </summary>
        protected GcBaseGame Game;

        /// <summary>
        /// The Center of the texture.
        /// </summary>
        protected Vector2 m_Center = Vector2.Zero;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the starting position of the Frame Animation.
        /// </summary>
        public Rectangle StartPosition
        {
            get { return m_StartPosition; }
        }

        /// <summary>
        /// Gets the ending position of the Frame Animation.
        /// </summary>
        public Rectangle TargetPosition
        {
            get { return m_TargetPoition; }
        }

        /// <summary>
        /// Gets the starting rotation of the Frame Animation.
        /// </summary>
        public float StartRotation
        {
            get { return m_StartRotation; }
        }

        /// <summary>
        /// Gets the ending rotation of the Frame Animation.
        /// </summary>
        public float TargetRotation
        {
            get { return m_TargetRotation; }
        }

        /// <summary>
        /// Gets the number of seconds that the frame will last.
        /// </summary>
        public float DisplaySeconds
        {
            get { return m_DisplaySeconds; }
        }

        /// <summary>
        /// Gets or sets whether or not to autoplay the sound file.
        /// </summary>
        public bool AutoPlaySound
        {
            get { return m_bAutoPlaySound; }
            set { m_bAutoPlaySound = value; }
        }

        /// <summary>
        /// Gets the Percent of the display second the object has been alive.
        /// </summary>
        public float FramePercent
        {
            get { return m_FramePercent; }
        }

        /// <summary>
        /// Gets the SourceRectangle of the frame.
        /// </summary>
        public Rectangle SourceRect1
        {
            get { return m_SourceRect1; }
        }

        /// <summary>
        /// Gets the second SourceRectangle of the frame.
        /// </summary>
        public Rectangle SourceRect2
        {
            get { return m_SourceRect2; }
        }

        /// <summary>
        /// Gets the Position of the frame.
        /// </summary>
        public Rectangle Position
        {
            get { return m_Position; }
        }

        /// <summary>
        /// Gets the rotation (in degrees) of the frame.
        /// </summary>
        public float Rotation
        {
            get { return m_Rotation; }
        }

        /// <summary>
        /// Gets the rotation (in radians) of the frame.
        /// </summary>
        public float RotationRAD
        {
            // Rotation is kept in degrees; this converts it to radians.
            get { return MathHelper.ToRadians(m_Rotation); }
        }

        /// <summary>
        /// Gets the Width of the frame position.
        /// </summary>
        public int Width
        {
            get { return(m_Position.Width); }
            // This writes only the live position. If the start and target widths match, Update
            // never rewrites it, so the value lasts until Reset.
            set { m_Position.Width = value; }
        }

        /// <summary>
        /// Gets the Height of the frame position.
        /// </summary>
        public int Height
        {
            get { return(m_Position.Height); }
            set { m_Position.Height = value; }
        }

        /// <summary>
        /// Gets the scaled Height of the frame position.
        /// </summary>
        public float ScaleHeight
        {
            get { return (m_Position.Height * m_fYScale); }
        }

        /// <summary>
        /// Gets the scaled Width of the frame position.
        /// </summary>
        public float ScaleWidth
        {
            get { return (m_Position.Width * m_fXScale); }
        }

        /// <summary>
        /// Gets or sets the Number of seconds the frame has been alive for.
        /// </summary>
        public float Seconds
        {
            get { return m_Seconds; }
            // A value past DisplaySeconds is clamped back on the next Update. Until then
            // SecondsLeft is negative.
            set { m_Seconds = value; }
        }

        /// <summary>
        /// Gets the Seconds until the frame ends.
        /// </summary>
        public float SecondsLeft
        {
            get { return m_DisplaySeconds - m_Seconds; }
        }

        /// <summary>
        /// Gets the Texture Animatino used on this frame.
        /// </summary>
        public string TextureAnimation
        {
            get { return m_TextureAnimation; }
        }

        /// <summary>
        /// Gets or sets the color of the texture.
        /// </summary>
        public Color Color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        /// <summary>
        /// Gets the Scaled X position.
        /// </summary>
        public float ScaleX
        {
            get { return (m_Position.X * m_fXScale); }
        }

        /// <summary>
        /// Gets the Scaled Y position.
        /// </summary>
        public float ScaleY
        {
            get { return (m_Position.Y * m_fYScale); }
        }

        /// <summary>
        /// Gets the Scaled Position.
        /// </summary>
        public Rectangle ScalePosition
        {
            get
            {
                // Each component is scaled and then truncated on its own. For example, X 15 with
                // XScale 1.5 gives 22.
                return (new Rectangle((int)(m_Position.X * m_fXScale), (int)(m_Position.Y * m_fYScale),
                    (int)(m_Position.Width * m_fXScale), (int)(m_Position.Height * m_fYScale)));
            }
        }

        /// <summary>
        /// Gets the center of the frame;
        /// </summary>
        public Vector2 Center
        {
            get { return m_Center; }
        }

        /// <summary>
        /// Gets the animation in use.
        /// </summary>
        public string Animation
        {
            get
            {
                return (m_TextureAnimation);
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Construct the AnimationFrame from Xml.
        /// </summary>
        /// <param name="g">The parent GcBaseGame.</param>
        /// <param name="e">The xml element.</param>
        public AnimationFrame(GcBaseGame g, XmlElement e)
		{
            // XScale and YScale are copied once here, so later changes to the game's scale do not
            // reach this frame.
            Game = g;
            m_fXScale = g.XScale;
            m_fYScale = g.YScale;

            // A sound object is created for every frame, whether or not the soundCue attribute is
            // present.
            m_Sound = new GCSound(g.Game, e.GetAttribute("soundCue"));

            if (e.HasAttribute("seconds"))
            {
                // The invariant culture makes "0.5" parse the same on every locale. A malformed
                // value throws FormatException.
                m_DisplaySeconds = (float) Convert.ToDouble(e.GetAttribute("seconds"), CultureInfo.InvariantCulture);
            }
            else
            {
                // A frame without a seconds attribute lasts one second.
                m_DisplaySeconds = 1;
            }

            if (e.HasAttribute("texAnim"))
            {
                m_TextureAnimation = e.GetAttribute("texAnim");
            }

            XmlElement color;

            color = (XmlElement)e.SelectSingleNode("color");
            if (color != null)
            {
                m_Color  = FWHelper.ColorFromXml(color);
            }

            XmlElement startPos;
            XmlElement targetPos;

            startPos = (XmlElement)e.SelectSingleNode("startPosition");
            if (startPos != null)
            {
                m_StartPosition = FWHelper.RectFromXml(startPos);
                // The live position starts at the start rectangle, so Position is valid before the
                // first Update.
                m_Position = m_StartPosition;

                if (startPos.HasAttribute("rot"))
                {
                    // Without a rot attribute the start rotation stays 0.
                    m_StartRotation = (float) FWHelper.AlgebraValue(startPos.GetAttribute("rot"));
                    m_Rotation = m_StartRotation;
                }
            }
            else
            {
                // This fallback rectangle is used when startPosition is absent. Rotation then
                // stays 0.
                m_StartPosition = new Rectangle(0, 0, 100, 100);
                m_Position = m_StartPosition;
            }

            targetPos = (XmlElement)e.SelectSingleNode("targetPosition");

            if (targetPos != null)
            {
                m_TargetPoition = FWHelper.RectFromXml(targetPos);
                // TARGETPOS is also the enum's default value, so the type is TARGETPOS in both
                // branches.
                m_AnimationType = eAnimationType.TARGETPOS;

                if (targetPos.HasAttribute("rot"))
                {
                    // Without a rot attribute the target rotation stays 0, so a nonzero start
                    // rotation turns back to 0 over the frame.
                    m_TargetRotation = (float)FWHelper.AlgebraValue(targetPos.GetAttribute("rot"));
                }
            }
            else
            {
                // With the target equal to the start, every per-component check in Update fails
                // and the position never moves. Rotation still goes from StartRotation to 0.
                m_TargetPoition = m_StartPosition;
            }

            XmlElement xeSource;

            xeSource = (XmlElement)e.SelectSingleNode("source1");
            if (xeSource != null)
            {
                m_SourceRect1 = FWHelper.RectFromXml(xeSource);
            }

            xeSource = (XmlElement)e.SelectSingleNode("source2");
            if (xeSource != null)
            {
                m_SourceRect2 = FWHelper.RectFromXml(xeSource);
            }


            // Center starts at half the start size. Update recomputes it as the size changes.
            m_Center = new Vector2(Width / 2.0f, Height / 2.0f);

            return;
		}
        #endregion

        #region Runtime
        /// <summary>
        /// Reset the frame to it's beginning.
        /// </summary>
        public void Reset()
        {
            // Zeroing Seconds makes the next Update replay the sound when AutoPlaySound is set.
            // FramePercent and Center keep their old values until that Update.
            m_Seconds = 0;
            m_Position.X = m_StartPosition.X;
            m_Position.Y = m_StartPosition.Y;
            m_Position.Width = m_StartPosition.Width;
            m_Position.Height = m_StartPosition.Height;
            m_Rotation = m_StartRotation;
        }

        /// <summary>
        /// Play the sound of the animationFrame.
        /// </summary>
        public void PlaySound()
        {
            m_Sound.Play();
        }

        /// <summary>
        /// Update the class, check end seconds, do calculations.
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        public void Update(GameTime gameTime)
        {
            // The sound fires only while Seconds is exactly 0, which is the first Update after
            // construction or Reset. A zero elapsed time leaves Seconds at 0, so the check passes
            // again on the next Update.
            if (AutoPlaySound && m_Seconds == 0)
            {
                PlaySound();
            }

            m_Seconds += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The clamp keeps FramePercent at most 1, so interpolation stops at the target instead
            // of overshooting.
            if (m_Seconds > m_DisplaySeconds)
            {
                Seconds = m_DisplaySeconds;
            }
            // For example, DisplaySeconds 2 and Seconds 0.5 give 0.25. A zero or negative duration
            // jumps straight to 1.
            m_FramePercent = m_DisplaySeconds > 0 ? m_Seconds / m_DisplaySeconds : 1.0f;


            if (m_StartRotation != m_TargetRotation)
            {
                // This is linear in degrees: from 0 to 90 at 0.25 gives 22.5.
                m_Rotation = m_StartRotation + m_FramePercent * (m_TargetRotation - m_StartRotation);
            }

            switch (m_AnimationType)
            {
                case eAnimationType.TARGETPOS:
                    // Each component is written only when its start and target differ. A component
                    // that is equal at both ends keeps its current value, including one set
                    // through Width or Height.
                    if (m_StartPosition.X != m_TargetPoition.X)
                    {
                        // Both terms truncate separately: start 10 and target 25 at 0.5 give 5 +
                        // 12 = 17, not 17.5. At 1.0 the result is exactly the target.
                        m_Position.X = (int)(m_StartPosition.X * (1.0f - m_FramePercent))
                            + (int)(m_TargetPoition.X * m_FramePercent);
                    }

                    if (m_StartPosition.Y != m_TargetPoition.Y)
                    {
                        m_Position.Y = (int)(m_StartPosition.Y * (1.0f - m_FramePercent))
                            + (int)(m_TargetPoition.Y * m_FramePercent);
                    }

                    if (m_StartPosition.Width != m_TargetPoition.Width)
                    {
                        m_Position.Width = (int)(m_StartPosition.Width * (1.0f - m_FramePercent))
                            + (int)(m_TargetPoition.Width * m_FramePercent);
                    }

                    if (m_StartPosition.Height != m_TargetPoition.Height)
                    {
                        m_Position.Height = (int)(m_StartPosition.Height * (1.0f - m_FramePercent))
                            + (int)(m_TargetPoition.Height * m_FramePercent);
                    }


                    // Center tracks half of the interpolated Width and Height.
                    m_Center.X = Width / 2.0f;
                    m_Center.Y = Height / 2.0f;
                    break;
                case eAnimationType.VELOCITY:
                    break;
            }

            return;
        }
        #endregion
	}
}
