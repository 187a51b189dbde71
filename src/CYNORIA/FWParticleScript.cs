using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace CYNORIA
{
	/// <summary>
	/// Loads one particle system from xml and owns its particles. Each property keeps its own list
	/// of events, and every particle walks through those lists independently.
	/// </summary>
	public class FWParticleScript
	{

		public string Name
		{
			get { return m_sName; }
		}
		protected string m_sName = "";

		/////////////////////////////////////////////////////////////////////////
		// Constants

		#region [  FILE CONSTANTS  ]
		public const string POSITION				= "position";
		public const string POSITIONX				= "positionX";
		public const string POSITIONY				= "positionY";
		public const string EMITRADIUS				= "emitRadius";
		public const string EMITRATE				= "particleEmitRate";
		public const string PARTICLELIFE			= "particleLife";
		public const string TEXTURE					= "texture";
		public const string MAXPARTICLES			= "maxParticles";

		public const string PROPNAME				= "name";

		public const string REEMIT					= "reEmit";

		public const string GRAVITY					= "gravity";

		public const string ONEPOS					= "onePos";
		#endregion

		/////////////////////////////////////////////////////////////////////////
		// Variables from xml.
		#region [  XML VARIABLES  ]

		protected bool m_bEnabled;
		public bool Enabled
		{
			get { return m_bEnabled; }
			set { m_bEnabled = value; }
		}

		/// <summary>
		/// Gravity is recalculated for every particle on every frame, so a varying value can differ
		/// between particles.
		/// </summary>
		protected FWVarType	m_xGravity		= new FWVarType(0);
		protected FWVarType	m_yGravity		= new FWVarType(0);

		protected FWVarType	m_xPosition		= new FWVarType(0);
		protected FWVarType	m_yPosition		= new FWVarType(0);

		protected FWVarType	m_xEmitRadius	= new FWVarType();
		protected FWVarType	m_yEmitRadius	= new FWVarType();

		protected FWVarType	m_EmitRate		= new FWVarType();
		public float EmitRate
		{
			get { return m_EmitRate.GetFloat; }
		}

		/// <summary>
		/// Caps the particle list. Without an emit rate this is also the number requested per
		/// frame.
		/// </summary>
		protected int		m_iMaxParticles	= 100;
		public int MaxParticles
		{
			get { return m_iMaxParticles; }
		}

		protected FWVarType	m_ParticleLife	= new FWVarType(1.0f);

		/// <summary>
		/// Any value above zero lets dead particles be reused. With zero the system ends once they
		/// have all died.
		/// </summary>
		protected int		m_ReEmit		= 1;

		#endregion
		
		/////////////////////////////////////////////////////////////////////////
		// Property objects.
		#region [  PROPERTY OBJECTS  ]
		
		protected System.Collections.Generic.List<FWColorEvent>		m_lColor;
		protected System.Collections.Generic.List<FWSizeEvent>		m_lSize;
		protected System.Collections.Generic.List<FWVelocityEvent>	m_lVelocity;
		protected System.Collections.Generic.List<FWRotationEvent>	m_lRotation;

		#endregion

		/////////////////////////////////////////////////////////////////////////
		protected System.Collections.Generic.List<FWParticle> m_Particles;
		protected float m_fExcessParticles = 0.0f;
		protected float m_fElapsedTime = 0.0f;
		protected bool m_bOnePos = false;

		/////////////////////////////////////////////////////////////////////////
		#region [  TEXTURE  ]
		protected CYNORIA.FWTextures.FWTexture m_fwTexture;
		#endregion
		
		/////////////////////////////////////////////////////////////////////////
		// Basic functions.
		#region [  BASIC FUNCTIONS  ]

		public FWParticleScript(Game game, XmlElement xml)
		{

			// Set the name.
			m_sName = xml.GetAttribute(PROPNAME);

			// Set the position.

			// If there is a position keyword try to load it.
			if (xml.HasAttribute(POSITION))
			{
				try
				{
					// Both parts come from the one attribute. If either fails, the position falls
					// back to (100, 100) and loading continues.
					m_xPosition.Set(FWHelper.ParameterFromString(1, xml.GetAttribute(POSITION)));
					m_yPosition.Set(FWHelper.ParameterFromString(2, xml.GetAttribute(POSITION)));
				}
				catch
				{
					FWDebug.Error("Failed to load the \"position\" attribute. " +
						"[" + xml.GetAttribute(POSITION) + "] is not valid.");
			
					// And set a fallback position.
					m_xPosition.Set(100);
					m_yPosition.Set(100);
				}
			}

			// positionX and positionY are applied after 'position', so they override it.
			if (xml.HasAttribute(POSITIONX))
			{
				m_xPosition.Set(xml.GetAttribute(POSITIONX));
			}

			if (xml.HasAttribute(POSITIONY))
			{
				m_yPosition.Set(xml.GetAttribute(POSITIONY));
			}

			if (xml.HasAttribute(ONEPOS))
			{
				// Any value other than "0" turns onePos on.
				if (xml.GetAttribute(ONEPOS) != "0")
				{
					m_bOnePos = true;
				}
				else
				{
					m_bOnePos = false;
				}
			}

			if (xml.HasAttribute(EMITRADIUS))
			{
				m_xEmitRadius.Set(FWHelper.ParameterFromString(1, xml.GetAttribute(EMITRADIUS)));
				m_yEmitRadius.Set(FWHelper.ParameterFromString(2, xml.GetAttribute(EMITRADIUS)));
			}

			if (xml.HasAttribute(EMITRATE))
			{
				m_EmitRate.Set(xml.GetAttribute(EMITRATE));
			}

			if (xml.HasAttribute(REEMIT))
			{
				// Convert.ToInt32 throws on text that is not an integer, which aborts loading the
				// script.
				m_ReEmit = System.Convert.ToInt32(xml.GetAttribute(REEMIT));
			}

			if (xml.HasAttribute(PARTICLELIFE))
			{
				m_ParticleLife.Set(xml.GetAttribute(PARTICLELIFE));
			}

			if (xml.HasAttribute(MAXPARTICLES))
			{
				m_iMaxParticles = System.Convert.ToInt32(xml.GetAttribute(MAXPARTICLES));
			}

			if (xml.HasAttribute(GRAVITY))
			{
				m_xGravity.Set(FWHelper.ParameterFromString(1, xml.GetAttribute(GRAVITY)));
				m_yGravity.Set(FWHelper.ParameterFromString(2, xml.GetAttribute(GRAVITY)));
			}
			
			if (xml.HasAttribute(TEXTURE))
			{
				// The texture is required. Without it the constructor throws before any event is
				// read.
				m_fwTexture = new CYNORIA.FWTextures.FWTexture(game, xml.GetAttribute(TEXTURE));
			}
			else
			{
				FWDebug.Error("Missing the 'texture' attribute for the particle script.");
				throw new System.Exception("Missing \"texture\" attribute.");
			}

			m_lSize = new System.Collections.Generic.List<FWSizeEvent>();
			m_lColor = new System.Collections.Generic.List<FWColorEvent>();
			m_lVelocity = new System.Collections.Generic.List<FWVelocityEvent>();
			m_lRotation = new System.Collections.Generic.List<FWRotationEvent>();

			// GetElementsByTagName searches all descendants, and events are kept in document
			// order. The update code expects each list to be sorted by time. Property names not
			// listed below are skipped.
			System.Xml.XmlNodeList properties = xml.GetElementsByTagName("property");
			foreach (System.Xml.XmlNode anode in properties)
			{
				System.Xml.XmlElement anelement = (System.Xml.XmlElement)anode;

				if (!anelement.HasAttribute("name"))
				{
					Exception error = new Exception("Missing 'name' attribute from <property>.");
					FWDebug.Error(error);
					throw error;
				}

				switch (anelement.GetAttribute("name"))
				{
					case "color":
						System.Xml.XmlNodeList colorevents = anelement.GetElementsByTagName("event");
						foreach (System.Xml.XmlNode acolorevent in colorevents)
						{
							System.Xml.XmlElement aelement = (System.Xml.XmlElement)acolorevent;
							FWColorEvent ce = new FWColorEvent(aelement);
							m_lColor.Add(ce);
						}
						break;

					case "size":
						System.Xml.XmlNodeList sizeevents = anelement.GetElementsByTagName("event");
						foreach (System.Xml.XmlNode asizeevent in sizeevents)
						{
							System.Xml.XmlElement aelement = (System.Xml.XmlElement)asizeevent;
							FWSizeEvent ce = new FWSizeEvent(aelement);
							m_lSize.Add(ce);
						}
						break;

					case "velocity":
						System.Xml.XmlNodeList velocityevents = anelement.GetElementsByTagName("event");
						foreach (System.Xml.XmlNode avelocityevent in velocityevents)
						{
							System.Xml.XmlElement aelement = (System.Xml.XmlElement)avelocityevent;
							FWVelocityEvent ce = new FWVelocityEvent(aelement);
							m_lVelocity.Add(ce);
						}
						break;

					case "rotation":
						System.Xml.XmlNodeList rotationevents = anelement.GetElementsByTagName("event");
						foreach (System.Xml.XmlNode arotationevent in rotationevents)
						{
							System.Xml.XmlElement aelement = (System.Xml.XmlElement)arotationevent;
							FWRotationEvent ce = new FWRotationEvent(aelement);
							m_lRotation.Add(ce);
						}
						break;
				}
			} // foreach (XmlNode anode in properties)

			// Populate empty properties with a defalt event.
			if (m_lColor.Count < 1)
			{
				// Every list gets at least one event because InitParticle and SetColor index
				// element 0 without checking. The default is opaque white, with 255 becoming 1.0.
				System.Xml.XmlDocument doc = new XmlDocument();
				XmlElement e = doc.CreateElement("event");
				e.SetAttribute("time", "0.0");
				e.SetAttribute("type", "set");
				e.SetAttribute("red", "255");
				e.SetAttribute("green", "255");
				e.SetAttribute("blue", "255");
				e.SetAttribute("alpha", "255");
				m_lColor.Add(new FWColorEvent(e));
			}

			if (m_lSize.Count < 1)
			{
				System.Xml.XmlDocument doc = new XmlDocument();
				XmlElement e = doc.CreateElement("event");
				e.SetAttribute("time", "0.0");
				e.SetAttribute("type", "set");
				// This default size of 16 replaces the particle's own 32 as soon as the particle
				// is initialised.
				e.SetAttribute("size", "16");
				m_lSize.Add(new FWSizeEvent(e));
			}

			if (m_lVelocity.Count < 1)
			{
				System.Xml.XmlDocument doc = new XmlDocument();
				XmlElement e = doc.CreateElement("event");
				e.SetAttribute("time", "0.0");
				e.SetAttribute("type", "set");
				e.SetAttribute("x", "0");
				e.SetAttribute("y", "0");
				m_lVelocity.Add(new FWVelocityEvent(e));
			}

			if (m_lRotation.Count < 1)
			{
				System.Xml.XmlDocument doc = new XmlDocument();
				XmlElement e = doc.CreateElement("event");
				e.SetAttribute("time", "0.0");
				e.SetAttribute("type", "set");
				e.SetAttribute("rotation", "0");
				m_lRotation.Add(new FWRotationEvent(e));
			}

			m_Particles = new System.Collections.Generic.List<FWParticle>();
		} // public FWParticleScript(Game game, XmlElement xml)

		/// <summary>
		/// When disposing is true this disposes the texture and clears the lists. With false it
		/// does nothing.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_fwTexture != null)
				{
					m_fwTexture.Dispose();
				}
				if (m_Particles != null)
				{
					m_Particles.Clear();
				}
				if (m_lSize != null)
				{
					m_lSize.Clear();
				}
				if (m_lColor != null)
				{
					m_lColor.Clear();
				}
				if (m_lVelocity != null)
				{
					m_lVelocity.Clear();
				}
				if (m_lRotation != null)
				{
					m_lRotation.Clear();
				}
			} // if (disposing)
		} // public void Dispose(bool disposing)

		public void Reset()
		{
			// Clearing the particles also drops the fractional emission carried between frames.
			m_Particles.Clear();
			m_fExcessParticles = 0.0f;
		}
		#endregion

		/////////////////////////////////////////////////////////////////////////
		// Init the particle, update the particle, apply gravity to a particle.
		#region [  PARTICLE-RELATED FUNCTIONS  ]

		public void Enable()
		{
			Reset();
			Enabled = true;
			// With onePos the position is picked once per enable and shared by all particles.
			// Otherwise InitParticle picks a position per particle.
			if (m_bOnePos)
			{
				m_xPosition.ReCalculate();
				m_yPosition.ReCalculate();
			}
		}
		public void Disable()
		{
			Reset();
			Enabled = false;
		}

		public void SetPosition(float x, float y)
		{
			m_xPosition.Set(x);
			m_yPosition.Set(y);
		}
		public void SetPosition(FWVarType x, FWVarType y)
		{
			m_xPosition = x;
			m_yPosition = y;
		}

		/// <summary>
		/// The values must already be in 0.0 - 1.0 because the setter does not divide by 255. The
		/// setter also makes the first color event SET.
		/// </summary>
		public void SetColor(Vector4 color)
		{
			// Only the first color event color will have any effect.
			m_lColor[0].Color = color;
		}

		protected void InitParticle(FWParticle part)
		{
			// Randomness to position.
			if (!m_bOnePos)
			{
				m_xPosition.ReCalculate();
				m_yPosition.ReCalculate();
			}
			m_xEmitRadius.ReCalculate();
			m_yEmitRadius.ReCalculate();
			m_ParticleLife.ReCalculate();
			// Lifetime is set before any event is recalculated because 'end' events read it.
			part.m_fLifeTime = m_ParticleLife.GetFloat;

			part.Position = new Vector2(
				m_xPosition.GetFloat + m_xEmitRadius.GetRandomMin(-m_xEmitRadius.GetFloat),
				m_yPosition.GetFloat + m_yEmitRadius.GetRandomMin(-m_yEmitRadius.GetFloat)
				);

			// First apply the color.
			m_lColor[0].Recalculate(part);
			// On the next UpdateParticle call index 0 is due again because its next time is zero.
			// It is not executed again then, and unless it has a reset time the track moves on to
			// event 1.
			m_lColor[0].Execute(part);

			// Then apply the velocity.
			m_lVelocity[0].Recalculate(part);
			m_lVelocity[0].Execute(part);


			// Then apply the size.
			m_lSize[0].Recalculate(part);
			m_lSize[0].Execute(part);

			// Then apply the rotation.
			m_lRotation[0].Recalculate(part);
			m_lRotation[0].Execute(part);

		} // protected void InitParticle(FWParticle part)

		/// <summary>
		/// Each of the four tracks follows the same steps. When the track's timer reaches its next
		/// time, a due SET event runs, the index moves on or jumps back for a reset, and the fade
		/// toward the new current event starts.
		/// </summary>
		protected void UpdateParticle(FWParticle part)
		{
			#region [  COLOR  ]
			// Check if we are at the point to start over at the color event list.
			if (part.m_ColorIndex < m_lColor.Count &&
				part.m_ColorTime >= part.m_ColorNextTime)
			{
				// If color event type was set if there was another one already
				// or it is a set at beginning of particle life time then we can do the execute.
				if ((m_lColor[part.m_ColorIndex].IsSetType) && (part.m_ColorNextTime > 0.0f))
				{
					// SET events run when their time is reached. The check that the next time is
					// above zero skips the event InitParticle has already applied.
					m_lColor[part.m_ColorIndex].Execute(part);
				}
				
				if (m_lColor[part.m_ColorIndex].IsResetTime)
				{
					// A reset sends the timer back and picks the first event strictly later than
					// it. With events at 0.5, 1.0 and 2.0 and resetTime 0.5 on the last one, the
					// timer drops to 0.5 and the event at 1.0 comes next, fading over 0.5 s. Age
					// keeps growing, so the particle still dies at its lifetime.
					part.m_ColorTime = m_lColor[part.m_ColorIndex].ResetTime;
					part.m_ColorNextTime = m_lColor[part.m_ColorIndex].ResetTime;
					for (int i = 0; i < m_lColor.Count; i++)
					{
						if (part.m_ColorTime < m_lColor[i].EventTime)
						{
							part.m_ColorIndex = i;
							break;
						}
					}
				}
				else
				{
					part.m_ColorIndex++;
				}

				// The fade spans from the previous event time to this event's time. Going from 1.0
				// to 3.0, it lasts 2 s.
				if (part.m_ColorIndex < m_lColor.Count)
				{
					// Re calculate the color event.
					m_lColor[part.m_ColorIndex].Recalculate(part);
					// Calculate how much time to fade out and in.
					m_lColor[part.m_ColorIndex].m_fFadeTime =
						m_lColor[part.m_ColorIndex].EventTime -
						part.m_ColorNextTime;

					// The next time is to stop this if/else from being
					// executed more than once on the same event time.
					part.m_ColorNextTime = m_lColor[part.m_ColorIndex].EventTime;

					// Execute the current event to get things going.
					m_lColor[part.m_ColorIndex].Execute(part);
				}
				else
				{
					// Past the last event the color holds. The index now equals Count, so this
					// track is not checked again for this particle.
					part.m_ColorStep = Vector4.Zero;
					part.m_ColorNextTime = part.m_fLifeTime;
				}

			} // if (part.m_ColorIndex < m_lColor.Count &&
			#endregion

			#region [  VELOCITY  ]
			// Check if we are at the point to start over at the velocity event list.
			if (part.m_VelocityIndex < m_lVelocity.Count &&
				part.m_VelocityTime >= part.m_VelocityNextTime)
			{
				// If velocity event type was set if there was another one already
				// or it is a set at beginning of particle life time then we can do the execute.
				if ((m_lVelocity[part.m_VelocityIndex].IsSetType) && (part.m_VelocityNextTime > 0.0f))
				{
					// The same rules as the color track apply here and in the size and rotation
					// tracks; only the fields differ.
					m_lVelocity[part.m_VelocityIndex].Execute(part);
				}

				if (m_lVelocity[part.m_VelocityIndex].IsResetTime)
				{
					part.m_VelocityTime = m_lVelocity[part.m_VelocityIndex].ResetTime;
					part.m_VelocityNextTime = m_lVelocity[part.m_VelocityIndex].ResetTime;
					for (int i = 0; i < m_lVelocity.Count; i++)
					{
						if (part.m_VelocityTime < m_lVelocity[i].EventTime)
						{
							part.m_VelocityIndex = i;
							break;
						}
					}
				}
				else
				{
					part.m_VelocityIndex++;
				}

				if (part.m_VelocityIndex < m_lVelocity.Count)
				{
					// Re calculate the velocity event.
					m_lVelocity[part.m_VelocityIndex].Recalculate(part);
					// Calculate how much time to fade out and in.
					m_lVelocity[part.m_VelocityIndex].m_fFadeTime =
						m_lVelocity[part.m_VelocityIndex].EventTime -
						part.m_VelocityNextTime;

					// The next time is to stop this if/else from being
					// executed more than once on the same event time.
					part.m_VelocityNextTime = m_lVelocity[part.m_VelocityIndex].EventTime;

					// Exevute the current event to get things going.
					m_lVelocity[part.m_VelocityIndex].Execute(part);
				}
				else
				{
					part.m_VelocityStep = Vector2.Zero;
					part.m_VelocityNextTime = part.m_fLifeTime;
				}

			} // if (part.m_VelocityIndex < m_lVelocity.Count &&
			#endregion

			#region [  SIZE  ]
			// Check if we are at the point to start over at the size event list.
			if (part.m_SizeIndex < m_lSize.Count &&
				part.m_SizeTime >= part.m_SizeNextTime)
			{
				// If size event type was set if there was another one already
				// or it is a set at beginning of particle life time then we can do the execute.
				if ((m_lSize[part.m_SizeIndex].IsSetType) && (part.m_SizeNextTime > 0.0f))
				{
					m_lSize[part.m_SizeIndex].Execute(part);
				}

				if (m_lSize[part.m_SizeIndex].IsResetTime)
				{
					part.m_SizeTime = m_lSize[part.m_SizeIndex].ResetTime;
					part.m_SizeNextTime = m_lSize[part.m_SizeIndex].ResetTime;
					for (int i = 0; i < m_lSize.Count; i++)
					{
						if (part.m_SizeTime < m_lSize[i].EventTime)
						{
							part.m_SizeIndex = i;
							break;
						}
					}
				}
				else
				{
					part.m_SizeIndex++;
				}

				if (part.m_SizeIndex < m_lSize.Count)
				{
					// Re calculate the size event.
					m_lSize[part.m_SizeIndex].Recalculate(part);
					// Calculate how much time to fade out and in.
					m_lSize[part.m_SizeIndex].m_fFadeTime =
						m_lSize[part.m_SizeIndex].EventTime -
						part.m_SizeNextTime;

					// The next time is to stop this if/else from being
					// executed more than once on the same event time.
					part.m_SizeNextTime = m_lSize[part.m_SizeIndex].EventTime;

					// Exevute the current event to get things going.
					m_lSize[part.m_SizeIndex].Execute(part);
				}
				else
				{
					// Zeroing both steps freezes the size at whatever value the last fade reached.
					part.m_xSizeStep = 0.0f;
					part.m_ySizeStep = 0.0f;
					part.m_SizeNextTime = part.m_fLifeTime;
				}

			} // if (part.m_SizeIndex < m_lSize.Count &&
			#endregion

			#region [  ROTATION  ]
			// Check if we are at the point to start over at the rotation event list.
			if (part.m_RotationIndex < m_lRotation.Count &&
				part.m_RotationTime >= part.m_RotationNextTime)
			{
				// If rotation event type was set if there was another one already
				// or it is a set at beginning of particle life time then we can do the execute.
				if ((m_lRotation[part.m_RotationIndex].IsSetType) && (part.m_RotationNextTime > 0.0f))
				{
					m_lRotation[part.m_RotationIndex].Execute(part);
				}

				if (m_lRotation[part.m_RotationIndex].IsResetTime)
				{
					part.m_RotationTime = m_lRotation[part.m_RotationIndex].ResetTime;
					part.m_RotationNextTime = m_lRotation[part.m_RotationIndex].ResetTime;
					for (int i = 0; i < m_lRotation.Count; i++)
					{
						if (part.m_RotationTime < m_lRotation[i].EventTime)
						{
							part.m_RotationIndex = i;
							break;
						}
					}
				}
				else
				{
					part.m_RotationIndex++;
				}

				if (part.m_RotationIndex < m_lRotation.Count)
				{
					// Re calculate the rotation event.
					m_lRotation[part.m_RotationIndex].Recalculate(part);
					// Calculate how much time to fade out and in.
					m_lRotation[part.m_RotationIndex].m_fFadeTime =
						m_lRotation[part.m_RotationIndex].EventTime -
						part.m_RotationNextTime;

					// The next time is to stop this if/else from being
					// executed more than once on the same event time.
					part.m_RotationNextTime = m_lRotation[part.m_RotationIndex].EventTime;

					// Exevute the current event to get things going.
					m_lRotation[part.m_RotationIndex].Execute(part);
				}
				else
				{
					// If the last event was not a rotation speed then
					// set it to zero which will result in no rotation.
					if (!m_lRotation[part.m_RotationIndex - 1].IsRotSpeed)
					{
						// This branch is reached only after the index was incremented, so index -
						// 1 is the last event and is never negative.
						part.m_RotationStep = 0.0f;
					}
					part.m_RotationNextTime = part.m_fLifeTime;
				}
			} // if (part.m_RotationIndex < m_lRotation.Count &&
			#endregion
		} // protected void UpdateParticle(FWParticle part)

		#region [  GRAVITY  ]
		protected void ApplyGravity(FWParticle part)
		{
			/////////////////////////////////////////////////
			// Update orthogonal velocity values.
			m_xGravity.ReCalculate();
			m_yGravity.ReCalculate();

			// Gravity changes velocity and position in the same call. With yGravity 100 and a 0.02
			// s frame, velocity Y grows by 2 and position Y moves 2 pixels, on top of the move
			// made in Update.
			if (m_xGravity.GetFloat != 0.0f)
			{
				part.m_Velocity.X += m_xGravity.GetFloat * m_fElapsedTime;
				part.m_Position.X += m_xGravity.GetFloat * m_fElapsedTime;
			}

			if (m_yGravity.GetFloat != 0.0f)
			{
				part.m_Velocity.Y += m_yGravity.GetFloat * m_fElapsedTime;
				part.m_Position.Y += m_yGravity.GetFloat * m_fElapsedTime;
			}
		} // protected void ApplyGravity(FWParticle part)
		#endregion
		#endregion

		/////////////////////////////////////////////////////////////////////////
		// Update the Particle System.
		public void Update(GameTime gameTime)
		{
			if (Enabled)
			{
				bool bActive = false;
				m_fElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

				// Figure out how many particles to emit this frame.

				int particlesToEmit = m_iMaxParticles;

				// Without an emit rate every frame asks for m_iMaxParticles, so the list fills to
				// the cap at once.
				if (m_EmitRate.IsNumber)
				{
					m_EmitRate.ReCalculate();

					// particles emitted this frame is (emit rate * seconds after last frame).
					particlesToEmit = (int)(m_EmitRate.GetFloat * m_fElapsedTime);

					// Accumulate the fractional part and emit it once it adds up to whole particles.
					m_fExcessParticles += m_EmitRate.GetFloat * m_fElapsedTime - particlesToEmit;
					// With a rate of 50 and a 0.016 s frame the product is 0.8, so nothing is
					// emitted and 0.8 carries over. The next frame reaches 1.6, emits 1 and keeps
					// 0.6.
					if (m_fExcessParticles >= 1.0f)
					{
						particlesToEmit += (int)m_fExcessParticles;
						m_fExcessParticles -= (int)m_fExcessParticles;
					}
				}

				// Go through and update all the particles.
				foreach (FWParticle p in m_Particles)
				{
					if (p.IsAlive)
					{
						bActive = true;
						// Update runs first, so UpdateParticle sees this frame's timers, and
						// gravity is added after the steps have moved the particle.
						p.Update(gameTime);

						UpdateParticle(p);

						ApplyGravity(p);
					} // if (p.IsAlive)
					else if (m_ReEmit > 0 && particlesToEmit > 0)
					{
						// Recycled particles use up this frame's emit count before any new
						// particle is created.
						bActive = true;
						particlesToEmit--;
						p.Reset();
						InitParticle(p);
					}
				} // foreach (FWParticle p in m_Particles)

				// Check for particle system end and stop here.
				if (!bActive && m_Particles.Count > 0)
				{
					// The system stops only after it has had particles. The count check keeps it
					// from stopping on the first frame, before anything has been emitted. With
					// reEmit 0 it stops once every particle is dead.
					Enabled = false;
					Reset();
					return;
				}
				
				// Add new particles.
				for (int i = 0; i < particlesToEmit; i++)
				{
					// Don't produce more than the max.
					if (m_Particles.Count >= m_iMaxParticles)
						break;

					// New particles are added after the loop, since adding to the list inside the
					// foreach would throw.
					FWParticle p = new FWParticle();
					InitParticle(p);
					m_Particles.Add(p);
				}
			} // if (Enabled)

		} //public void Update(GameTime gameTime)

		/////////////////////////////////////////////////////////////////////////
		// Draw the particle system.
		public void Draw(GameTime gameTime, SpriteBatch sb)
		{
			// Dead particles stay in the list for reuse but are not drawn. The destination corner
			// is the particle position; the origin taken from m_fwTexture.Center is placed there,
			// and the sprite rotates about that point.
			foreach (FWParticle p in m_Particles)
			{
				if (p.IsAlive)
				{
					// Draw with offset and rotation.
					sb.Draw(m_fwTexture.Texture, p.Destination,
						m_fwTexture.SourceRect, p.Color, p.RotationRAD,
						m_fwTexture.Center, SpriteEffects.None, 0.5f);
				} // if (p.IsAlive)
			} // foreach (FWParticle p in m_Particles)
		} // public void Draw(GameTime gameTime, SpriteBatch sb)
	}
}
