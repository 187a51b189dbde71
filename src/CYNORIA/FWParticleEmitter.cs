/*
 * Groups particle scripts built from one XML element and drives them as a single drawable game
 * component. The constructor reads the name and optional life, builds one script per "script"
 * child, registers the emitter with the game's components and leaves it disabled and hidden.
 * Enable and Disable flip both flags, zero the age and forward the call to every script. Update
 * ages the emitter and stops it once a numeric life has elapsed; otherwise it updates the scripts
 * and hides itself when none is still enabled. Draw opens one scaled sprite batch, which
 * LoadContent creates, and lets each script draw into it.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CYNORIA
{
	public class FWParticleEmitter : Microsoft.Xna.Framework.DrawableGameComponent
	{
		public float EmitterLife
		{
			get { return m_EmitterLife.GetFloat; }
			set { m_EmitterLife.Set(value); }
		}
		/// <summary>
		/// Measured in seconds, because Update compares it with an age built from
		/// ElapsedGameTime.TotalSeconds.
		/// </summary>
		protected FWVarType m_EmitterLife = new FWVarType();

		public float EmitterAge
		{
			get { return m_fEmitterAge; }
			set { m_fEmitterAge = value; }
		}
		/// <summary>
		/// Grows by the frame's elapsed seconds on each enabled Update, and goes back to zero on
		/// Enable, Disable and Reset.
		/// </summary>
		protected float m_fEmitterAge;

		public string Name
		{
			get { return m_sName; }
		}
		protected string m_sName = "";

		/////////////////////////////////////////////////////////////////////////
		// Constants
		#region [  FILE CONSTANTS  ]
		public const string EMITTERLIFE			= "emitterLife";
		#endregion

		protected System.Collections.Generic.List<FWParticleScript> m_lScripts;

		protected Microsoft.Xna.Framework.Graphics.SpriteBatch m_SpriteBatch;

		protected Matrix SpriteScale;

		//////////////////////////////////////////////////////////////////
		// Set the scale of this emitter.
		public void SetScale(float fXScale, float fYScale)
		{
			// Z stays 1 so only the 2D sprite coordinates scale; Draw passes this matrix to
			// SpriteBatch.Begin, so a new scale shows from the next Draw.
			SpriteScale = Matrix.CreateScale(fXScale, fYScale, 1);
		}

		/////////////////////////////////////////////////////////////////////////
		// Constructor / Destructor
		#region [  CONSTRUCTOR / DESTRUCTOR  ]
		public FWParticleEmitter(Game game, float fXScale, float fYScale, XmlElement xml)
		: base(game)
		{
			SpriteScale = Matrix.CreateScale(fXScale, fYScale, 1);

			// Set the name.
			m_sName = xml.GetAttribute("name");

			// Get the die time.
			// If it cannot be found the FWVarType will be zero.
			if (xml.HasAttribute(EMITTERLIFE))
			{
				m_EmitterLife.Set(xml.GetAttribute(EMITTERLIFE));
			}

			// Init the scripts.
			XmlNodeList scripts = xml.SelectNodes("script");
			// An emitter without scripts is logged and thrown before it is added to the game's
			// components.
			if (scripts.Count < 1)
			{
				Exception e = new Exception("There are not scripts defined in particle emitter " + m_sName + ".");
				FWDebug.Error(e);
				throw e;
			}
			m_lScripts = new System.Collections.Generic.List<FWParticleScript>();
			foreach (XmlNode ascript in scripts)
			{
				FWParticleScript ps = new CYNORIA.FWParticleScript(game, (XmlElement)ascript);
				m_lScripts.Add(ps);
			}

			// Dispose removes the emitter from the components list again; until Enable is called
			// it neither updates nor draws.
			game.Components.Add(this);
			Enabled = false;
			Visible = false;

			DrawOrder = 999970;
			UpdateOrder = 999997;

		} // public FWParticleEmitter(Game game, XmlElement xml)

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.Game.Components.Remove(this);

				foreach (FWParticleScript s in m_lScripts)
				{
					s.Dispose(disposing);
				}
				m_lScripts.Clear();
			} // if (disposing)
			base.Dispose(disposing);
		} // protected override void Dispose(bool disposing)

		#endregion
		
		#region [  FUNCTIONS  ]
		public void Reset()
		{
			foreach (FWParticleScript s in m_lScripts)
			{
				s.Reset();
			}
			// Scripts keep their own Enabled flags here; only their particles and leftover emit
			// fractions are cleared.
			m_fEmitterAge = 0;
		}

		public void SetPosition(float x, float y)
		{
			foreach (FWParticleScript s in m_lScripts)
			{
				s.SetPosition(x, y);
			}
		}
		public void SetPosition(FWVarType x, FWVarType y)
		{
			foreach (FWParticleScript s in m_lScripts)
			{
				s.SetPosition(x, y);
			}
		}

		public void SetColor(Vector4 color)
		{
			foreach (FWParticleScript s in m_lScripts)
			{
				s.SetColor(color);
			}
		}

		public void Enable()
		{
			Enabled = true;
			Visible = true;
			EmitterAge = 0;

			foreach (FWParticleScript s in m_lScripts)
			{
				s.Enable();
			}
		}
		public void Disable()
		{
			Enabled = false;
			Visible = false;
			EmitterAge = 0;

			foreach (FWParticleScript s in m_lScripts)
			{
				s.Disable();
			}
		}
		#endregion

		#region [  XNA OVER-RIDES  ]
		protected override void LoadContent()
		{
			// Create our spritebatch.
			m_SpriteBatch = new SpriteBatch(GraphicsDevice);
			base.LoadContent();
		}
		protected override void UnloadContent()
		{
			m_SpriteBatch.Dispose();
			base.UnloadContent();
		}

		public override void Update(GameTime gameTime)
		{
			if (Enabled)
			{
				// Update the emitters age.
				m_fEmitterAge += (float)gameTime.ElapsedGameTime.TotalSeconds;

				// Check if this particle emitter is supposed to die.
				if (m_EmitterLife.IsNumber && m_fEmitterAge >= m_EmitterLife.GetFloat)
				{
					// With a life of 2.0 at 60 frames per second, this runs after about 120
					// frames; the emitter then stays off until Enable is called again.
					Enabled = false;
					Visible = false;
					Reset();
				} // if (m_EmitterLife.IsNumber && m_fEmitterAge >= m_EmitterLife.GetFloat)

				// If not dieing due to life time age, continue functioning.
				else
				{
					// Scripts turn themselves off once their particles have all died, so the
					// emitter hides when no script remains enabled after this frame.
					bool particleEmit = false;
					foreach (FWParticleScript s in m_lScripts)
					{
						s.Update(gameTime);
						if (s.Enabled)
						{
							particleEmit = true;
						}
					}
					if (particleEmit == false)
					{
						Enabled = false;
						Visible = false;
					}
				} // else
			} // if (Enabled)
			base.Update(gameTime);
		} // public override void Update(GameTime gameTime)

		public override void Draw(GameTime gameTime)
		{
			if (Visible)
			{
				// Immediate mode draws each sprite as it is submitted, and SpriteScale scales
				// every script's particles alike.
				m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, SpriteScale);
				foreach (FWParticleScript s in m_lScripts)
				{
					s.Draw(gameTime, m_SpriteBatch);
				}
				m_SpriteBatch.End();
			}

			base.Draw(gameTime);
		}
		#endregion
	}
}
