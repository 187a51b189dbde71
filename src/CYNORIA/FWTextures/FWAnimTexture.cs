/*
 * Holds one image that is shared by the users of one file name: either a plain image path, or an
 * XML description that names an image and its named animations. The constructor only parses the
 * name and the animations. The Texture2D is assigned later from outside, and hit testing needs it
 * to be set first. Playback position is not stored here: GetAnimation and the animations work on
 * seconds and frame values passed in by reference, so one instance can serve many users at once.
 * ReferenceCount is left for the owner to raise and lower.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CYNORIA.FWTextures
{
    public class FWAnimTexture
    {

        #region member variables
        /// <summary>
        /// Pixel data copied from the texture on the first hit test, one packed value per pixel in
        /// row order. It stays null until then.
        /// </summary>
        protected uint[] bytes = null;
        protected bool m_bBytesBuilt = false;
        /// <summary>
        /// Created only for XML textures, which are the only ones GetAnimation can be used with.
        /// </summary>
        protected Random m_Random = null;
        protected string m_sTexture = "";
        protected string m_StartAnimation = "";
        protected bool m_bContentPipeline = false;
        protected Texture2D m_Texture;
        /// <summary>
        /// Animations by name. This is null for a plain image, which is why PlaySounds and Dispose
        /// check it and why the animation methods may only be used on animated textures.
        /// </summary>
        protected SortedList<string, FWAnimation> m_Animations;
        /// <summary>
        /// Count of current users, kept by the texture storage; this class never reads it.
        /// </summary>
        public int ReferenceCount = 0;
        protected bool m_Animated = false;
        public string TextureFile
        {
            get
            {
                return m_sTexture;
            }
        }
        public string StartAnimation
        {
            get
            {
                return m_StartAnimation;
            }
        }
        /// <summary>
        /// Throws KeyNotFoundException for a name the XML did not define, and
        /// NullReferenceException on a plain image.
        /// </summary>
        public float AnimationTime(string animation)
        {
            return m_Animations[animation].AnimationTime;
        }
        public bool ContentPipeline
        {
            get
            {
                return m_bContentPipeline;
            }
            set
            {
                m_bContentPipeline = value;
            }
        }
        public Texture2D Texture
        {
            get
            {
                return m_Texture;
            }
            set
            {
                m_Texture = value;
            }
        }
        protected void ClearAnimationsList()
        {
            foreach (FWAnimation a in m_Animations.Values)
            {
                a.Dispose();
            }
            m_Animations.Clear();
        }
        public bool Animated
        {
            get
            {
                return m_Animated;
            }
        }
        protected FWTextureSounds m_ePlaySounds = FWTextureSounds.REPEAT;
        public FWTextureSounds PlaySounds
        {
            get { return m_ePlaySounds; }
            set
            {
                // Each animation keeps its own copy of the mode, so the setter pushes it into
                // every animation already parsed.
                m_ePlaySounds = value;
                if (m_Animations != null)
                {
                    foreach (FWAnimation a in m_Animations.Values)
                    {
                        a.PlaySounds = value;
                    }
                }
            }
        }
        #endregion
        public FWAnimTexture(Game game, string name)
        {

            // Only a name ending in ".xml" (case-sensitive) is read as an animation description;
            // any other name is taken as the image path itself and stays unanimated.
            if (name.EndsWith(".xml"))
            {
                m_Animations = new SortedList<string, FWAnimation>();
                m_Animated = true;
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.Load(name);
                }
                catch (Exception e)
                {
                    FWDebug.Error("Failed to load xml [" + name + "].", e);
                    // Logged and rethrown with the file name, so a bad path or malformed XML stops
                    // construction.
                    throw new Exception("Failed to load xml [" + name + "].", e);
                }
                XmlElement texture = doc.DocumentElement;

                if (!texture.HasAttribute("startAnimation"))
                {
                    Exception e = new Exception("Texture Xml: " + name + " does not contain \"startAnimation\" attribute.");
                    FWDebug.Error(e);
                    throw e;
                }
                m_StartAnimation = texture.GetAttribute("startAnimation");
                if (!texture.HasAttribute("img"))
                {
                    Exception e = new Exception("Texture Xml: " + name + " does not contain \"img\" attribute.");
                    FWDebug.Error(e);
                    throw e;
                }
                m_sTexture = texture.GetAttribute("img");

                // Only direct <animation> children of the root are read; with none, the texture is
                // still marked animated but has an empty list.
                XmlNodeList animations = texture.SelectNodes("animation");
                foreach (XmlNode item in animations)
                {
                    XmlElement animation = (XmlElement)item;
                    if (!animation.HasAttribute("name"))
                    {
                        Exception e = new Exception("Texture Xml: " + name + " does not contain <animation@name> attribute.");
                        FWDebug.Error(e);
                        throw e;
                    }
                    FWAnimation a = new FWAnimation(game, animation);
                    a.PlaySounds = PlaySounds;
                    // A repeated animation name makes Add throw ArgumentException.
                    m_Animations.Add(animation.GetAttribute("name"), a);
                }
                m_Random = new Random();
                return;
            }
            m_sTexture = name;

        }
        /// <summary>
        /// Disposes only the animations; the Texture2D is not touched here.
        /// </summary>
        public void Dispose()
        {
            if (m_Animations != null)
                ClearAnimationsList();
        }
        public void StopSounds(string animation)
        {
            m_Animations[animation].StopSounds();
        }
        public bool IsPointVisible(uint x, uint y, uint threshold)
        {
            if (!m_bBytesBuilt)
            {
                BuildBytes();

            }

            // Row-major index: width 64, x 3, y 2 gives 3 + 128 = 131. Only the end of the array
            // is checked, and an index past it returns false.
            long location = x + (y * m_Texture.Width);
            if (location <= bytes.GetUpperBound(0))
            {
                // The top 8 bits of the packed value are compared against threshold, so threshold
                // is meaningful in the range 0–255.
                uint byte_a = bytes[location] >> 24;
                if (byte_a >= threshold)
                {
                    return true;
                }
            }
            return false;

        }

        protected void BuildBytes()
        {
            if (m_bBytesBuilt)
            {
                return;
            }

            bytes = new uint[m_Texture.Width * m_Texture.Height];
            // The flag is set before GetData, so the copy is attempted at most once per instance.
            m_bBytesBuilt = true;
            m_Texture.GetData(bytes);
        }

        public FWAnimation GetAnimation(string animation, ref float seconds, ref int frame)
        {
            if (m_Animations.ContainsKey(animation))
            {
                FWAnimation anim = m_Animations[animation];
                // A positive Variance starts the caller at a random point up to Variance seconds
                // in. For example, Variance 1.0, a draw of 0.7 and 0.25-second frames go 0.7, then
                // 0.45 on frame 1, then 0.2 on frame 2. With no variance, seconds and frame stay
                // as passed in.
                if (anim.Variance > 0)
                {
                    seconds = (float)m_Random.NextDouble() * anim.Variance;
                    while (seconds > anim.m_Frames[frame].m_fSeconds)
                    {
                        seconds -= anim.m_Frames[frame].m_fSeconds;
                        // Advances without wrapping, starting from the frame index the caller
                        // passed.
                        anim.NextFrameNoLoop(ref frame);
                    }
                }
                return m_Animations[animation];
            }
            // An unknown name falls back to the start animation. That name must exist, since the
            // fallback calls this method again with it.
            return GetAnimation(StartAnimation, ref seconds, ref frame);
        }
    }
}
