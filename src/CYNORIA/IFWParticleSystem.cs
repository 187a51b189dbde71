/*
 * Adds particle emitters from XML, then gets, enables, disables or removes them by name, and sets
 * separate X and Y scale.
 */
using System.Xml;

namespace CYNORIA {
    public interface IFWParticleSystem {
        FWParticleEmitter AddEmitter(XmlElement xml);
        void RemoveEmitter(string name);
        FWParticleEmitter GetEmitter(string name);
        void EnableEmitter(string name);
        void DisableEmitter(string name);

        void SetScale(float fXScale, float fYScale);
    }
}
