/*
 * Declares GUI management: loading definitions from XML, showing, hiding and raising named
 * windows, finding objects by path, and adding or removing windows.
 */
using Microsoft.Xna.Framework;
using System.Xml;

namespace CYNORIA.FWGui {
    public interface IFWGui {
        bool LoadXml(string xml);
        bool ShowWindow(string window);
        bool HideWindow(string window);
        void BringToTop(string window);
        FWGuiObject GetObject(string path);
        bool IsGuiOpen { get; }
        bool LoadObject(XmlElement xml, FWGuiObject parent);
        void AddWindow(FWGuiWindow win, string name);
        void DelWindow(string name);
    }
}
