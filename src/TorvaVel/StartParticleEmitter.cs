/*
 * Implements a timed command, parsed from a particleStart XML element, that recolours, moves and
 * enables a named particle emitter. The constructor gets the system-variable and particle-system
 * services from Game.Services and requires startTime and name, throwing if either is missing.
 * Optional color and position child elements are recorded with flags that HasColor and HasPosition
 * expose. The class does not compare times itself: a caller reads Seconds, calls Execute, checks
 * Executed to fire it once, and calls Reset to rearm it.
 */
using System;
using System.Globalization;

using Microsoft.Xna.Framework;

using System.Xml;
using CYNORIA;

namespace TorvaVel
{
    public class StartParticleEmitter
    {
        protected IFWParticleSystem m_Particle;

        protected string m_sEmitterName = "";

        /// <summary>
        /// True only when a color child was present; Execute applies m_vColor only then.
        /// </summary>
        protected bool m_bColor;
        protected Vector4 m_vColor = Vector4.Zero;

        public bool HasColor
        {
            get { return m_bColor; }
        }

        /// <summary>
        /// True only when a position child was present; then both coordinates below are set.
        /// </summary>
        protected bool m_bPosition;
        /// <summary>
        /// Each coordinate is either a system variable or a literal wrapped in FWVarType; its float
        /// value is read in Execute, not at parse time.
        /// </summary>
        protected FWVarType m_xPosition;
        protected FWVarType m_yPosition;

        public bool HasPosition
        {
            get { return m_bPosition; }
        }

        protected bool m_bExecuted;

        public bool Executed
        {
            get { return m_bExecuted; }
        }
        public void Reset()
        {
            m_bExecuted = false;
        }

        protected float m_fSeconds;
        public float Seconds
        {
            get { return m_fSeconds; }
        }

        public StartParticleEmitter( Game game, XmlElement xml )
        {
            IFWSystemVariables sysVars = (IFWSystemVariables)game.Services.GetService(typeof(IFWSystemVariables));

            m_Particle = (IFWParticleSystem)game.Services.GetService(typeof(IFWParticleSystem));

            // Get the time that we are to start
            if (!xml.HasAttribute("startTime"))
            {
                Exception e = new Exception("Missing 'startTime' from <particleStart>.");
                FWDebug.Error(e);

                throw e;
            }

            // Parsed with the invariant culture, so "1.5" means one and a half seconds whatever
            // the machine's locale.
            m_fSeconds = (float)Convert.ToDouble(xml.GetAttribute("startTime"), CultureInfo.InvariantCulture);

            // See which emitter to start
            if (!xml.HasAttribute("name"))
            {
                Exception e = new Exception("Missing 'name' from <particleStart>.");
                FWDebug.Error(e);

                throw e;
            }

            m_sEmitterName = xml.GetAttribute("name");

            // Get the color if specified
            XmlElement xmlColor = (XmlElement)xml.SelectSingleNode("color");

            if (xmlColor != null)
            {
                m_bColor = true;
                m_vColor = FWHelper.VectorColorFromXml(xmlColor);
            }

            // Get the position if specified
            XmlElement xmlPosition = (XmlElement)xml.SelectSingleNode("position");

            if (xmlPosition != null)
            {
                m_bPosition = true;
                // Both coordinates come from one attribute, also named position, on the position
                // element; parameters 1 and 2 are x and y.
                string xPos = FWHelper.ParameterFromString(1, xmlPosition.GetAttribute("position"));

                // A name known to the system variables binds to that variable; anything else is
                // treated as a literal value.
                if (sysVars.IsVar(xPos))
                {
                    m_xPosition = sysVars.GetVar(xPos);
                }
                else
                {
                    m_xPosition = new FWVarType(xPos);
                }

                string yPos = FWHelper.ParameterFromString(2, xmlPosition.GetAttribute("position"));

                if (sysVars.IsVar(yPos))
                {
                    m_yPosition = sysVars.GetVar(yPos);
                }
                else
                {
                    m_yPosition = new FWVarType(yPos);
                }
            }

        }

        public void Execute()
        {
            // Marked executed before the lookup, so an emitter that is not found is not retried
            // until Reset is called.
            m_bExecuted = true;

            FWParticleEmitter pe = m_Particle.GetEmitter(m_sEmitterName);

            if (pe != null)
            {
                if (m_bColor)
                {
                    pe.SetColor(m_vColor);
                }

                if (m_bPosition)
                {
                    // The coordinates are read at this moment, so a variable-backed position uses
                    // whatever value it holds when the emitter starts.
                    pe.SetPosition(m_xPosition.GetFloat, m_yPosition.GetFloat);
                }

                // Enabled only after colour and position have been applied, so the emitter starts
                // with the new settings.
                m_Particle.EnableEmitter(m_sEmitterName);
            }
        }
    }
}
