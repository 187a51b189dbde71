/*
 * Runs the application shell. The constructor builds the framework components, Initialize sets
 * screen-size system variables and loads the GUI and the game-selection buttons, and LoadContent
 * flags the first Update to start a worker thread. That thread reopens the last game or opens the
 * picker. Picking a game starts another worker thread, which builds the chosen game from its XML
 * file through ChangeGames. While m_bGameLoading is set, Update only turns the logo sweep and Draw
 * shows a loading screen instead of the components. That flag, m_sGameName and the static
 * m_CurrentGame are shared between the worker threads and the game thread.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using System.Xml;
using System.Reflection;

using CYNORIA;
using CYNORIA.FWGui;
using CYNORIA.FWText;
using CYNORIA.FWInput;

using CYNORIA.FWTextures;
using CYNORIA.FWAudio;

namespace TorvaVel
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class GameTorvaVel : Game
	{
		#region Constants

		/// <summary>
		/// Pixel sizes of the game-choice buttons; one button plus the buffer makes the 40-pixel
		/// slot used in LoadGameFiles, and GAMEBUTTONWIDTH also lifts the loading logo above screen
		/// center.
		/// </summary>
		private const int GAMEBUTTONHEIGHT = 36;
		private const int GAMEBUTTONWIDTH = 128;
		private const int GAMEBUTTONBUFFER = 4;

		#endregion

		#region Game Instance/Type

		/// <summary>
		/// Static, so shared by every instance; assigned by ChangeGames on a worker thread and null
		/// while no game runs.
		/// </summary>
		protected static GcBaseGame m_CurrentGame = null;

		#endregion

		protected GraphicsDeviceManager m_Graphics;

		protected FWText m_Text;
		protected FWGui m_Gui;
		protected static FWInput m_FWInput;
		protected FWTextureStorage m_fwTexStorage;
		protected FWParticleSystem m_ParticleSystem;
		SpriteBatch m_SpriteBatch;
		protected FWAudioStorage m_AudioStorage;

		protected FWScreenShot m_ScreenShot;
		protected FWSystemVariables m_SystemVariables;
		private Hooks m_Hooks;

		protected Color m_ClearColor = Color.DeepSkyBlue;

		/// <summary>
		/// Set and cleared on worker threads and read by Update and Draw on the game thread; while
		/// true the loading screen replaces the components' update and draw.
		/// </summary>
		private bool m_bGameLoading = false;
		protected string m_sCurrentGameFile;
		/// <summary>
		/// Title shown under "Loading Game...", taken by ChangeGames from the game file's root
		/// "text" attribute.
		/// </summary>
		private string m_sGameName = "";

		/// <summary>
		/// Sweep angle in degrees, advanced only during loading.
		/// </summary>
		private float m_fRotation;
		FWTexture m_texCircles;
		FWTexture m_texSweep;

		private bool m_bPaused = false;

		public Color ClearColor
		{
			get { return m_ClearColor; }
			set { m_ClearColor = value; }
		}

		public string CurrentGameFile
		{
			get { return m_sCurrentGameFile; }
		}

		/// <summary>
		/// Each window is toggled on its own Visible state, so if one is shown and the other hidden
		/// a click swaps them rather than showing both.
		/// </summary>
		public void GameTypeClicked( FWGuiButton button )
		{
			FWGuiWindow window = (FWGuiWindow) m_Gui.GetObject( "WinSelectGameType" );

			if ( window.Visible )
				window.HideWindow();
			else
				window.ShowWindow();

			window = (FWGuiWindow)m_Gui.GetObject( "WinLegend" );

			if ( window.Visible )
				window.HideWindow();
			else
				window.ShowWindow();
		}

		protected void CloseChangeGameWindow()
		{
			FWGuiWindow window = (FWGuiWindow) m_Gui.GetObject( "WinSelectGameType" );
			window.HideWindow();

			window = (FWGuiWindow) m_Gui.GetObject( "WinLegend" );
			window.HideWindow();
		}

		protected void PostChangingGame()
		{
			m_AudioStorage.SetVolume( GameConfig.Volume );
		}

		/// <summary>
		/// Must run before the next game is built: it disposes the current game, unloads particles
		/// and removes it from Components. It does nothing when no game is running.
		/// </summary>
		protected void PreChangingGame()
		{
			if ( m_CurrentGame != null )
			{
				m_CurrentGame.Dispose();
				m_ParticleSystem.Unload();
				Components.Remove( m_CurrentGame );

				m_CurrentGame = null;
			}
		}

		/// <summary>
		/// An empty or missing "gameXml" property is logged and leaves the current game in place.
		/// The flag is set and the name cleared before the thread starts, so the next Draw shows
		/// the loading screen without the previous title.
		/// </summary>
		public void GameChosen( FWGuiButton button )
		{
			CloseChangeGameWindow();

			m_sCurrentGameFile = button.GetCustomProperty( "gameXml" );

			if ( !string.IsNullOrEmpty( m_sCurrentGameFile ) )
			{
				m_bGameLoading = true;
				m_sGameName = "";

				FWGameState.GameState = eFWGameState.RUNNING;

				Thread newThread = new Thread( _ChangeGames );
				newThread.Start( this );
			}
			else
				FWDebug.Error( "\"gameXml\" setting was not defined for this button." );
		}

		public GameTorvaVel()
			: base()
		{
			FWDebug.Info( "Constructing game." );
			IsFixedTimeStep = false;
			IsMouseVisible = false;

			// Keyboard hooks are enabled and special keys turned off here; OnExiting undoes both.
			m_Hooks = new Hooks( this );
			m_Hooks.EnableHook( null );
			m_Hooks.SpecialKeysOff();

			FWSettings.GetSetting( "String13", "TEST", "123" );

			FWDebug.Info( "Create Graphics device manager." );
			m_Graphics = new GraphicsDeviceManager( this );

			// Software rendering switches the device to the reference rasterizer with
			// multisampling off.
			if ( GameConfig.IsSoftwareRender )
				m_Graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>( SetToReference );

			FWDebug.Info( "Create Text manager." );
			m_Text = new FWText( this );

			FWDebug.Info( "Create Texture manager." );
			m_fwTexStorage = new FWTextureStorage( this );

			FWDebug.Info( "Create Input manager." );
			m_FWInput = new FWInput( this );
			Hooks.AnyKey += new Hooks.SpecialKeyPress( m_FWInput.PressAnyKey );

			FWDebug.Info( "Create GUI manager." );
			m_Gui = new FWGui( this );

			FWDebug.Info( "Create Audio manager." );
			m_AudioStorage = new FWAudioStorage( this );

			FWDebug.Info( "Create System Variables manager." );
			m_SystemVariables = new FWSystemVariables( this );

			FWDebug.Info( "Create Screenshot manager." );
			m_ScreenShot = new FWScreenShot( this, Keys.F12 );

			FWDebug.Info( "Create Particle System." );
			m_ParticleSystem = new FWParticleSystem( this );
		}

		void SetToReference( object sender, PreparingDeviceSettingsEventArgs e )
		{
			e.GraphicsDeviceInformation.DeviceType = DeviceType.Reference;
			e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = MultiSampleType.None;
		}

		/// <summary>
		/// m_bPaused gates all of Update and Draw, so nothing, components included, runs while the
		/// window is inactive.
		/// </summary>
		protected override void OnActivated( object sender, EventArgs args )
		{
			m_bPaused = false;

			base.OnActivated( sender, args );
		}

		protected override void OnDeactivated( object sender, EventArgs args )
		{
			m_bPaused = true;

			base.OnDeactivated( sender, args );
		}

		/// <summary>
		/// Saves the current game file as LastGame so that LoadGames reopens it on the next start;
		/// Dispose then writes the config.
		/// </summary>
		protected override void OnExiting( object sender, EventArgs args )
		{
			FWDebug.Info( "OnExiting game." );

			m_Hooks.DisableHook();
			m_Hooks.SpecialKeysOn();

			GameConfig.LastGame = m_sCurrentGameFile;

			base.OnExiting( sender, args );
		}

		protected override void Dispose( bool disposing )
		{
			// The config is saved whether or not managed disposal was requested.
			GameConfig.Save();

			if ( disposing )
			{
				m_texCircles.Dispose();
				m_texSweep.Dispose();
				m_CurrentGame = null;
			}

			base.Dispose( disposing );
		}

		public void CtrlAltDelete()
		{
			m_FWInput.LockMouse = false;
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			FWDebug.Info( "Initializing game." );

			FWGameState.GameState = eFWGameState.INITIALIZING;

			m_FWInput.MouseSpeed = GameConfig.MouseSpeed;

			if ( GameConfig.IsFullScreen )
			{
				m_Graphics.PreferredBackBufferWidth = GameConfig.FullScreen.Width;
				m_Graphics.PreferredBackBufferHeight = GameConfig.FullScreen.Height;
			}
			else
			{
				m_Graphics.PreferredBackBufferWidth = GameConfig.Windowed.Width;
				m_Graphics.PreferredBackBufferHeight = GameConfig.Windowed.Height;
			}

			FWDebug.Info( "Applying window resize changes." );
			// The windowed size is applied before full screen is toggled on, using the full-screen
			// dimensions chosen above.
			m_Graphics.ApplyChanges();

			if ( GameConfig.IsFullScreen )
			{
				FWDebug.Info( "Switching to full screen." );
				m_Graphics.ToggleFullScreen();
			}

			IFWSkin skin = (IFWSkin) Services.GetService( typeof( IFWSkin ) );

			if ( !skin.LoadSkin( @"XmlFiles/GuiBasicSkin.xml" ) )
				FWDebug.Error( "Failed to load skin." );

			// The true and plain variables get the same viewport size here. They are set before
			// base.Initialize starts the components, so FWText's LoadContent can read them.
			m_SystemVariables.SetVar( "{trueScreenWidth}", m_Graphics.GraphicsDevice.Viewport.Width );
			m_SystemVariables.SetVar( "{trueScreenHeight}", m_Graphics.GraphicsDevice.Viewport.Height );
			m_SystemVariables.SetVar( "{trueHalfScreenWidth}", m_Graphics.GraphicsDevice.Viewport.Width / 2.0f );
			m_SystemVariables.SetVar( "{trueHalfScreenHeight}", m_Graphics.GraphicsDevice.Viewport.Height / 2.0f );

			m_SystemVariables.SetVar( "{screenWidth}", m_Graphics.GraphicsDevice.Viewport.Width );
			m_SystemVariables.SetVar( "{screenHeight}", m_Graphics.GraphicsDevice.Viewport.Height );
			m_SystemVariables.SetVar( "{halfScreenWidth}", m_Graphics.GraphicsDevice.Viewport.Width / 2.0f );
			m_SystemVariables.SetVar( "{halfScreenHeight}", m_Graphics.GraphicsDevice.Viewport.Height / 2.0f );

			m_Gui.LoadXml( "XmlFiles/Gui.xml" );

			FWGuiButton but = (FWGuiButton)m_Gui.GetObject( "GameType" );
			but.Clicked += new FWGuiButton._Clicked( this.GameTypeClicked );

			// Relies on the GUI XML loaded above for WinSelectGameType and on the device's
			// back-buffer size.
			LoadGameFiles();

			base.Initialize();
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			FWDebug.Info( "Loading graphics content." );

			// LOADGRAPHICS tells the first Update to start the loader thread.
			FWGameState.GameState = eFWGameState.LOADGRAPHICS;
			m_SpriteBatch = new SpriteBatch( m_Graphics.GraphicsDevice );

			m_texCircles = new FWTexture( this, "Textures/LogoCircles", true );
			m_texSweep = new FWTexture( this, "Textures/LogoSweep", true );
			// The loading screen draws the game name with this font.
			m_Text.LoadFont( "Fonts/ComicSansMS36" );

			base.LoadContent();
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
			FWDebug.Info( "Unloading graphics content." );

			m_SpriteBatch.Dispose();

			base.UnloadContent();
		}

		protected static void _LoadGames( object data )
		{
			GameTorvaVel game = (GameTorvaVel) data;
			game.LoadGames();
		}

		/// <summary>
		/// Runs on the loader thread. A saved LastGame is reopened. If no game results (missing
		/// file or unknown type), the picker and legend windows are toggled so the player can
		/// choose.
		/// </summary>
		public void LoadGames()
		{
			m_bGameLoading = true;

			if ( GameConfig.LastGame != string.Empty )
			{
				m_sCurrentGameFile = GameConfig.LastGame;
				ChangeGames();
			}

			if ( m_CurrentGame == null )
			{
				FWGuiButton but = (FWGuiButton) m_Gui.GetObject( "GameType" );
				GameTypeClicked( but );
			}

			m_AudioStorage.SetVolume( GameConfig.Volume );
			m_bGameLoading = false;
		}

		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update( GameTime gameTime )
		{
			if ( !m_bPaused )
			{
				switch ( FWGameState.GameState )
				{
					// Runs once: the state becomes RUNNING before the thread starts, so later
					// frames do not start a second loader.
					case eFWGameState.LOADGRAPHICS:
					{
						FWGameState.GameState = eFWGameState.RUNNING;

						Thread newThread = new Thread( _LoadGames );
						newThread.Start( this );
						break;
					}
				}

				if ( m_bGameLoading )
				{
					// 90 degrees per second: 0.5 s adds 45, and 350 wraps to 395 - 360 = 35.
					m_fRotation += (float) ( 90.0f * gameTime.ElapsedRealTime.TotalSeconds );

					if ( m_fRotation >= 360.0f )
						m_fRotation -= 360.0f;
				}
				else
				{
					// Components, including a game still being built on a worker thread, get no
					// Update while loading.
					base.Update( gameTime );
				}
			}
		}

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw( GameTime gameTime )
		{
			if ( !m_bPaused )
			{
				if ( m_bGameLoading )
				{
					GraphicsDevice.Clear( Color.DeepSkyBlue );

					int width, height;

					width = m_Graphics.GraphicsDevice.Viewport.Width / 2;
					height = m_Graphics.GraphicsDevice.Viewport.Height / 2;

					m_SpriteBatch.Begin( SpriteBlendMode.AlphaBlend );

					// Both lines share a 200-pixel band starting at half the screen height: the
					// caption sits at its top and the game name in its middle.
					m_Text.DrawText( m_SpriteBatch, m_Text.DefaultFont, "Loading Game...", Color.White, new Rectangle( 0, height, m_Graphics.GraphicsDevice.Viewport.Width, 200 ), HorizJust.Center, VertJust.Top );
					m_Text.DrawText( m_SpriteBatch, "Fonts/ComicSansMS36", m_sGameName, Color.White, new Rectangle( 0, height, m_Graphics.GraphicsDevice.Viewport.Width, 200 ), HorizJust.Center, VertJust.Center );

					// On 800x600 both textures sit at (400, 172). The circles are centered there,
					// while the sweep turns about its own bottom-left corner, origin (0, Height).
					m_SpriteBatch.Draw( m_texCircles.Texture, new Vector2( width, height - GAMEBUTTONWIDTH ), null, Color.White, 0, m_texCircles.Center, 1, SpriteEffects.None, 1 );
					m_SpriteBatch.Draw( m_texSweep.Texture, new Vector2( width, height - GAMEBUTTONWIDTH ), null, Color.White, MathHelper.ToRadians( m_fRotation ), new Vector2( 0, m_texSweep.Height ), 1, SpriteEffects.None, 0 );

					m_SpriteBatch.End();
				}
				else
				{
					m_Graphics.GraphicsDevice.Clear( m_ClearColor );

					base.Draw( gameTime );
				}
			}
		}

		protected void PostInitGame()
		{
			((FWGuiWindow) m_Gui.GetObject( "WinTop" )).ShowWindow();
			((FWGuiWindow) m_Gui.GetObject( "DevToolsWindow" )).ShowWindow();
		}

		/// <summary>
		/// Clears the loading flag once ChangeGames returns, including on its early returns, so
		/// Draw goes back to the components.
		/// </summary>
		protected static void _ChangeGames( object data )
		{
			GameTorvaVel game = ( GameTorvaVel )data;
			game.ChangeGames();
			game.m_bGameLoading = false;
		}

		/// <summary>
		/// A missing file is logged and returns with the running game untouched, and a missing
		/// "type" attribute throws. An unknown type is logged and returns before PreChangingGame,
		/// so the old game survives a bad file. Each known type string maps to one GcGameType
		/// class, built between PreChangingGame and PostChangingGame.
		/// </summary>
		public void ChangeGames()
		{

			XmlDocument doc = new XmlDocument();

			if ( !File.Exists( m_sCurrentGameFile ) )
			{
				FWDebug.Error( "Missing XML File." );
				return;
			}

			doc.Load( m_sCurrentGameFile );

			if ( !doc.DocumentElement.HasAttribute( "type" ) )
			{
				Exception e = new Exception( "Missing \"type\" attribute from game xml: " + m_sCurrentGameFile );
				FWDebug.Error( e );
				throw e;
			}

			m_sGameName = doc.DocumentElement.GetAttribute( "text" );

			switch ( doc.DocumentElement.GetAttribute( "type" ) )
			{
				case "1":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType1( this, doc, m_sCurrentGameFile );
					PostChangingGame();

					break;
				}
				case "2":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType2( this, doc, m_sCurrentGameFile );
					PostChangingGame();

					break;
				}
				case "2a":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType2a( this, doc, m_sCurrentGameFile );
					PostChangingGame();

					break;
				}
				case "3":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType3( this, doc, m_sCurrentGameFile );
					PostChangingGame();

					break;
				}
				case "4":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType4( this, doc, m_sCurrentGameFile );
					PostChangingGame();

					break;
				}
				case "5":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType5( this, doc, m_sCurrentGameFile );
					PostChangingGame();

					break;
				}
				case "6":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType6( this, doc, m_sCurrentGameFile );
					PostChangingGame();

					break;
				}
				case "7":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType7( this, doc, m_sCurrentGameFile );
					PostChangingGame();
					break;
				}
				case "8":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType8( this, doc, m_sCurrentGameFile );
					PostChangingGame();

					break;
				}
				case "9":
				{
					FWDebug.Info( "** Starting to change game: " + m_sCurrentGameFile );

					PreChangingGame();
					m_CurrentGame = new GcGameType9( this, doc, m_sCurrentGameFile );
					PostChangingGame();

					break;
				}
				default:
				{
					FWDebug.Error( "Invalid game type: " + doc.DocumentElement.GetAttribute( "type" ) );
					return;
				}
			}

			// Any file path containing "tutorial" also shows the WinTop and DevToolsWindow
			// windows.
			if ( m_sCurrentGameFile.Contains( "tutorial" ) )
				PostInitGame();

			// The new game is enabled and shown only after it is fully built and the volume is
			// set.
			m_CurrentGame.Enabled = true;
			m_CurrentGame.Visible = true;
		}

		/// <summary>
		/// The first pass sorts the files and sizes the picker window, and the second pass creates
		/// one button per valid file in sorted order.
		/// </summary>
		protected void LoadGameFiles()
		{
			FWDebug.Info( "Load game files." );

			string[] files = Directory.GetFiles( "Games", "*.xml" );
			FWGuiWindow win = (FWGuiWindow) m_Gui.GetObject( "WinSelectGameType" );

			XmlDocument doc = new XmlDocument();
			XmlElement element;

			// Keys are stage plus text, with "1" as the default stage, so stage "2" and text
			// "Alpha" give "2Alpha". Buttons therefore sort by stage first, and a later file with
			// the same key replaces an earlier one.
			SortedList<string, string> sl = new SortedList<string, string>();

			int totalCount = 0;

			foreach ( string file in files )
			{
				doc.Load( file );
				element = doc.DocumentElement;

				// Only files with both "text" and "type" are counted; the second pass rejects the
				// rest.
				if ( element.HasAttribute( "text" ) && element.HasAttribute( "type" ) )
					totalCount++;

				if ( element.HasAttribute( "stage" ) )
					sl[ element.GetAttribute( "stage" ) + element.GetAttribute( "text" ) ] = file;
				else
					sl[ "1" + element.GetAttribute( "text" ) ] = file;
			}

			// The window sits above its button in 40-pixel slots: 5 games give Height 200 and YPos
			// -(200+36+4) = -240.
			win.YPos = -( ( totalCount * 40 ) + GAMEBUTTONHEIGHT + GAMEBUTTONBUFFER );
			win.Height = ( totalCount * 40 );

			if ( win.YPos < 0 )
			{
				int height = m_Graphics.GraphicsDevice.PresentationParameters.BackBufferHeight;
				int width = m_Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth;

				// A 600-pixel back buffer gives 14 rows. With 20 games that is 1 column plus a
				// remainder of 6, so 2 columns and a width of 264; the Height becomes 560 and YPos
				// -600.
				int rows = height / 40 - 1;
				int cols = totalCount / rows;

				win.YPos = -( ( rows * 40 ) + GAMEBUTTONHEIGHT + GAMEBUTTONBUFFER );
				win.Height = ( rows * 40 );

				if ( totalCount % rows != 0 )
					cols++;

				win.Width = cols * 132;

				// If the right edge would pass the back-buffer width, the window is moved to XPos
				// -Width.
				if ( win.XPos + win.Width > width )
					win.XPos = -win.Width;
			}

			int y = 0;
			int x = 0;
			string stage = "1";

			foreach ( string file in sl.Values )
			{
				doc.Load( file );
				element = doc.DocumentElement;

				if ( !element.HasAttribute( "text" ) || !element.HasAttribute( "type" ) )
				{
					FWDebug.Error( "[" + file + "] is not a valid game file." );
					continue;
				}

				// The height is a whole number of 40-pixel slots, so each column holds exactly
				// that many buttons; the next one starts a column 132 pixels to the right.
				if ( y >= win.Height )
				{
					y = 0;
					x += 132;
				}

				if ( element.HasAttribute( "stage" ) )
					stage = element.GetAttribute( "stage" );
				else
					stage = "1";

				// The "gameXml" property carries the file path that GameChosen reads. Clicked is
				// assigned with "=", so GameChosen becomes the button's only handler.
				FWGuiGameButton but = new FWGuiGameButton( this, "but" + element.GetAttribute( "text" ), win, stage );
				but.Visible = true;
				but.Enabled = true;
				but.XPos = x;
				but.YPos = y;

				y += GAMEBUTTONHEIGHT + GAMEBUTTONBUFFER;

				but.Width = GAMEBUTTONWIDTH;
				but.Height = GAMEBUTTONHEIGHT;
				but.Label = element.GetAttribute( "text" );
				but.SetCustomProperty( "gameXml", file );
				but.Clicked = new FWGuiButton._Clicked( this.GameChosen );
			}

			sl.Clear();
		}
	}
}
