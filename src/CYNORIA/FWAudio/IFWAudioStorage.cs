/*
 * Declares audio storage operations: loading engines from XML, unloading them by name, setting
 * volume and playing or stopping sounds by path.
 */
using System.Xml;

namespace CYNORIA.FWAudio {
    public interface IFWAudioStorage {
        void LoadAudioEngine(XmlElement eXml);
        void UnloadAudioEngine(string audioEngine);

        void SetVolume(float volume);
        void PlaySound(string soundPath);
        void StopSound(string soundPath);
        string Default { get; set; }
    }
}
