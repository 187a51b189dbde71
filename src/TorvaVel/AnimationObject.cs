/*
 * Plays an XML-defined sequence of animation frames as a game component, and can draw the current
 * frame's texture, fire particle emitters on a timer and track whether the mouse is over the
 * frame. The constructor reads frames, emitters and options from the element, then adds the object
 * to the game's components disabled and hidden until Activate is called. Each Update either steps
 * through the frames or, while Reselected is set, slides the object from the last frame's target
 * back to the first frame's start over Reload seconds. Draw is a plain virtual method, so the
 * owner must call it; Reset rewinds, and Dispose removes the component and its texture.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CYNORIA;
using CYNORIA.FWInput;
using CYNORIA.FWTextures;
using CYNORIA.FWGui;

namespace TorvaVel
{
	public class AnimationObject : GameComponent
	{
		protected Color m_HoverColor = new Color(0, 0, 0, 0);
		protected Rectangle m_MouseHover;
		protected CYNORIA.FWGui.IFWGui m_Gui;

		protected bool m_bLoopAnimation;
		protected int m_CurrentFrame;

		protected float m_fAnimationTime;

		protected IFWInput m_Input;
		protected FWTexture m_fwTexture;
		protected float m_fTotalSeconds;

		protected int m_iLastFrame;

		protected Rectangle m_Position;
		protected float m_Seconds;
		protected bool m_bOldMouseIn, m_bMouseIn;
		protected uint m_uiThreshold;
		protected bool m_bSelected;
		protected string m_sText = "";
		protected float m_FramePercent;
		protected bool m_bDisableObject;

		protected float m_DisplaySeconds = 1;
		protected bool m_bVisible = true;

		protected bool m_bReselected;
		protected GcBaseGame m_Game;

		protected SortedList <int, AnimationFrame> m_slFrames;
		protected List <StartParticleEmitter> m_lEmitters;

		public string Text
		{
			get { return m_sText; }
			set { m_sText = value; }
		}

		public float AnimationTime
		{
			get
			{
				// While a reselect slide runs, its Reload seconds are added to the time computed
				// in the constructor.
				if (m_bReselected)
					return m_fAnimationTime + m_DisplaySeconds;
				return m_fAnimationTime;
			}
		}

		public Rectangle FinalPosition
		{
			// Needs at least one frame, because the last frame key is Count - 1.
			get { return m_slFrames[m_iLastFrame].TargetPosition; }
		}

		public float Reload
		{
			get { return m_DisplaySeconds; }
			set { m_DisplaySeconds = value;}
		}

		public Vector2 v2Position
		{
			get
			{
				Rectangle r = m_slFrames[m_CurrentFrame].Position;
				return new Vector2(r.X,r.Y);
			}
		}

		public bool IsMouseHover
		{
			get { return m_bMouseIn; }
		}

		public uint Threshold
		{
			get { return m_uiThreshold; }
		}

		public bool IsSelected
		{
			get
			{
				return m_bSelected;
			}
			set
			{
				m_bSelected = value;
			}
		}

		public bool Reselected
		{
			get { return m_bReselected; }
			// Rewinds all timers and the frame index and puts m_Position at the last frame's
			// target, which is where Update starts interpolating from; only a true value also
			// resets every frame and emitter.
			set
			{
				m_bReselected = value;
				m_Seconds = 0;
				m_fTotalSeconds = 0;
				m_CurrentFrame = 0;
				m_Position = m_slFrames[m_iLastFrame].TargetPosition;
				if (m_bReselected)
				{
					foreach (AnimationFrame af in m_slFrames.Values)
						af.Reset();

					foreach (StartParticleEmitter spe in m_lEmitters)
						spe.Reset();
				}
			}
		}

		public bool Visible
		{
			get { return m_bVisible; }
			set { m_bVisible = value; }
		}


		public Microsoft.Xna.Framework.Graphics.Color Color
		{
			get
			{
				return m_slFrames[m_CurrentFrame].Color;
			}
			set
			{
				// Applies the same color to every frame, so the current-frame getter returns it
				// whichever frame is showing.
				foreach (AnimationFrame af in m_slFrames.Values)
					af.Color = value;
			}
		}

		protected void ClearFramesList()
		{
			m_slFrames.Clear();
		}
		protected void ClearEmittersList()
		{
			m_lEmitters.Clear();
		}

		/// <summary>
		/// Looks up the GUI and input services from the game, so both must be registered before any
		/// object is built.
		/// </summary>
		public AnimationObject(GcBaseGame game, XmlElement xml) : base(game.GetGame) {
			m_Gui = (IFWGui)base.Game.Services.GetService(typeof(IFWGui));
			m_Game = game;

			m_slFrames = new SortedList<int, AnimationFrame>();
			m_lEmitters = new List<StartParticleEmitter>();
			m_Input = (IFWInput) game.GetGame.Services.GetService(typeof(IFWInput));

			if (xml.HasAttribute("text")) {
				m_sText = xml.GetAttribute("text");
			}

			if( xml.HasAttribute("img" ))
			{
				m_fwTexture = new FWTexture(game.GetGame, xml.GetAttribute("img"));
				m_fwTexture.Enabled = false;
			}
			if( xml.HasAttribute("loopFrames" ) )
			{
				// Any value other than "0" turns looping on; the disable attribute at 321 works
				// the same way.
				m_bLoopAnimation = xml.GetAttribute("loopFrames") != "0";
			}

			if( xml.HasAttribute("disable" ) )
			{
				if( xml.GetAttribute("disable") == "0" )
					m_bDisableObject = false;
				else
					m_bDisableObject = true;
			}
			// Every emitter is kept, but each displaytime overwrites the previous one, so the last
			// one in the document wins.
			System.Xml.XmlNodeList lSE = xml.SelectNodes("particleStart");
			foreach (XmlNode xml_n in lSE){
				System.Xml.XmlElement xmlSE = (System.Xml.XmlElement)xml_n;
				m_lEmitters.Add(new StartParticleEmitter( base.Game, xmlSE ));
				if( xmlSE.HasAttribute("displaytime" ) )
					m_fAnimationTime = (float)Convert.ToDouble( xmlSE.GetAttribute("displaytime" ), CultureInfo.InvariantCulture);
			}
			
			// Frames are keyed 0, 1, 2... in document order, which Update relies on when it steps
			// m_CurrentFrame. A frame that fails to load is logged, wrapped and rethrown, so the
			// whole object fails to construct.
			System.Xml.XmlNodeList framesXML = xml.SelectNodes("frame");
			int i = 0;
			float fTotalDisplaySeconds = 0;
			foreach( XmlNode xml_n in framesXML )
			{
				System.Xml.XmlElement xmlFrame = (System.Xml.XmlElement)xml_n;
				try{
					AnimationFrame a = new AnimationFrame(game, xmlFrame);
					m_slFrames.Add( i++, a );
					fTotalDisplaySeconds +=a.DisplaySeconds;
				}
				catch (Exception animationFrameLoadEx){
					FWDebug.Error(animationFrameLoadEx);
					Exception ex = new Exception("Failed to load frames.",animationFrameLoadEx);
					FWDebug.Error(ex.Message);
					throw ex;
				}
			}
			// The animation time is the larger of the two sources, e.g. displaytime 2.5 against
			// frames of 1 + 0.75 = 1.75 gives 2.5.
			if( fTotalDisplaySeconds > m_fAnimationTime )
				m_fAnimationTime = fTotalDisplaySeconds;

			if( xml.HasAttribute("threshold" ))
			{
                // Pixel threshold passed to the texture's visibility test in IsPointVisible.
                m_uiThreshold = Convert.ToUInt32(xml.GetAttribute("threshold"));
			}

			System.Xml.XmlElement hoverElement = (System.Xml.XmlElement)xml.SelectSingleNode( "hoverColor" );
			if (hoverElement != null)
				m_HoverColor = FWHelper.ColorFromXml(hoverElement);

			// Becomes -1 when no frames were read.
			m_iLastFrame = m_slFrames.Count - 1;

			// XNA updates components in ascending UpdateOrder, so 1000 places this late in each
			// tick.
			m_Game.GetGame.Components.Add(this);
            UpdateOrder = 1000;

			Enabled = false;
			Visible = false;
			
		}

		public virtual void Reset() 
		{
			Enabled = false;
			Visible = false;

			if (m_fwTexture != null)
			{
				m_fwTexture.Enabled = false;
				m_fwTexture.Reset();
			}
			ResetFrames();
		}

		/// <summary>
		/// Leaves the reselect state and m_Seconds untouched; only frame playback and emitters are
		/// rewound.
		/// </summary>
		protected void ResetFrames() {
			foreach (AnimationFrame a in m_slFrames.Values) {
				a.Reset();
			}
			foreach (StartParticleEmitter spe in m_lEmitters) {
				spe.Reset();
			}
			m_CurrentFrame = 0;
			m_fTotalSeconds = 0;
		}


		public bool IsPointVisible() {
			// Maps the mouse into texture pixels: the offset from the frame's scaled position,
			// corrected by the center transformed through the sprite matrix, is scaled by texture
			// size over scaled size, e.g. a 64-pixel texture drawn 128 wide gives 0.5, so 40
			// screen pixels become texel 20. Requires a texture.
			float fWidthRatio =m_fwTexture.Width / (float)m_slFrames[m_CurrentFrame].ScaleWidth;
			float fHeightRatio = m_fwTexture.Height / (float)m_slFrames[m_CurrentFrame].ScaleHeight;
			Vector2 v = Vector2.Transform(m_slFrames[m_CurrentFrame].Center, m_Game.SpriteMatrix);
		   return m_fwTexture.IsPointVisible(
				(uint)((m_Input.MouseX - (m_slFrames[m_CurrentFrame].ScalePosition.X - (int)v.X)) * fWidthRatio),
				(uint)((m_Input.MouseY - (m_slFrames[m_CurrentFrame].ScalePosition.Y - (int)v.Y)) * fHeightRatio),
				m_uiThreshold
			);
		}


		public virtual void Activate() {
			Enabled = true;
			Visible = true;
			// Only an animated texture is enabled and given the current frame's animation.
			if (m_fwTexture != null && m_fwTexture.IsAnimated) {
				m_fwTexture.Enabled = true;
				m_fwTexture.SetAnimation(m_slFrames[m_CurrentFrame].Animation);
			}
		}

		public float TextureAnimationTime() {
			return m_fwTexture.AnimationTime(m_slFrames[m_CurrentFrame].Animation);
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_Game.GetGame.Components.Remove(this);

				if (m_fwTexture != null)
				{
					m_fwTexture.Dispose();
				}

				ClearEmittersList();
				ClearFramesList();
			}


			base.Dispose(disposing);
		}



		public override void Update(GameTime gameTime) 
		{
			// Nothing advances while disabled or while a GUI is open, so no time accumulates then.
			if (!Enabled)
				return;
			if (m_Gui.IsGuiOpen)
				return;

			if(m_bReselected)
			{
				m_Seconds += (float)gameTime.ElapsedGameTime.TotalSeconds;
				
				// Clamping ends the slide exactly at percent 1.
				if( m_Seconds > m_DisplaySeconds)
				{
					m_Seconds = m_DisplaySeconds;
					m_bReselected = false;
				}
				m_FramePercent = m_Seconds/m_DisplaySeconds;
				if( m_slFrames[m_iLastFrame].TargetPosition.X != m_slFrames[0].StartPosition.X)
				{
					// Blends from the last target at percent 0 to the first start at percent 1,
					// e.g. target X 100, start X 300, percent 0.25 gives 75 + 75 = 150. Axes that
					// already match keep the value set by Reselected.
					this.m_Position.X =   (int)(m_slFrames[m_iLastFrame].TargetPosition.X*(1-m_FramePercent))+(int)(m_slFrames[0].StartPosition.X*m_FramePercent);
				}
				if( m_slFrames[m_iLastFrame].TargetPosition.Y != m_slFrames[0].StartPosition.Y)
				{
					this.m_Position.Y =   (int)(m_slFrames[m_iLastFrame].TargetPosition.Y*(1-m_FramePercent))+(int)(m_slFrames[0].StartPosition.Y*m_FramePercent);
				}
				if( m_slFrames[m_iLastFrame].TargetPosition.Width != m_slFrames[0].StartPosition.Width)
				{
					m_Position.Width =   (int)(m_slFrames[m_iLastFrame].TargetPosition.Width*(1-m_FramePercent))+(int)(m_slFrames[0].StartPosition.Width*m_FramePercent);
				}
				if( m_slFrames[m_iLastFrame].TargetPosition.Height != m_slFrames[0].StartPosition.Height)
				{
					m_Position.Height = (int)(m_slFrames[m_iLastFrame].TargetPosition.Height*(1-m_FramePercent))+(int)(m_slFrames[0].StartPosition.Height*m_FramePercent);
				}
			}
			else
			{
				m_fTotalSeconds += (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (m_CurrentFrame < m_slFrames.Count)
				{
					m_slFrames[m_CurrentFrame].Update(gameTime);
					// At most one frame is advanced per update.
					if (m_slFrames[m_CurrentFrame].SecondsLeft <= 0)
					{
						m_CurrentFrame++;
						//after loop
						if (m_CurrentFrame >= m_slFrames.Count)
						{
							// Looping rewinds through ResetFrames, which also zeroes
							// m_fTotalSeconds and resets emitters, so emitters fire again on each
							// pass.
							if (m_bLoopAnimation)
							{
								m_CurrentFrame = 0;
								ResetFrames();
								if (m_fwTexture != null && m_fwTexture.IsAnimated)
								{
									m_fwTexture.SetAnimation(m_slFrames[m_CurrentFrame].Animation);
								}
							}
							else
							{
								// Without looping the object stays on the last frame.
								m_CurrentFrame--;
							}
							// The disable flag stops updates at the end of the sequence whether or
							// not it loops.
							if (m_bDisableObject)
								Enabled = false;
						}
						else if (m_fwTexture != null && m_fwTexture.IsAnimated)
						{
							m_fwTexture.SetAnimation(m_slFrames[m_CurrentFrame].Animation);
						}
					}
					Vector2 v = Vector2.Transform(m_slFrames[m_CurrentFrame].Center, m_Game.SpriteMatrix);
					m_MouseHover.X = (int)(m_slFrames[m_CurrentFrame].ScaleX - v.X);
					m_MouseHover.Y = (int)(m_slFrames[m_CurrentFrame].ScaleY - v.Y);
					m_MouseHover.Width = (int)m_slFrames[m_CurrentFrame].ScaleWidth;
					m_MouseHover.Height = (int)m_slFrames[m_CurrentFrame].ScaleHeight;
					// The previous tick's hover state is kept so entering and leaving can be told
					// apart.
					m_bOldMouseIn = m_bMouseIn;
					m_bMouseIn = m_Input.MouseInRect(m_MouseHover);
					
				}
				if (m_lEmitters.Count > 0)
				{
					// Each emitter fires once, as soon as the total elapsed seconds reach its
					// start time.
					foreach (StartParticleEmitter spe in m_lEmitters)
						if (!spe.Executed && spe.Seconds <= m_fTotalSeconds)
							spe.Execute();
				}
			}
			base.Update (gameTime);
		}


		public virtual void Draw(GameTime gameTime) 
		{
			if (!this.Visible)
				return;
			if (m_slFrames.Count < 1) {
				return;
			}
			if (m_fwTexture == null) {
				return;
			}

			// A slide draws at the interpolated rectangle with no rotation; a selected object with
			// a visible hover color is tinted with it; otherwise the frame's own color is used.
			if (m_bReselected)
			{
				m_Game.SpriteBatch.Draw(m_fwTexture.Texture, m_Position, m_fwTexture.SourceRect, m_slFrames[m_CurrentFrame].Color, 0, m_fwTexture.Center,  SpriteEffects.None, 0.5f);
			}
			else if (IsSelected && m_HoverColor.A > 0)
			{
				m_Game.SpriteBatch.Draw(m_fwTexture.Texture, m_slFrames[m_CurrentFrame].Position, m_fwTexture.SourceRect, m_HoverColor, m_slFrames[m_CurrentFrame].RotationRAD, m_fwTexture.Center, SpriteEffects.None, 0.5f);
			}
			else
			{
				m_Game.SpriteBatch.Draw(m_fwTexture.Texture, m_slFrames[m_CurrentFrame].Position, m_fwTexture.SourceRect, m_slFrames[m_CurrentFrame].Color, m_slFrames[m_CurrentFrame].RotationRAD, m_fwTexture.Center, SpriteEffects.None, 0.5f);
			}
		}
	}
}
