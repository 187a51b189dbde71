using System;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Module:		FWParticleEvents.cs
/// Purpose:    Particle events that determine the particles appearance at certain times
/// </summary>
namespace CYNORIA
{
    /// <summary>
    /// Base class for all the particle event types
    /// </summary>
    public class FWParticleEvent
    {
        /// <summary>
        /// Types of events
        /// </summary>
        public const string P_COLOR = "color";          //!< change the color of the particle
        public const string P_SIZE = "size";            //!< change the size of the particle
        public const string P_VELOCITY = "velocity";    //!< changet the velocity of the particle
        public const string P_ROTATION = "rotation";    //!< change the rotation of the particle, also change the rotation speed

        /// <summary>
        /// Types of transitions
        /// </summary>
        public const string T_END = "end";              //!< At the end change to a value
        public const string TT_SET = "set";             //! Change the value immediately
        public const string TT_FADE = "fade";           //! Change the value over time

        /// <summary>
        /// States for a particle event.  States are faster to evaluate than attributes.
        /// </summary>
        public enum TransType { SET, FADE };                //!< How the particle changes to the new value
        /// <summary>
        /// UpdateParticle sets this to the gap since the previous event, and subclasses use it as
        /// the divisor for FADE steps.
        /// </summary>
        public float m_fFadeTime;                           //!< How long (in seconds) it takes the particle to fade to the new value
        public float EventTime { get { return m_EventTime.GetFloat; } }             //!< How long the particle must live before it changes
        public float ResetTime 
        { 
            get { return m_fResetTime.GetFloat; } 
            set { m_fResetTime.Set(value); } 
        }       //!< how long the particle waits to recycle after it's life goes to zero
        /// <summary>
        /// A negative reset time, the default -1, means the event never sends its track back in
        /// time.
        /// </summary>
        public bool IsResetTime { get { return m_fResetTime.GetFloat >= 0.0f; } }   //!< Is the reset time set?
        public bool IsSetType { get { return m_TransType == TransType.SET; } }  //!< Is the transition type 'set'?

        protected string m_sProperty = "abstract";                          //!< What property of the particles that this event changes
        protected FWVarType m_EventTime = new FWVarType();                  //!< When the event happens
        protected FWVarType m_fResetTime = new FWVarType(-1.0f);            //!< How long the particle waits to resurrect itself when empty
        protected TransType m_TransType = TransType.FADE;                   //!< type of transition
        protected bool m_bEnd = false;                                      //!< is it an 'end' event?

        /// <summary>
        /// Constructor - set up the base event class
        /// </summary>
        /// <param name="xml">The xml element that has the event information</param>
        public FWParticleEvent(XmlElement xml)
        {
            // Every event needs a time. The value 'end' is accepted in place of a number and is
            // resolved to the particle's lifetime in Recalculate.
            if (!xml.HasAttribute("time"))
                throw new Exception("Missing 'time' attribute from <event>.");

            switch (xml.GetAttribute("type"))
            {
                case TT_SET: m_TransType = TransType.SET; m_fFadeTime = 0.0f; break;
            }
            switch (xml.GetAttribute("time"))
            {
                // Only the exact text "0.0" forces a SET transition here. A time written as "0"
                // goes to the default branch and keeps the type given by the 'type' attribute.
                case "0.0": m_TransType = TransType.SET; m_fFadeTime = 0.0f; break;
                case T_END: m_bEnd = true; break;
                default: m_EventTime.Set(xml.GetAttribute("time")); break;
            }
            // Without a resetTime attribute the -1 default stays, so IsResetTime is false.
            if(xml.HasAttribute("resetTime"))
                m_fResetTime = new FWVarType(xml.GetAttribute("resetTime"));
        }

        /// <summary>
        /// Recalculate reset time
        /// </summary>
        /// <param name="part">A particle</param>
        public virtual void Recalculate(FWParticle part)
        {
            // One event object serves every particle of a script, so Recalculate overwrites the
            // values left by the previous particle. Execute has to follow for the same particle
            // before another one is recalculated.
            m_fResetTime.ReCalculate();
            // An 'end' event reads the particle's lifetime, so the lifetime must already be set on
            // the particle before this runs.
            if (m_bEnd == true)
                m_EventTime.Set(part.m_fLifeTime);
            else
                m_EventTime.ReCalculate();
        }
        /// <summary>
        /// Change the particle so that it's current properties change to the new value
        /// </summary>
        /// <param name="part">The particle to change</param>
        public virtual void Execute(FWParticle part)
        {
            // Subclasses divide by the fade time. A zero or negative gap, such as two events at
            // the same time, becomes a one second fade instead of an infinite step.
            if (m_fFadeTime <= 0.0f)
                m_fFadeTime = 1.0f;
        }
    }
    /// <summary>
    /// Handle any change to the particle color
    /// </summary>
    public class FWColorEvent : FWParticleEvent
    {
        /// <summary>
        /// Set or get the color of this event
        /// </summary>
        public Vector4 Color
        {
            get { return new Vector4(m_Red.GetFloat, m_Green.GetFloat, m_Blue.GetFloat, m_Alpha.GetFloat); }
            // Values given here are used as they are, already in 0.0 - 1.0, and the event becomes
            // SET so Execute copies them straight onto the particle.
            set { m_Red.Set(value.X); m_Green.Set(value.Y); m_Blue.Set(value.Z); m_Alpha.Set(value.W); m_TransType = TransType.SET; }
        }
        public FWVarType m_Red = new FWVarType();   //!< red color, 0.0 - 1.0
        public FWVarType m_Green = new FWVarType(); //!< green color, 0.0 - 1.0
        public FWVarType m_Blue = new FWVarType();  //!< blue color, 0.0 - 1.0
        public FWVarType m_Alpha = new FWVarType(); //!< alpha or transparency level, 0.0 - 1.0

        public FWColorEvent(XmlElement xml)
            : base(xml)
        {
            m_sProperty = P_COLOR;
            if (xml.HasAttribute("red"))
            {
                m_Red.Set(xml.GetAttribute("red"));
                // The file gives 0 - 255, so 255 becomes 1.0 and 128 about 0.502.
                m_Red.Divide(255.0f);
            }
            if (xml.HasAttribute("green"))
            {
                m_Green.Set(xml.GetAttribute("green"));
                m_Green.Divide(255.0f);
            }
            if (xml.HasAttribute("blue"))
            {
                m_Blue.Set(xml.GetAttribute("blue"));
                m_Blue.Divide(255.0f);
            }
            if (xml.HasAttribute("alpha"))
            {
                m_Alpha.Set(xml.GetAttribute("alpha"));
                m_Alpha.Divide(255.0f);
            }
        }
        /// <summary>
        /// Recalculate varying color attributes
        /// </summary>
        /// <param name="part"></param>
        public override void Recalculate(FWParticle part) 
        {
            base.Recalculate(part);
            m_Red.ReCalculate();
            m_Green.ReCalculate();
            m_Blue.ReCalculate();
            m_Alpha.ReCalculate();
        }
        /// <summary>
        /// Change the particle color
        /// </summary>
        /// <param name="part"></param>
        public override void Execute(FWParticle part)
        {
            base.Execute(part);
            if (IsSetType)
            {
                // Components the file leaves out are not numbers, and the particle keeps its
                // current value for them.
                if (m_Red.IsNumber) part.m_Color.X = m_Red.GetFloat;
                if (m_Green.IsNumber) part.m_Color.Y = m_Green.GetFloat;
                if (m_Blue.IsNumber) part.m_Color.Z = m_Blue.GetFloat;
                if (m_Alpha.IsNumber) part.m_Color.W = m_Alpha.GetFloat;
            }
            else
            {
                // The step is a per-second rate that reaches the target when the fade time is up.
                // Alpha going from 0 to 1 over 0.5 s gives 2.0 per second. Components left out
                // keep their previous step.
                if (m_Red.IsNumber) part.m_ColorStep.X = (m_Red.GetFloat - part.m_Color.X) / m_fFadeTime;
                if (m_Green.IsNumber) part.m_ColorStep.Y = (m_Green.GetFloat - part.m_Color.Y) / m_fFadeTime;
                if (m_Blue.IsNumber) part.m_ColorStep.Z = (m_Blue.GetFloat - part.m_Color.Z) / m_fFadeTime;
                if (m_Alpha.IsNumber) part.m_ColorStep.W = (m_Alpha.GetFloat - part.m_Color.W) / m_fFadeTime;
            }
        }
    }
    /// <summary>
    /// Event to handle any change to the particle velocity
    /// </summary>
    public class FWVelocityEvent : FWParticleEvent
    {
        /// <summary>
        /// Return the velocity that this event generates
        /// </summary>
        public Vector2 Velocity { get { return new Vector2(m_X.GetFloat, m_Y.GetFloat); } }

        public FWVarType m_X = new FWVarType();             //!< x component of velocity in pixels/second
        public FWVarType m_Y = new FWVarType();             //!< y component of the velocity in pixels/second
        public FWVarType m_MaxSpeed = new FWVarType();      //!< A limit on the magnitude of the particle speed
        public FWVarType m_MinSpeed = new FWVarType();      //!< A bottom limit on the particle speed
        public Vector2 m_Vector = Vector2.Zero;             //!< An intermediate for limiting speed to max or min
        protected Vector2 m_vTempVel = Vector2.Zero;        //!< Recalculate and limit velocity

        public FWVelocityEvent(XmlElement xml)
            : base(xml)
        {
            m_sProperty = P_VELOCITY;
            if (xml.HasAttribute("x"))
                m_X.Set(xml.GetAttribute("x"));
            if (xml.HasAttribute("y"))
                m_Y.Set(xml.GetAttribute("y"));
            if (xml.HasAttribute("minSpeed"))
                m_MinSpeed.Set(xml.GetAttribute("minSpeed"));
            if (xml.HasAttribute("maxSpeed"))
                m_MaxSpeed.Set(xml.GetAttribute("maxSpeed"));
        }
        /// <summary>
        /// Recalculate the velocity for this event, limit to max or min
        /// </summary>
        /// <param name="part"></param>
        public override void Recalculate(FWParticle part)
        {
            base.Recalculate(part);
            m_X.ReCalculate();
            m_Y.ReCalculate();
            m_MaxSpeed.ReCalculate();
            m_MinSpeed.ReCalculate();

            m_Vector.X = m_X.GetFloat;
            m_Vector.Y = m_Y.GetFloat;
            // Max speed is checked first, so when both limits apply the max wins. A vector (30,
            // 40) of length 50 with maxSpeed 25 becomes (15, 20).
            if (m_MaxSpeed.IsNumber && m_Vector.Length() > m_MaxSpeed.GetFloat)
            {
                m_Vector.Normalize();
                m_Vector.X = m_MaxSpeed.GetFloat * m_Vector.X;
                m_Vector.Y = m_MaxSpeed.GetFloat * m_Vector.Y;
            }
            else if (m_MinSpeed.IsNumber && m_Vector.Length() < m_MinSpeed.GetFloat)
            {
                // Scaling up keeps the direction, so (3, 4) with minSpeed 10 becomes (6, 8).
                m_Vector.Normalize();
                m_Vector.X = m_MinSpeed.GetFloat * m_Vector.X;
                m_Vector.Y = m_MinSpeed.GetFloat * m_Vector.Y;
            }
        }
        /// <summary>
        /// Change the particle velocity
        /// </summary>
        /// <param name="part"></param>
        public override void Execute(FWParticle part)
        {
            base.Execute(part);
            if (IsSetType)
            {
                // Execute reads the limited m_Vector, not m_X and m_Y. Recalculate has to run
                // first for the values to belong to this particle.
                if (m_X.IsNumber) part.m_Velocity.X = m_Vector.X;
                if (m_Y.IsNumber) part.m_Velocity.Y = m_Vector.Y;
            }
            else
            {
                if (m_X.IsNumber) part.m_VelocityStep.X = (m_Vector.X - part.m_Velocity.X) / m_fFadeTime;
                if (m_Y.IsNumber) part.m_VelocityStep.Y = (m_Vector.Y - part.m_Velocity.Y) / m_fFadeTime;
            }
        }
    }
    /// <summary>
    /// Handle changes to the particle size
    /// </summary>
    public class FWSizeEvent : FWParticleEvent
    {
        /// <summary>
        /// Return the x and y sizes
        /// </summary>
        public float SizeX { get { return m_xSize.GetFloat; } }
        public float SizeY { get { return m_ySize.GetFloat; } }

        public FWVarType m_xSize = new FWVarType();     //!< size along x axis, in pixels
        public FWVarType m_ySize = new FWVarType();     //!< size alone y axis, in pixels

        public FWSizeEvent(XmlElement xml) : base(xml) 
        {
            m_sProperty = P_SIZE;
            // A single 'size' value sets both axes, and sizeX and sizeY are then ignored.
            if (xml.HasAttribute(P_SIZE))
            {
                m_xSize.Set(xml.GetAttribute(P_SIZE));
                m_ySize.Set(xml.GetAttribute(P_SIZE));
            }
            else
            {
                if (xml.HasAttribute("sizeX"))
                    m_xSize.Set(xml.GetAttribute("sizeX"));
                if (xml.HasAttribute("sizeY"))
                    m_ySize.Set(xml.GetAttribute("sizeY"));
            }
        }
        public override void Recalculate(FWParticle part)
        {
            base.Recalculate(part);
            m_xSize.ReCalculate();
            m_ySize.ReCalculate();
        }
        public override void Execute(FWParticle part)
        {

            base.Execute(part);
            if (IsSetType)
            {
                if (m_xSize.IsNumber) part.m_xSize = m_xSize.GetFloat;
                if (m_ySize.IsNumber) part.m_ySize = m_ySize.GetFloat;
            }
            else
            {
                // Unlike color and velocity, an axis without a number gets a zero step, which
                // stops any fade still running on that axis.
                part.m_xSizeStep = m_xSize.IsNumber ? (m_xSize.GetFloat - part.m_xSize) / m_fFadeTime : 0.0f;
                part.m_ySizeStep = m_ySize.IsNumber ? (m_ySize.GetFloat - part.m_ySize) / m_fFadeTime : 0.0f;
            }
        }
    }
    /// <summary>
    /// Handle changes to the particle rotation
    /// Note that there are two very different types of rotation changes.
    /// One is rotation speed in degrees/second and the other is final rotation.
    /// </summary>
    public class FWRotationEvent : FWParticleEvent
    {
        /// <summary>
        /// This is set only when the event came from 'rotSpeed'. UpdateParticle keeps the spin
        /// going after a last event of this kind.
        /// </summary>
        public bool m_bIsRotSpeed;
        public bool IsRotSpeed { get { return m_bIsRotSpeed; } } //!< Is the change to the particle rotation speed?

        public FWVarType m_Rot = new FWVarType();            //!< Final rotation, in degrees
        public FWVarType m_RotSpeed = new FWVarType();       //!< Speed of rotation in degrees/sec

        public FWRotationEvent(XmlElement xml) : base(xml) 
        {
            m_sProperty = P_ROTATION;
            // A 'rotation' value takes precedence, and 'rotSpeed' is read only when 'rotation' is
            // absent.
            if (xml.HasAttribute(P_ROTATION))
                m_Rot.Set(xml.GetAttribute(P_ROTATION));
            else if (xml.HasAttribute("rotSpeed"))
            {
                m_RotSpeed.Set(xml.GetAttribute("rotSpeed"));
                // A spin speed is always applied at once, so the event is forced to SET.
                m_TransType = TransType.SET;
                m_bIsRotSpeed = true;
            }
        }
        public override void Recalculate(FWParticle part)
        {
            base.Recalculate(part);
            m_Rot.ReCalculate();
            m_RotSpeed.ReCalculate();
        }
        public override void Execute(FWParticle part)
        {
            base.Execute(part);
            // FADE turns toward the target angle. Going from 0 to 90 degrees over 3 s gives a step
            // of 30 degrees per second.
            if (IsSetType)
            {
                // A fixed angle stops the spin. Otherwise the event's rotSpeed becomes the new
                // step in degrees per second.
                if (m_Rot.IsNumber)
                {
                    part.m_Rotation = m_Rot.GetFloat;
                    part.m_RotationStep = 0.0f;
                }
                else
                    part.m_RotationStep = m_RotSpeed.GetFloat;
            }
            else
                part.m_RotationStep = (m_Rot.GetFloat - part.m_Rotation) / m_fFadeTime;
        }
    }

}
