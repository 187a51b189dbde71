using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYNORIA
{
    /// <summary>
    /// Particles may change over time.  This basically will consist of a lot of lists of particle events that change the particle
    /// over time.
    /// </summary>
    public class FWParticle
    {

        public float m_xSizeStep;         //!< how the sizes change
        public float m_ySizeStep;         //!< how the sizes change
        public float m_SizeTime;             //!< this keeps track of the time since the size changed
        public int m_SizeIndex;             //!< the iterator inside the list so that we can O(1) do updates instead of O(n)
        public float m_SizeNextTime;         //!< the next time a size change happens
        public float m_ColorTime;            //!< this keeps track of the time since the color changed
        public int m_ColorIndex;            //!< the iterator inside the list so that we can O(1) do updates instead of O(n)
        public float m_ColorNextTime;        //!< the next time a color change happens
        public float m_VelocityTime;         //!< this keeps track of the time since the velocity changed
        public int m_VelocityIndex;         //!< the iterator into the list of velocity changes
        public float m_VelocityNextTime;     //!< the time when the next velocity change happens
        public float m_RotationStep;      //!< how the particle is rotated
        public float m_Rotation;             //!< the current rotation of the particle in degrees
        public float m_RotationTime;         //!< this keeps track of the time since the rotation changed
        public int m_RotationIndex;         //!< the list iterator which makes the O(n) the same as O(1)
        public float m_RotationNextTime;     //!< the next time a rotation change happens
        public float m_fAge;                //!< how long the particle has been alive
        public float m_fElapsedTime;

        public Color Color { get { return new Color(m_Color); } }
        /// <summary>
        /// A particle is dead once its age reaches its lifetime. With the default 1.0 it lives for
        /// one second of game time.
        /// </summary>
        public bool IsAlive { get { return m_fAge < m_fLifeTime; } } 
        public Vector2 Position { get { return m_Position; } set { m_Position = value; } }
        public Rectangle Destination
        {
            // The casts truncate, so a 31.9 pixel size draws 31 wide and a position of 10.7 starts
            // at 10.
            get { return new Rectangle((int)Position.X, (int)Position.Y, (int)m_xSize, (int)m_ySize); }
        }
        public Vector2 Center { get { return new Vector2(m_xSize / 2.0f, m_ySize / 2.0f); } }
        public float RotationRAD { get { return MathHelper.ToRadians(m_Rotation); } }

        public float m_xSize = 32;       //!< x size of the particle in pixels
        public float m_ySize = 32;       //!< y size of the particle in pixels
        public Vector4 m_ColorStep = Vector4.Zero;      //!< the color rate of change r/s
        public Vector4 m_Color = Vector4.Zero;          //!< holds the current particle color level

        public Vector2 m_VelocityStep = Vector2.Zero;   //!< pixels/second
        public Vector2 m_Velocity = Vector2.Zero;       //!< pixels/second
        public float m_fLifeTime = 1.0f;                //!< the particles life time 
        public Vector2 m_Position = Vector2.Zero;       //!< the particle position on the screen

        private static int m_iCounter;
        private int m_iIndex;

        public FWParticle()
        {
            // Each new particle takes the next counter value, so the first one created gets 1.
            m_iIndex = ++m_iCounter;
        }
        public void Update(GameTime gameTime)
        {
            m_fElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            m_fAge += m_fElapsedTime;

            m_ColorTime += m_fElapsedTime;
            m_SizeTime += m_fElapsedTime;
            m_VelocityTime += m_fElapsedTime;
            m_RotationTime += m_fElapsedTime;

            // Steps are per-second rates scaled by the frame time. An alpha step of 2.0 over a
            // 0.016 s frame adds 0.032.
            m_Color += m_ColorStep * m_fElapsedTime;
            m_xSize += m_xSizeStep * m_fElapsedTime;
            m_ySize += m_ySizeStep * m_fElapsedTime;
            m_Velocity += m_VelocityStep * m_fElapsedTime;

            m_Rotation += m_RotationStep*m_fElapsedTime;
            // Only one full turn is removed per frame. A rotation of 350 plus a 20 degree step
            // gives 10.
            if (m_Rotation >= 360.0f)
                m_Rotation -= 360.0f;
            else if (m_Rotation <= -360.0f)
                m_Rotation += 360.0f;

            // Position moves with the velocity already changed this frame, so a velocity step
            // affects position in the same update.
            m_Position += m_Velocity * m_fElapsedTime;
        }
        public void Reset()
        {
            // Lifetime and position are left alone here. InitParticle sets them right after Reset.
            m_fAge = 0;
            m_Color = Vector4.Zero;
            m_xSize = 32;
            m_ySize = 32;
            m_Velocity = Vector2.Zero;
            m_Rotation = 0;
            
            m_ColorTime = 0.0f;         //!< when was the last color change
            m_SizeTime = 0.0f;             //!< when was the last size change
            m_VelocityTime = 0.0f;         //!< when was the last velocity change
            m_RotationTime = 0.0f;         //!< when was the last rotation time

            m_ColorIndex = 0;
            m_SizeIndex = 0;
            m_VelocityIndex = 0;
            m_RotationIndex = 0;

            m_ColorStep = Vector4.Zero;
            m_xSizeStep = 0f;
            m_ySizeStep = 0.0f;
            m_VelocityStep = Vector2.Zero;
            m_RotationStep = 0.0f;

            // Next times of zero make the first UpdateParticle call treat event 0 of each track as
            // due.
            m_ColorNextTime = 0f;
            m_SizeNextTime = 0f;
            m_VelocityNextTime = 0f;
            m_RotationNextTime = 0.0f;
        }
    }
}
