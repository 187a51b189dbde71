/*
 * Plays a frame-based sprite animation read from XML, where each frame holds a source rectangle, a
 * duration, a tint, an optional loop target and an optional sound. The object keeps no playback
 * position: callers hold the current frame id and elapsed seconds and pass them by reference to
 * Update, which advances through NextFrame and triggers frame sounds through the IFWAudioStorage
 * service according to PlaySounds. Only the loop counter is stored here, so every caller using one
 * instance shares it.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CYNORIA.FWAudio;

namespace CYNORIA.FWTextures {
public class FWAnimation {
	public class FWAnimFrame {
		public Rectangle m_Rect=Rectangle.Empty;
		public float m_fSeconds;
		/// <summary>
		/// -1 means the frame has no loop target; a value of 0 or more is the frame id NextFrame
		/// jumps to.
		/// </summary>
		public int m_iLoop=-1;
		public Color m_Color=Color.White;
		public string m_sSound;
		}
	public SortedList<int,FWAnimFrame> m_Frames;

	protected string m_sName;
	protected float m_fVariance;
	protected float m_fAnimationTime;
	protected int m_iLoopCount;
	public float Variance { get { return m_fVariance; } }
	public float AnimationTime { get { return m_fAnimationTime; } }
	protected IFWAudioStorage m_Audio;
	public FWTextureSounds PlaySounds {
		get { return this.m_ePlaySounds; } 
		set { 
			this.m_ePlaySounds = value;
			// Muting also stops every frame sound already playing through the audio storage.
			if (this.m_ePlaySounds == FWTextureSounds.MUTE) {
				this.StopSounds();
				}
			}
		}
	protected FWTextureSounds m_ePlaySounds = FWTextureSounds.REPEAT;

/// <summary>
/// Clears the Frames list.
/// </summary>
protected void ClearFramesList() {
	m_Frames.Clear();
	}

public FWAnimation(Game game, XmlElement e) {
	m_Frames=new SortedList<int,FWAnimFrame>();
	
	m_sName=e.GetAttribute("name");
	m_Audio=(IFWAudioStorage)game.Services.GetService(typeof(IFWAudioStorage));
	if (e.HasAttribute("variance")) { m_fVariance=(float)Convert.ToDouble(e.GetAttribute("variance"), CultureInfo.InvariantCulture); }
	
	XmlNodeList eXmlNodeList=e.SelectNodes("frame");
	foreach (XmlNode eXmlNode in eXmlNodeList) {
		XmlElement eXmlElem=(XmlElement)eXmlNode;
		FWAnimFrame frame=new FWAnimFrame();

		frame.m_Rect=FWHelper.RectFromXml(eXmlElem);
		if (!eXmlElem.HasAttribute("seconds")) { throw new Exception("Missing \"seconds\" attribute from frame."); }
		frame.m_fSeconds=(float)Convert.ToDouble(eXmlElem.GetAttribute("seconds"), CultureInfo.InvariantCulture);
		if (eXmlElem.HasAttribute("loop")) {
			frame.m_iLoop=Convert.ToInt32(eXmlElem.GetAttribute("loop"));
			}
		XmlNode eXmlNode2=eXmlElem.SelectSingleNode("color");
		if (eXmlNode2!=null) { frame.m_Color=FWHelper.ColorFromXml((XmlElement)eXmlNode2); }
		if (!eXmlElem.HasAttribute("id")) { throw new Exception("Missing \"id\" attribute from frame."); }
		if (eXmlElem.HasAttribute("sound")) { frame.m_sSound=eXmlElem.GetAttribute("sound"); }

		// Running total of all frame durations, exposed as AnimationTime.
		m_fAnimationTime+=frame.m_fSeconds;
		// Frames are keyed by id, while NextFrame compares ids with Count, so ids are treated as
		// consecutive from 0.
		m_Frames.Add(Convert.ToInt32(eXmlElem.GetAttribute("id")),frame);
		}
	}

public void Dispose() {
	ClearFramesList();
	}

public Rectangle SourceRect(int frame) {
	return m_Frames[frame].m_Rect;
	}

public Color FrameColor(int frame) {
	return m_Frames[frame].m_Color;
	}

public void StopSounds() {
	foreach (FWAnimation.FWAnimFrame frame in m_Frames.Values) {
		if (frame.m_sSound!=null) { m_Audio.StopSound(frame.m_sSound); }
		}
	}

public void NextFrame(ref int frame) {
	// Loop jump: counts the loop and plays the target frame's sound only in REPEAT mode, so
	// PLAYONCE sounds stop after the first loop.
	if (m_Frames[frame].m_iLoop>=0) {
		m_iLoopCount++;
		frame=m_Frames[frame].m_iLoop;
		if (this.PlaySounds == FWTextureSounds.REPEAT)  { 
			if (m_Frames[frame].m_sSound!=null) {
				m_Audio.PlaySound(m_Frames[frame].m_sSound);
				}
			}
	} else if ((++frame)>=m_Frames.Count) {
		frame--;
	} else {
		if (m_Frames[frame].m_sSound!=null) { 
			// && binds tighter than ||, so the sound plays in REPEAT mode, or in PLAYONCE mode
			// before any loop jump has happened.
			if (this.PlaySounds == FWTextureSounds.PLAYONCE && m_iLoopCount == 0 || this.PlaySounds == FWTextureSounds.REPEAT) {
				m_Audio.PlaySound(m_Frames[frame].m_sSound);
				}
			}
		}
	}

/// <summary>
/// Wraps to frame 0 after the last frame, ignoring loop targets and playing no sounds.
/// </summary>
public void NextFrameNoLoop(ref int frame) {
	if ((++frame)>=m_Frames.Count) {
		frame=0;
		}
	}

public void Update(GameTime gameTime, ref float seconds, ref int frame) {
	// seconds is exactly 0 when the caller starts fresh, so the starting frame's sound plays here;
	// later frames get their sounds from NextFrame.
	if (seconds==0f && m_Frames[frame].m_sSound!=null && this.PlaySounds != FWTextureSounds.MUTE) { m_Audio.PlaySound(m_Frames[frame].m_sSound); }
	seconds+=(float)gameTime.ElapsedGameTime.TotalSeconds;
	// At most one frame advances per call and the overshoot carries over. For a 0.5 s frame with
	// seconds at 0.4 and 0.2 s elapsed, seconds becomes 0.1 and the animation moves on.
	if (seconds>=m_Frames[frame].m_fSeconds) {
		seconds-=m_Frames[frame].m_fSeconds;
		this.NextFrame(ref frame);
		}
	}

}
}
