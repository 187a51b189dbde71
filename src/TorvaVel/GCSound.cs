/*
 * Two small pieces of game code. GCSound turns a "name;seconds" string into a sound name and a
 * delay in seconds, and plays the sound by name through the shared audio storage service.
 * WinOptionsGC9 is an options window with a hint checkbox. It centers itself when shown, closes on
 * any key press except Control, and reports the checkbox value through CheatChanged only if the
 * value changed while the window was open.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CYNORIA.FWAudio;
using CYNORIA.FWGui;

namespace TorvaVel
{
    //Play a sound after a period of time has elapsed
    public class GCSound
    {

        /// <summary>
        /// Static, so every instance shares it, and each constructor call with a non-null string
        /// fetches it again.
        /// </summary>
        protected static IFWAudioStorage m_Audio;   // Access to the audio engine
        public String Sound = String.Empty;         // SoundFX to play
        public float Time;                          // Number of seconds to wait before playing the SoundFX

        public GCSound(Game game, String sSound)
        {
            // With a null string, Sound stays String.Empty, so Play never reaches m_Audio.
            if (sSound != null)
            {
                if (sSound.Contains(";"))
                {

                    // Example: "click;0.5" gives Sound "click" and Time 0.5. The invariant culture
                    // makes "." the decimal point; "click;" throws FormatException.
                    string[] split = sSound.Split(';');
                    Time = (float ) Convert.ToDouble(split[1], CultureInfo.InvariantCulture);
                    Sound = split[0];

                }
                else
                {
                    Time = 0;
                    Sound = sSound;
                }

                {
                    m_Audio = (IFWAudioStorage)game.Services.GetService(typeof(IFWAudioStorage));
                }
            }
        }

        public void Play()
        {
            if (Sound != null && Sound != String.Empty)
            {
                m_Audio.PlaySound(Sound);
            }
        }
    }

    //---------------------------------------- GoodCatch 9 Options Window ---
    public class WinOptionsGC9 : FWGuiWindow
    {
        public delegate void __CheatChanged(bool value);
        /// <summary>
        /// Invoked from HideWindow with the new checkbox value.
        /// </summary>
        public __CheatChanged CheatChanged;
        protected FWGuiCheckBox m_ShowCheat;
        /// <summary>
        /// The old value is captured when the window is shown; the new value is updated by each
        /// click.
        /// </summary>
        protected bool m_bOldValue, m_bNewValue;
        
        public bool ShowCheat { get { return m_ShowCheat.Checked; } set { m_ShowCheat.Checked = value; } }

        public WinOptionsGC9(Game game, String name, FWGuiObject parent, String file) : base(game, name, parent, file) { }

        protected void _CheatChanged(bool bValue)
        {
            m_bNewValue = bValue;
        }

        public override void Initialize()
        {
            // Expects a child named "showHint" that is an FWGuiCheckBox; the cast throws
            // InvalidCastException for any other type.
            m_ShowCheat = (FWGuiCheckBox)base.m_Children["showHint"];
            m_ShowCheat.Clicked += new FWGuiCheckBox._Clicked(_CheatChanged);

            base.Initialize();
        }

        public override void HideWindow()
        {
            // Example: the window opens checked and the box is clicked once, so
            // CheatChanged(false) fires on close. After two clicks the value matches again and
            // nothing fires.
            if (CheatChanged != null && m_bNewValue != m_bOldValue)
            {
                CheatChanged(m_bNewValue);
            }
            base.HideWindow();
        }

        public override void ShowWindow()
        {
            m_bNewValue = m_bOldValue = m_ShowCheat.Checked;

            //Position Window
            int halfWidth = (int)CYNORIA.FWHelper.AlgebraValue("{trueHalfScreenWidth}");
            int halfHeight = (int)CYNORIA.FWHelper.AlgebraValue("{trueHalfScreenHeight}");
            
            // Centers the window. Example: halfWidth 400 and Width 300 give XPos 250.
            XPos = halfWidth - Width / 2;
            YPos = halfHeight - Height / 2;

            base.ShowWindow();
        }

        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
        {
            if (!Enabled) { return; }

            //Figure out if to exit out of the form
            #region Exit out of the Current Window
            if (m_Input.AnyKeyPressed() &&
                    !m_Input.IsKeyDown(Keys.RightControl) &&
                    !m_Input.IsKeyDown(Keys.LeftControl))
            {   //Any Key has been pressed except Control  (shortcut)
                // This calls the override above, so closing by key press also reports a changed
                // checkbox value.
                HideWindow();
            }
            #endregion

            base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);
        }
    }

}
