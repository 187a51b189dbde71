#region using

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

#endregion

namespace CYNORIA.FWGui {
	#region Enums and helpful classes

	// the order of the enums matters
	public enum FWGuiObjectState { Disabled, Enabled, Hovering, HasFocus };
	
	/// <summary>
	/// Members take implicit values from zero, so inserting one renumbers every later member.
	/// </summary>
	public enum FWGuiTypes {Generic, Window, Label, TextBox, Button, Slider, TextBoxMM, ScrollBar, GameButton, CheckBox};
	
	// what to do when mouse is clicked
	public enum FWInputHandleState {NotHandled, Handling, AlreadyHandled};

	#endregion
}
