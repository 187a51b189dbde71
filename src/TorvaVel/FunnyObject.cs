/*
 * Sprites that slide in from one screen edge, pause, play a sound and slide back out, plus a named
 * group that holds and disposes of them together. Each FunnyObject reads its image, side, timings
 * and scale from an XML element and registers itself as a disabled game component. It only runs
 * after Activate, when Update steps a pop, up and sink state machine by elapsed seconds. A static
 * count shared by all instances caps how many are on screen at once, and the owner must set
 * SpriteBatch before calling Draw.
 */
namespace TorvaVel
{
	public class FunnyObjectGroup
	{
		public string Name = string.Empty;
		
		public System.Collections.Generic.List<FunnyObject>
			m_lList;
		
		public FunnyObjectGroup(string sName)
		{
			Name = sName;
			m_lList = new System.Collections.Generic.List<FunnyObject>();
		}
		
		/// <summary>
		/// Disposes every member and then drops the list, so AddObject must not be called on a
		/// group after Dispose.
		/// </summary>
		public void Dispose()
		{
			foreach(FunnyObject fo in m_lList)
			{
				fo.Dispose();
			}
			
			m_lList.Clear();
			
			m_lList = null;
		}
		
		public void AddObject(FunnyObject fo)
		{
			m_lList.Add(fo);
		}
	}
	
	public class FunnyObject : Microsoft.Xna.Framework.GameComponent
	{
		/// <summary>
		/// BOTTOM is value 0, so it is the side used when the side attribute is absent or
		/// unrecognised.
		/// </summary>
		protected enum eSide
		{
			BOTTOM = 0,
			LEFT,
			TOP,
			RIGHT,
		}
		
		/// <summary>
		/// POP slides in over m_fPopTime, UP holds for m_fDisplayTime, and SINK slides back out
		/// over m_fPopTime.
		/// </summary>
		protected enum eState
		{
			POP = 0,
			UP,
			SINK
		}
		
		/// <summary>
		/// Number of instances currently enabled, shared by every FunnyObject; Activate refuses to
		/// start a third.
		/// </summary>
		protected static int						m_iCount;
		
		protected CYNORIA.FWTextures.FWTexture			m_fwTexture;
		
		protected Microsoft.Xna.Framework.Graphics.SpriteBatch
			                                        m_SpriteBatch;
		
		protected eSide								m_eSide;
		protected eState							m_eState;
		
		protected GCSound							m_Sound;
		
		protected float								m_fTime = 0;
		protected float								m_fDisplayTime = 1;
		protected float								m_fPopTime = .50f;
		protected float								m_fScale = 1.0f;
		
		protected GcBaseGame							m_Game;
		
		protected Microsoft.Xna.Framework.Vector2
			                                        m_v2Position;
		protected Microsoft.Xna.Framework.Vector2
			                                        m_v2StartPos;
		protected Microsoft.Xna.Framework.Vector2
			                                        m_v2EndPos;
		
		
		
		public Microsoft.Xna.Framework.Graphics.SpriteBatch SpriteBatch 
		{
			get { return m_SpriteBatch; }
			set { m_SpriteBatch = value; }
		}
		
		/// <summary>
		/// Scaled size in whole pixels, truncated. Activate uses half of it to place the sprite's
		/// centre, because Draw uses the texture centre as origin.
		/// </summary>
		public int Width
		{
			get { return (int)(m_fwTexture.Width * m_fScale); }
		}
		
		public int Height
		{
			get { return (int)(m_fwTexture.Height * m_fScale); }
		}
		
		public FunnyObject(GcBaseGame game, System.Xml.XmlElement xml)
			: base(game.Game)
		{
			m_Game = game;

			// Stays disabled until Activate, so the game does not call Update before then.
			Enabled = false;
			
			// texture info.
			if(!xml.HasAttribute("img")) throw new System.Exception("Missing \"img\" attribute.");
			
			m_fwTexture = new CYNORIA.FWTextures.FWTexture(Game, xml.GetAttribute("img"));
			
			if(xml.HasAttribute("side"))
			{
				// The side is matched case-insensitively; any other value keeps BOTTOM.
				string sTemp = xml.GetAttribute("side").ToLower();
				if(sTemp == "left") m_eSide = eSide.LEFT;
				else if(sTemp == "top") m_eSide = eSide.TOP;
				else if(sTemp == "right") m_eSide = eSide.RIGHT;
			}
			
			// sound will automatically add itself, so it doesn't need to be added here.
			m_Sound = new GCSound(Game, xml.GetAttribute("sound"));
			
			// Parsed with the invariant culture, so the XML must use '.' as the decimal separator.
			if(xml.HasAttribute("popTime")) m_fPopTime = (float)System.Convert.ToDouble(xml.GetAttribute("popTime"), System.Globalization.CultureInfo.InvariantCulture);
			if(xml.HasAttribute("displayTime")) m_fDisplayTime = (float)System.Convert.ToDouble(xml.GetAttribute("displayTime"), System.Globalization.CultureInfo.InvariantCulture);
			if(xml.HasAttribute("scale")) m_fScale = (float)System.Convert.ToDouble(xml.GetAttribute("scale"), System.Globalization.CultureInfo.InvariantCulture);
			
			Game.Components.Add(this);
		}
		
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// an object still on screen leaves the scene.
				if(Enabled) { Enabled = false; m_iCount--; }
				Game.Components.Remove(this);
				if(m_fwTexture != null) m_fwTexture.Dispose();
				m_fwTexture = null;
			}
			
			base.Dispose(disposing);
		}
		
		public void Activate()
		{
			// Does nothing when this object is already showing or when two objects are on screen,
			// so a call can be silently ignored.
			if(Enabled || m_iCount >= 2) return;

			// increment that we are adding another frame.
			m_iCount++;
			
			// Active it.
			Enabled = true;
			
			// set the state for when it pops.
			m_eState	= eState.POP;
			m_fTime		= m_fPopTime;
			
			// Top left bottom right
			switch(m_eSide)
			{
				// The centre starts half a sprite beyond the edge, fully hidden, and ends half a
				// sprite inside, flush with the edge. For example, screen height 600 and Height
				// 100 give a start Y of 650 and an end Y of 550. The other axis is random but
				// keeps the sprite fully on screen.
				case eSide.BOTTOM:
				{
					m_v2Position.X	= CYNORIA.FWHelper.FloatRandom(Width / 2, m_Game.ScreenWidth - Width / 2);
					m_v2Position.Y	= m_Game.ScreenHeight + Height / 2;
					m_v2StartPos	= m_v2Position;
					m_v2EndPos.X	= m_v2Position.X;
					m_v2EndPos.Y	= m_Game.ScreenHeight - Height / 2;
					break;
				}
				case eSide.LEFT:
				{
					m_v2Position.Y	= CYNORIA.FWHelper.FloatRandom(Height / 2, m_Game.ScreenHeight - Height / 2);
					m_v2Position.X	= -(Width / 2);
					m_v2StartPos	= m_v2Position;
					m_v2EndPos.Y	= m_v2Position.Y;
					m_v2EndPos.X	= Width / 2;
					break;
				}
				case eSide.TOP:
				{
					m_v2Position.X	= CYNORIA.FWHelper.FloatRandom(Width / 2, m_Game.ScreenWidth - Width / 2);
					m_v2Position.Y	= -(Height / 2);
					m_v2StartPos	= m_v2Position;
					m_v2EndPos.X	= m_v2Position.X;
					m_v2EndPos.Y	= Height / 2;
					break;
				}
				case eSide.RIGHT:
				{
					m_v2Position.Y	= CYNORIA.FWHelper.FloatRandom(Height / 2, m_Game.ScreenHeight - Height / 2);
					m_v2Position.X	= m_Game.ScreenWidth + Width / 2;
					m_v2StartPos	= m_v2Position;
					m_v2EndPos.Y	= m_v2Position.Y;
					m_v2EndPos.X	= m_Game.ScreenWidth - Width / 2;
					break;
				}
			}
		}
		
		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
		{
			m_fTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			switch(m_eState)
			{
				case eState.POP:
				{
					if(m_fTime <= 0)
					{
						m_fTime = m_fDisplayTime;
						m_eState = eState.UP;
						// play the sound.
						m_Sound.Play();
					}
					else
					{
						// Progress runs from 0 to 1 as the pop time runs out. With m_fPopTime 0.5
						// and 0.25 s left, fTime is 0.5, so a bottom sprite sits at Y 600, halfway
						// between 650 and 550.
						float fTime = 1.0f - (m_fTime / m_fPopTime);
						
						switch(m_eSide)
						{
							case eSide.BOTTOM:
							case eSide.TOP:
							{
								m_v2Position.Y = (m_v2EndPos.Y * fTime) + (m_v2StartPos.Y * (1.0f - fTime));
								break;
							}
							case eSide.LEFT:
							case eSide.RIGHT:
							{
								m_v2Position.X = (m_v2EndPos.X * fTime) + (m_v2StartPos.X * (1.0f - fTime));
								break;
							}
						}
					}
					break;
				}
				case eState.UP:
				{
					if(m_fTime <= 0)
					{
						m_fTime			= m_fPopTime;
						m_eState		= eState.SINK;
					}
					break;
				}
				case eState.SINK:
				{
					if(m_fTime <= 0)
					{
						// Frees this object's slot in the shared count and disables it, which
						// stops Update until the next Activate.
						m_fTime = 0;
						// decrement that 1 object has left the scene.
						m_iCount--;
						// turn it off.
						Enabled = false;
					}
					else
					{
						// Same progress value as POP, but with start and end swapped in the blend,
						// so the sprite moves from the shown position back to the hidden start.
						float fTime = 1.0f - (m_fTime / m_fPopTime);
						switch(m_eSide)
						{
							case eSide.BOTTOM:
							case eSide.TOP:
							{
								m_v2Position.Y	= (m_v2StartPos.Y * fTime) + (m_v2EndPos.Y * (1.0f - fTime));
								break;
							}
							case eSide.LEFT:
							case eSide.RIGHT:
							{
								m_v2Position.X	= (m_v2StartPos.X * fTime) + (m_v2EndPos.X * (1.0f - fTime));
								break;
							}
						}
					}
					break;
				}
			}
			
			base.Update(gameTime);
		}
		
		public void Draw(Microsoft.Xna.Framework.GameTime gameTime)
		{
			// Draws at the centre position with the texture centre as origin and layer depth 0.5.
			// It does not check Enabled, so the owner decides when to draw.
			m_SpriteBatch.Draw(m_fwTexture.Texture, m_v2Position, m_fwTexture.SourceRect, m_fwTexture.Color,
			                   0.0f, m_fwTexture.Center, m_fScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None,
			                   .5f);
		}
	}
}
