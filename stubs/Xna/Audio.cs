// Stand-in for the XNA Framework 3.1 XACT audio (Microsoft.Xna.Framework.Audio), a sound device that cannot be had here.
// The engine and banks open their files; cues keep their state and write one line with their name when played or stopped.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine : IDisposable
    {
        readonly Dictionary<string, AudioCategory> m_Categories = new Dictionary<string, AudioCategory>();
        public AudioEngine(string settingsFile) { Bank.Open(settingsFile); }
        public AudioCategory GetCategory(string name)
        {
            AudioCategory c;
            if (!m_Categories.TryGetValue(name, out c)) m_Categories.Add(name, c = new AudioCategory());
            return c;
        }
        /// <summary>
        /// Does nothing here, while XNA's AudioEngine.Update does the periodic work the XACT engine
        /// needs and is meant to be called every frame.
        /// </summary>
        public void Update() { }
        public void Dispose() { }
    }

    public class AudioCategory
    {
        public float Volume { get; private set; }
        internal AudioCategory() { Volume = 1; }
        public void SetVolume(float volume) { Volume = volume; }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine engine, string file) { Bank.Open(file); }
        public void Dispose() { }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine engine, string file) { Bank.Open(file); }
        public Cue GetCue(string name) { return new Cue(name); }
        public void Dispose() { }
    }

    public class Cue
    {
        public string Name { get; private set; }
        public bool IsPlaying { get; private set; }
        internal Cue(string name) { Name = name; }
        public void Play() { IsPlaying = true; Console.WriteLine("Cue played: " + Name); }
        /// <summary>
        /// The stop options are ignored here, whereas in XACT AsAuthored lets the cue finish as it
        /// was authored and Immediate cuts it off.
        /// </summary>
        public void Stop(AudioStopOptions options) { IsPlaying = false; Console.WriteLine("Cue stopped: " + Name); }
    }

    static class Bank
    {
        internal static void Open(string file)
        {
            if (!File.Exists(file)) throw new FileNotFoundException("Could not find the audio file.", file);
        }
    }
}
