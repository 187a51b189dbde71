using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CYNORIA;
using CYNORIA.FWGui;

using System.Xml;

namespace TorvaVel
{
    public class WinOptionsGC6: FWGuiWindow
    {
       /// <summary>
       /// Receives the slider's new value each time it changes.
       /// </summary>
       public delegate void _DifficultyChanged(float value);

        /// <summary>
        /// A pointer to a function to tell the gamestate a new difficulty is set.
        /// </summary>
        public WinOptionsGC6._DifficultyChanged DifficultyChanged;

        /// <summary>
        /// Null until Initialize runs, so the difficulty getters and setter need Initialize first.
        /// </summary>
        private FWGuiSlider m_fwgslDifficulty;

        #region Construction
        /// <summary>
        /// Create a Window Object from an Xml file.
        /// </summary>
        /// <param name="game">The pointer to the application object.</param>
        /// <param name="name">The unique name of the window.</param>
        /// <param name="file">The xmlfile to load.</param>
        /// <param name="parent">The parent window, normally the application window.</param>
        public WinOptionsGC6(Game game, string name, FWGuiObject parent, string file)
            : base(game, name, parent, file)
        {
        }

        /// <summary>
        /// Initialize the options window.
        /// </summary>
        public override void Initialize()
        {
            // Get our controls.
            m_fwgslDifficulty = (FWGuiSlider)m_Children["Difficulty"];

            // Add event hooks.
            m_fwgslDifficulty.Changed += new FWGuiSlider._Changed(DifficultyUpdate);

            // The cast throws if the "Difficulty" child is not an FWGuiSlider.
            base.Initialize();
        }

        public float GetMaxDifficulty()
        {
            return (m_fwgslDifficulty.ValueMax);
        }

        public float GetMinDifficulty()
        {
            return (m_fwgslDifficulty.ValueMin);
        }
        #endregion

        #region Runtime
        /// <summary>
        /// Set the slider to the proper difficulty.
        /// </summary>
        /// <param name="value">The new difficulty.</param>
        public void SetDifficulty(float value)
        {
            m_fwgslDifficulty.Value = value;
        }

        /// <summary>
        /// Show the window at the center of the screen.
        /// </summary>
        public override void ShowWindow()
        {
            // Integer centering. For example, a half width of 640 and a Width of 301 give XPos 640
            // - 150 = 490.
            int iTrueHalfScreenWidth = (int)FWHelper.AlgebraValue("{trueHalfScreenWidth}");
            int iTrueHalfScreenHeight = (int)FWHelper.AlgebraValue("{trueHalfScreenHeight}");

            // position it to the center.
            XPos = iTrueHalfScreenWidth - (Width / 2);
            YPos = iTrueHalfScreenHeight - (Height / 2);

            base.ShowWindow();

            return;
        }

        /// <summary>
        /// Update the window logic.
        /// </summary>
        /// <param name="gameTime">The current time of the game.</param>
        /// <param name="bMouse">If we have handled a mouse event.</param>
        /// <param name="bKeyboard">If we have handled a keyboard event.</param>
        public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
        {
            // A disabled window returns before the base update, so its children get no input
            // either.
            if (!Enabled)
            {
                return;
            }

            // Any key press closes the window except while a Control key is held. The base update
            // still runs in the same frame after hiding.
            if (m_Input.AnyKeyPressed()
                && !m_Input.IsKeyDown(Keys.RightControl)
                && !m_Input.IsKeyDown(Keys.LeftControl))
            {
                HideWindow();
            }

            base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);
        }
        #endregion

        #region Events
        /// <summary>
        /// Slider value was changed.
        /// </summary>
        /// <param name="value">The new value.</param>
        protected void DifficultyUpdate(float value)
        {
            // The null check is needed because nothing may be subscribed; calling a null delegate
            // would throw.
            if (DifficultyChanged != null)
            {
                DifficultyChanged(value);
            }
            return;
        }
        #endregion
    }
}
