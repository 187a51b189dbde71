// Stand-in for the XNA Framework 3.1 content pipeline (Microsoft.Xna.Framework.Content): loads a texture from
// name + ".png" and a font from name + ".spritefont" (FontName, Size, Style), relative to the working folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message, Exception inner) : base(message, inner) { }
    }

    public class ContentManager
    {
        readonly Dictionary<string, object> m_Loaded = new Dictionary<string, object>();

        /// <summary>
        /// The service provider is ignored here; XNA's ContentManager gets the graphics device from
        /// it, while this stub loads textures without a device.
        /// </summary>
        public ContentManager(IServiceProvider services) { }

        public T Load<T>(string assetName)
        {
            lock (m_Loaded)
            {
                object asset;
                if (!m_Loaded.TryGetValue(assetName, out asset))
                {
                    try
                    {
                        // Any type other than SpriteFont is read as a PNG texture, so asking for
                        // another type fails on the cast; XNA reads a compiled .xnb of any content
                        // type.
                        if (typeof(T) == typeof(SpriteFont)) asset = LoadFont(assetName + ".spritefont");
                        else asset = Texture2D.FromFile(null, assetName + ".png");
                    }
                    catch (Exception e)
                    {
                        throw new ContentLoadException("Error loading \"" + assetName + "\".", e);
                    }
                    m_Loaded.Add(assetName, asset);
                }
                return (T)asset;
            }
        }

        static SpriteFont LoadFont(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNode style = doc.SelectSingleNode("//Style");
            FontStyle fs = style == null ? FontStyle.Regular : (FontStyle)Enum.Parse(typeof(FontStyle), style.InnerText.Replace(" ", "").Replace(",", ", "));
            return new SpriteFont(new Font(doc.SelectSingleNode("//FontName").InnerText,
                float.Parse(doc.SelectSingleNode("//Size").InnerText, System.Globalization.CultureInfo.InvariantCulture), fs, GraphicsUnit.Pixel));
        }

        public void Unload()
        {
            lock (m_Loaded)
            {
                foreach (object asset in m_Loaded.Values)
                    if (asset is IDisposable) ((IDisposable)asset).Dispose();
                m_Loaded.Clear();
            }
        }
    }
}
