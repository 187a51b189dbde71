/*
 * A description window that, on Initialize, centres itself on screen, wires its Exit, Options,
 * MouseSpeed and Volume children to handlers, and seeds the sliders from GameConfig. A key press
 * closes it, except on the first update after it is shown. The Options button appears only when an
 * options window has been supplied.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


using CYNORIA;
using CYNORIA.FWAudio;
using CYNORIA.FWGui;

namespace TorvaVel
{
	public class WinGameDescription : FWGuiWindow
	{
		/// <summary>
		/// Set by ShowWindow so that the first update after showing ignores key presses.
		/// </summary>
		bool bShowWindow;

		IFWAudioStorage m_AudioStorage;

		FWGuiWindow m_Options;

		public WinGameDescription(Game game, string name, FWGuiObject parent, string file)
			: base(game, name, parent, file)
		{

		}

		public override void Initialize()
		{
			m_AudioStorage									= (IFWAudioStorage)Game.Services.GetService(typeof(IFWAudioStorage));

			int hx											= (int)FWHelper.AlgebraValue("{trueHalfScreenWidth}");
			int hy											= (int)FWHelper.AlgebraValue("{trueHalfScreenHeight}");
			// Width and Height are already known here because the XML was loaded in the
			// constructor.
			XPos											= hx - (Width / 2);
			YPos											= hy - (Height / 2);

			// Each named child must exist with the expected type, otherwise the lookup or the cast
			// throws.
			FWGuiButton butTemp								= (FWGuiButton)m_Children["Exit"];
			butTemp.Clicked									+= ExitClicked;

			butTemp											= (FWGuiButton)m_Children["Options"];
			butTemp.Clicked									+= OptionsClicked;

			FWGuiSlider slider								= (FWGuiSlider)m_Children["MouseSpeed"];
			slider.Changed									+= MouseSpeed;
			slider.Value									= GameConfig.MouseSpeed;

			slider											= (FWGuiSlider)m_Children["Volume"];
			slider.Changed									+= Volume;
			slider.Value									= GameConfig.Volume;

			base.Initialize();
		}


		public void SetDescription(string text)
		{
			FWGuiTextBoxMM description						= (FWGuiTextBoxMM)m_Children["DescriptionText"];
			description.Text								= text;
			description.AddLine("<Press Any Key to Close>");
		}

		public override void ShowWindow()
		{
			FWGuiButton options								= (FWGuiButton)m_Children["Options"];
			// Hides the button when there is no options window, because OptionsClicked needs one.
			if (m_Options == null)
				options.HideWindow();
			else
				options.ShowWindow();

			bShowWindow										= true;
			base.ShowWindow();
		}

		public void ShowWindow(FWGuiWindow winOptions)
		{
			m_Options = winOptions;
			ShowWindow();
		}

		public override void UpdateObject(GameTime gameTime, ref FWInputHandleState bMouse, ref FWInputHandleState bKeyboard)
		{
			if (!Enabled)
				return;


			// Keeps the key press that opened the window from closing it in the same update.
			if (m_Input.AnyKeyPressed() && !bShowWindow)
				HideWindow();

			if (bShowWindow)
				bShowWindow									= false;
	
			base.UpdateObject(gameTime, ref bMouse, ref bKeyboard);
		}

		public void ExitClicked(FWGuiButton button)
		{
			Game.Exit();
		}

		public void OptionsClicked(FWGuiButton button)
		{
			HideWindow();
			m_Options.ShowWindow();
		}

		public void MouseSpeed(float value)
		{
			// A slider value of zero is raised to 0.1 before it reaches input and the config.
			if (value == 0.0f)
				value = 0.1f;

			m_Input.MouseSpeed = value;

			GameConfig.MouseSpeed = value;
		}

		public void Volume(float value)
		{
			GameConfig.Volume = value;
			m_AudioStorage.SetVolume(value);
		}
	
	}
}
