using System;
using System.Xml;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYNORIA
{
	/// <summary>
	/// Registers itself as the IFWParticleSystem service and as a game component. Emitters are
	/// keyed by their "name" attribute, and each name may be used only once.
	/// </summary>
	public class FWParticleSystem : DrawableGameComponent, IFWParticleSystem
	{
		protected SortedList<string, FWParticleEmitter> m_Emitters;

		protected float m_fXScale = 1.0f;
		protected float m_fYScale = 1.0f;

		//////////////////////////////////////////////////////////////
		// Constructor
		public FWParticleSystem(Game game)
			: base(game)
		{
			m_Emitters = new SortedList<string, FWParticleEmitter>();

			// Add the service instead of a singleton.
			game.Services.AddService(typeof(IFWParticleSystem), this);

			// Add this to the game component list.
			game.Components.Add(this);
		} // public FWParticleSystem(Game game)

		//////////////////////////////////////////////////////////////
		// Set the scale of all emitters.
		public void SetScale(float fXScale, float fYScale)
		{
			// The scale is stored as well as pushed to the existing emitters, so emitters added
			// later are built with the same scale.
			m_fXScale = fXScale;
			m_fYScale = fYScale;
			foreach (FWParticleEmitter emitter in m_Emitters.Values)
			{
				emitter.SetScale(m_fXScale, m_fYScale);
			}
		}
		//////////////////////////////////////////////////////////////
		// IFWParticleSystem Interface implementation.

		public FWParticleEmitter AddEmitter(XmlElement xml)
		{
			if (!xml.HasAttribute("name"))
			{
				throw new Exception("Missing \"name\" attribute.");
			}

			// Create the particle system.
			FWParticleEmitter pe = null;
			// If the name is already taken, SortedList.Add throws after the emitter is built. The
			// catch disposes it and returns null, so callers must check for null.
			try
			{
				pe = new FWParticleEmitter(Game, m_fXScale, m_fYScale, xml);
				m_Emitters.Add(xml.GetAttribute("name"), pe);
			}
			catch (Exception e)
			{
				if (pe != null)
					pe.Dispose();
				FWDebug.Error(e);
				return null;
			}

			return pe;
		} // public FWParticleEmitter AddEmitter(XmlElement xml)

		/// <summary>
		/// Returns null for an unknown name instead of throwing.
		/// </summary>
		public FWParticleEmitter GetEmitter(string name)
		{
			if (m_Emitters.ContainsKey(name))
			{
				return m_Emitters[name];
			}
			return null;
		}

		public void Unload()
		{
			// Copies the emitters first because RemoveEmitter changes m_Emitters, and changing it
			// while enumerating it directly would throw.
			FWParticleEmitter[] lEmitters = new FWParticleEmitter[m_Emitters.Count];
			m_Emitters.Values.CopyTo(lEmitters, 0);
			foreach (FWParticleEmitter emitter in lEmitters)
			{
				RemoveEmitter(emitter.Name);
			}

			ClearEmittersList();
		} // public void Unload()

		protected void ClearEmittersList()
		{
			// Clear all particle emitters from memory by disposing of them
			// and removing them from the SortedList<><>.
			foreach (FWParticleEmitter emitter in m_Emitters.Values)
			{
				emitter.Dispose();
			}
			m_Emitters.Clear();
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown name, unlike Enable, Disable and
		/// ResetEmitterAge, which ignore unknown names.
		/// </summary>
		public void RemoveEmitter(string name)
		{
			m_Emitters[name].Dispose();
			m_Emitters.Remove(name);
		}

		public void EnableEmitter(string name)
		{
			if (m_Emitters.ContainsKey(name))
			{
				m_Emitters[name].Enable();
			}
		}
		public void DisableEmitter(string name)
		{
			if (m_Emitters.ContainsKey(name))
			{
				m_Emitters[name].Disable();
			}
		}

		public void ResetEmitterAge(string name, float fAge)
		{
			if (m_Emitters.ContainsKey(name))
			{
				m_Emitters[name].EmitterAge = fAge;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				foreach (FWParticleEmitter emitter in m_Emitters.Values)
				{
					emitter.Dispose();
				}
				m_Emitters.Clear();
			} // if (disposing)
			base.Dispose(disposing);
		} // protected override void Dispose(bool disposing)
	}
}
