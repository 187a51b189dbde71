/*
 * Loads XNA audio engines with their wave and sound banks from XML, and plays or stops cues given
 * as slash-separated paths. The component registers itself as the IFWAudioStorage service.
 * LoadAudioEngine(XmlElement) and SetVolume only queue requests under a lock; Update drains them
 * on the game thread, loading one queued engine element per call and applying the newest volume
 * before updating every engine. Engines are stored by the file they came from and reached through
 * a name-to-file map, and the nested PSAudioEngine uses the same name-to-file scheme for its
 * banks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace CYNORIA.FWAudio {
public class FWAudioStorage : GameComponent, IFWAudioStorage {
	/// <summary>
	/// Engines keyed by the file they were loaded from; m_EngineIds maps each engine name to one of
	/// these keys, so a lookup by name goes through both lists.
	/// </summary>
	protected SortedList<string,PSAudioEngine> m_Engines;
		protected SortedList<string,string> m_EngineIds;
		/// <summary>
		/// Fallback path of the form Engine/SoundBank/Cue. PlaySound and StopSound use its first
		/// two segments when a path's first segment names no loaded engine. Set from the "default"
		/// attribute of an &lt;audio&gt; element.
		/// </summary>
		public string Default { get { return m_sDefault; }  set { m_sDefault = value; } }
		protected string m_sDefault;
		/// <summary>
		/// Pending &lt;audio&gt; elements queued by LoadAudioEngine(XmlElement) and consumed one
		/// per Update call; guarded by locking the list itself.
		/// </summary>
		protected List<XmlElement> m_lEngineLoad;
		/// <summary>
		/// Pending volume requests from SetVolume; Update applies only the last one and discards
		/// the rest.
		/// </summary>
		protected List<float> m_lVolume;

	public FWAudioStorage(Game game):base(game) {
		try {
			m_Engines		= new SortedList<string,PSAudioEngine>();
			m_EngineIds		= new SortedList<string,string>();
			m_lEngineLoad	= new List<XmlElement>();
			m_lVolume		= new List<float>();
		} catch (Exception e) {
			throw new Exception("Failed to create AudioStorage.",e);
		}

		// Registering as the service lets other classes, such as FWAnimation, fetch this storage
		// through Game.Services; adding to Components makes the game call Update each frame.
		Game.Services.AddService(typeof (IFWAudioStorage),this);

		Game.Components.Add(this);
		}
		
	protected override void Dispose(bool disposing) {
		if (disposing) {
			// Each engine disposes its banks before its AudioEngine, see PSAudioEngine.Dispose.
			foreach (PSAudioEngine aBank in m_Engines.Values) { aBank.Dispose(); }
			m_Engines.Clear();
			m_EngineIds.Clear();
			m_lEngineLoad.Clear();
			m_lVolume.Clear();
			}

		base.Dispose(disposing);
		}

	public override void Update(GameTime gameTime) {
		lock (m_lEngineLoad) {
			if (m_lEngineLoad.Count > 0) {
				// Only the first queued element is processed per frame, so N queued elements take
				// N updates. The element is removed even when loading fails, so a bad element is
				// not retried.
				if (!_LoadAudioEngine(m_lEngineLoad[0])) { FWDebug.Error("Failed to load the audio engine."); }
				m_lEngineLoad.RemoveAt(0);
				}
			}

		lock (m_lVolume) {
			if (m_lVolume.Count > 0) {
				foreach (PSAudioEngine eng in m_Engines.Values) {
					// Example: SetVolume(0.2f) then SetVolume(0.8f) in the same frame leaves [0.2,
					// 0.8] queued; only 0.8 reaches the engines.
					eng.SetVolume(m_lVolume[m_lVolume.Count-1]);
					}
				m_lVolume.Clear();
				}
			}

		// Runs after the queue handling, so an engine loaded in this call gets its first update in
		// the same frame.
		foreach (PSAudioEngine eng in m_Engines.Values) { eng.m_AudioEngine.Update(); }
		}

	/// <summary>
	/// Only queues the element; the engine and its banks are loaded in a later Update, so the
	/// engine is not available as soon as this returns.
	/// </summary>
	public void LoadAudioEngine(XmlElement eXml) {
		lock (m_lEngineLoad) { m_lEngineLoad.Add(eXml); }
		}

	/// <summary>
	/// Loads the engine named by "engine" from "file", then every &lt;wave&gt; child, then every
	/// &lt;sound&gt; child into that engine. Returns false at the first missing attribute or failed
	/// load; banks loaded before the failure stay in place.
	/// </summary>
	protected bool _LoadAudioEngine(XmlElement eXml) {
		string sEngine="";
		if (eXml.HasAttribute("engine") && eXml.HasAttribute("file")) {
			sEngine=eXml.GetAttribute("engine");
			if (!LoadAudioEngine(sEngine, eXml.GetAttribute("file"))) {
				return false; }
			// Default is set only once the engine has loaded, and each later element carrying the
			// attribute overwrites it.
			if (eXml.HasAttribute("default")) { Default=eXml.GetAttribute("default"); }
		} else {
			FWDebug.Error("Missing \"engine\" or \"file\" attribute from <audio>.");
			return false;
			}

		XmlNodeList eXmlNodeList=eXml.SelectNodes("wave");
		foreach (XmlNode eXmlNode in eXmlNodeList) {
			XmlElement eXmlElem=(XmlElement)eXmlNode;

			if (eXmlElem.HasAttribute("bank") && eXmlElem.HasAttribute("file")) {
				if (!LoadWaveBank(sEngine, eXmlElem.GetAttribute("bank"),eXmlElem.GetAttribute("file"))) {
					FWDebug.Error("Failed to load the wave bank "+eXmlElem.GetAttribute("bank"));
					return false; }
			} else {
				FWDebug.Error("Missing \"bank\" or \"file\" attribute from <audio/wave>.");
				return false;
				}
			}

		XmlNodeList eXmlNodeList2=eXml.SelectNodes("sound");
		foreach (XmlNode eXmlNode in eXmlNodeList2) {
			XmlElement eXmlElem=(XmlElement)eXmlNode;

			if (eXmlElem.HasAttribute("bank") && eXmlElem.HasAttribute("file")) {
				if (!LoadSoundBank(sEngine, eXmlElem.GetAttribute("bank"),eXmlElem.GetAttribute("file"))) {
					FWDebug.Error("Failed to load the sound bank "+eXmlElem.GetAttribute("bank"));
					return false; }
			} else {
				FWDebug.Error("Missing \"bank\" or \"file\" attribute from <audio/sound>.");
				return false;
				}
			}

		return true;
		}

	protected bool LoadAudioEngine(string audioEngine, string file) {
		// An already registered name returns true without loading anything, even if file differs
		// from the one it was loaded from.
		if (m_EngineIds.ContainsKey(audioEngine)) { return true; }
		
		PSAudioEngine engine=null;
		try {
			engine=new PSAudioEngine(file);
			// If another name already loaded this file, Add throws, so the catch disposes the new
			// engine and returns false with both maps unchanged.
			m_Engines.Add(file,engine);
			m_EngineIds.Add(audioEngine,file);
		} catch (Exception e) {
			if (engine!=null) { engine.Dispose(); }
			FWDebug.Error("Failed to load audio engine "+audioEngine);
			FWDebug.Error("Message: "+e.Message);
			return false; }

		return true;
		}

	/// <summary>
	/// Unknown names are ignored. The engine's banks are disposed together with it.
	/// </summary>
	public void UnloadAudioEngine(string audioEngine) {
		if (!m_EngineIds.ContainsKey(audioEngine)) { return; }

		m_Engines[m_EngineIds[audioEngine]].Dispose();
		m_Engines.Remove(m_EngineIds[audioEngine]);
		m_EngineIds.Remove(audioEngine);
		}

	protected bool LoadWaveBank(string audioEngine, string waveBank, string file) {
		if (!m_EngineIds.ContainsKey(audioEngine)) {
			FWDebug.Error("Audio engine "+audioEngine+" does not exist.");
			return false; }

		try {
			m_Engines[m_EngineIds[audioEngine]].LoadWaveBank(waveBank,file);
		} catch (Exception e) {
			FWDebug.Error("Failed to load wave bank "+waveBank);
			FWDebug.Error("Message: "+e.Message);
			return false; }

		return true;
		}

	protected bool LoadSoundBank(string audioEngine, string soundBank, string file) {
		if (!m_EngineIds.ContainsKey(audioEngine)) {
			FWDebug.Error("Audio engine "+audioEngine+" does not exist.");
			return false; }

		try {
			m_Engines[m_EngineIds[audioEngine]].LoadSoundBank(soundBank,file);
		} catch (Exception e) {
			FWDebug.Error("Failed to load sound bank "+soundBank);
			FWDebug.Error("Message: "+e.Message);
			return false; }

		return true;
		}

	/// <summary>
	/// Path is Engine/SoundBank/Cue. With Default "main/fx/none", "main/fx/Boom" plays cue Boom
	/// from bank fx when engine main is loaded. A bare "Boom" names no engine, so Default is split
	/// and its third segment is replaced, giving main, fx, Boom.
	/// </summary>
	public void PlaySound(string soundPath) {
		string[] aString=soundPath.Split('/');
		// An upper bound of 3 or more means four or more segments; these are rejected.
		if (aString.GetUpperBound(0)>=3) {
			FWDebug.Error("Invalid sound path ["+soundPath+"].");
			FWDebug.Error("Sound path format: Engine/SoundBank/Cue");
			return; }

		if (!m_EngineIds.ContainsKey(aString[0])) {
			if (m_sDefault!=null) {
				aString=m_sDefault.Split('/');
				aString[2]=soundPath;
				// When the Default engine is not loaded either, the call returns without logging.
				if (!m_EngineIds.ContainsKey(aString[0])) {
					return;
				}
			} else {
				FWDebug.Error("Missing sound engine ["+aString[0]+"].");
				return;
				}
			}

		m_Engines[m_EngineIds[aString[0]]].PlaySound(aString[1],aString[2]);
		}

	public void StopSound(string soundPath) {
		string[] aString=soundPath.Split('/');
		if (aString.GetUpperBound(0)>=3) {
			FWDebug.Error("Invalid sound path ["+soundPath+"].");
			FWDebug.Error("Sound path format: Engine/SoundBank/Cue");
			return; }

		// Same Default substitution as PlaySound, but a missing engine is never logged here.
		if (!m_EngineIds.ContainsKey(aString[0]) && m_sDefault!=null) {
			aString=m_sDefault.Split('/');
			aString[2]=soundPath;
			if (!m_EngineIds.ContainsKey(aString[0])) {
				return;
			}
			}
		if (!m_EngineIds.ContainsKey(aString[0])) { return; }

		m_Engines[m_EngineIds[aString[0]]].StopSound(aString[1],aString[2]);
		}

	/// <summary>
	/// Queued like engine loads; the volume reaches the engines on the next Update.
	/// </summary>
	public void SetVolume(float volume) {
		lock (m_lVolume) { m_lVolume.Add(volume); }
		}

	/// <summary>
	/// Wraps one AudioEngine with its wave banks, its sound banks and the last cue played for each
	/// bank and cue name. Banks are stored by file and reached through name-to-file maps, so two
	/// bank names given the same file share one loaded bank.
	/// </summary>
	protected class PSAudioEngine {
		public AudioEngine m_AudioEngine;
		protected SortedList<string,SoundBank> m_SoundBanks;
		protected SortedList<string,string> m_SoundBankIds;
		protected SortedList<string,WaveBank> m_WaveBanks;
		protected SortedList<string,string> m_WaveBankIds;
		/// <summary>
		/// Last cue created by PlaySound for each "bank/cue" key; StopSound reaches only this most
		/// recent instance.
		/// </summary>
		protected SortedList<string,Cue> m_Cues;
		
		public PSAudioEngine(string file) {
			try {
				m_AudioEngine=new AudioEngine(file);
				m_SoundBanks=new SortedList<string,SoundBank>();
				m_WaveBanks=new SortedList<string,WaveBank>();
				m_SoundBankIds=new SortedList<string,string>();
				m_WaveBankIds=new SortedList<string,string>();
				m_Cues=new SortedList<string,Cue>();
			} catch (Exception e) {
				FWDebug.Error("Failed to create audio engine.",e);
				throw new Exception("Failed to create audio engine.",e);
				}
			}

		/// <summary>
		/// A name already registered is kept even if file differs. A file already loaded under
		/// another name is reused rather than loaded again.
		/// </summary>
		public void LoadSoundBank(string soundBank, string file) {
			if (m_SoundBankIds.ContainsKey(soundBank)) { return; }

			if (!m_SoundBanks.ContainsKey(file)) {
				m_SoundBanks.Add(file,new SoundBank(m_AudioEngine,file));
				}
			m_SoundBankIds.Add(soundBank,file);
			}

		public void LoadWaveBank(string waveBank, string file) {
			if (m_WaveBankIds.ContainsKey(waveBank)) { return; }

			if (!m_WaveBanks.ContainsKey(file)) {
				m_WaveBanks.Add(file,new WaveBank(m_AudioEngine,file));
				}
			m_WaveBankIds.Add(waveBank,file);
			}

		public void Dispose() {
			foreach (WaveBank aValue in m_WaveBanks.Values) { aValue.Dispose(); }
			m_WaveBanks.Clear();
			m_WaveBankIds.Clear();

			foreach (SoundBank aValue in m_SoundBanks.Values) { aValue.Dispose(); }
			m_SoundBanks.Clear();
			m_SoundBankIds.Clear();

			m_AudioEngine.Dispose();
			}

		public void PlaySound(string soundBank, string soundCue) {
			if (m_SoundBankIds.ContainsKey(soundBank)) {
				try {
					if (m_Cues.ContainsKey(soundBank+"/"+soundCue)) {
						// A fresh cue is fetched on every play and replaces the stored one without
						// stopping it, so StopSound afterwards targets only this newest instance.
						m_Cues[soundBank+"/"+soundCue]=m_SoundBanks[m_SoundBankIds[soundBank]].GetCue(soundCue);
					} else {
						m_Cues.Add(soundBank+"/"+soundCue,m_SoundBanks[m_SoundBankIds[soundBank]].GetCue(soundCue));
						}
					m_Cues[soundBank+"/"+soundCue].Play();
				} catch (Exception e) {
					// Errors from the bank or the cue are logged and not rethrown, so a failed
					// play is silent to the caller.
					FWDebug.Error("SoundBank ["+soundBank+"] Cue ["+soundCue+"] error.",e);
					}
				}
			}

		/// <summary>
		/// Stops immediately rather than letting the cue play out; an unknown key does nothing.
		/// </summary>
		public void StopSound(string soundBank, string soundCue) {
			if (m_Cues.ContainsKey(soundBank+"/"+soundCue)) {
				try {
					m_Cues[soundBank+"/"+soundCue].Stop(AudioStopOptions.Immediate);
				} catch (Exception e) {
					FWDebug.Error("SoundBank ["+soundBank+"] Cue ["+soundCue+"] error.",e);
					}
				}
			}

		/// <summary>
		/// Returns a new cue that is not stored in m_Cues, or null for an unknown bank or a failing
		/// lookup.
		/// </summary>
		public Cue GetCue(string soundBank, string soundCue) {
			Cue cue;

			if (m_SoundBankIds.ContainsKey(soundBank)) {
				cue=null;
				try {
					cue=m_SoundBanks[m_SoundBankIds[soundBank]].GetCue(soundCue);
					return cue;
				} catch (Exception e) {
					FWDebug.Error("SoundBank ["+soundBank+"] Cue ["+soundCue+"] error.",e);
					cue=null;
					}
			} else {
				return null;
				}

			return cue;
			}

		public SoundBank GetSoundBank(string soundBank) {
			SoundBank cue;

			if (m_SoundBankIds.ContainsKey(soundBank)) {
				cue=null;
				try {
					cue=m_SoundBanks[m_SoundBankIds[soundBank]];
					return cue;
				} catch (Exception e) {
					FWDebug.Error("SoundBank ["+soundBank+"] error.",e);
					cue=null;
					}
			} else {
				return null;
				}

			return cue;
			}

		/// <summary>
		/// Applies the same volume to both the "Default" and "Music" categories.
		/// </summary>
		public void SetVolume(float value) {
			m_AudioEngine.GetCategory("Default").SetVolume(value);
			m_AudioEngine.GetCategory("Music").SetVolume(value);
			}
		}
	}
}
