/*
 * Holds the SpriteFonts that the rest of the game draws text with, keyed by content asset name,
 * and offers them through the IFWText service that the constructor registers. LoadContent reads
 * the screen-size system variables, marks the component Ready and loads the default font. LoadFont
 * refuses to load anything before that point. MeasureString loads a missing font on demand. The
 * DrawText overloads index the list directly, so they need the font to be loaded already. Text is
 * placed by pixel position, by screen row with justification, or inside a rectangle.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace CYNORIA.FWText
{
	public class FWText : DrawableGameComponent, IFWText
	{
		/// <summary>
		/// Loaded by LoadContent and exposed through DefaultFont; the loading screen's "Loading
		/// Game..." line is drawn with it.
		/// </summary>
		protected const string DEFAULTFONT = "Fonts/CourierNew14";

		protected ComponentState m_State;
		protected ContentManager m_ContentManger;
		/// <summary>
		/// Every lookup method uses the same key string as LoadFont, so a font is found only under
		/// the exact asset name it was loaded with.
		/// </summary>
		protected SortedList<string, SpriteFont> m_slFonts;

		/// <summary>
		/// Filled from system variables in LoadContent and used by the Right and Center cases of
		/// the row-based DrawText; the True pair below serves DrawTextTruePos.
		/// </summary>
		protected FWVarType m_ScreenWidth = new FWVarType();
		protected FWVarType m_ScreenHeight = new FWVarType();

		protected FWVarType m_ScreenWidthTrue = new FWVarType();
		protected FWVarType m_ScreenHeightTrue = new FWVarType();

		protected float m_fScale = 1.0f;

		public float Scale
		{
			get { return m_fScale; }
		}

		public string DefaultFont
		{
			get { return DEFAULTFONT; }
		}

		/// <summary>
		/// Registers itself as the IFWText service and joins Components, so it gets Initialize and
		/// LoadContent. With Enabled and Visible false the game loop never calls its Update or
		/// Draw; it draws only when a caller passes in a SpriteBatch.
		/// </summary>
		public FWText( Game game )
			: base( game )
		{
			m_slFonts = new SortedList<string, SpriteFont>();

			Game.Services.AddService( typeof( IFWText ), this );
			Game.Components.Add( this );

			m_ContentManger = new ContentManager( Game.Services );

			Enabled = false;
			Visible = false;
		}

		public override void Initialize()
		{
			m_State = ComponentState.Initialized;

			base.Initialize();
		}

		/// <summary>
		/// Needs an IFWSystemVariables service. The state must be Ready before
		/// LoadFont(DEFAULTFONT), because LoadFont returns without loading in any earlier state.
		/// </summary>
		protected override void LoadContent()
		{
			IFWSystemVariables iSystemVariables = (IFWSystemVariables) Game.Services.GetService( typeof( IFWSystemVariables ) );

			m_ScreenWidth = iSystemVariables.GetVar( "{screenWidth}" );
			m_ScreenHeight = iSystemVariables.GetVar( "{screenHeight}" );

			m_ScreenWidthTrue = iSystemVariables.GetVar( "{trueScreenWidth}" );
			m_ScreenHeightTrue = iSystemVariables.GetVar( "{trueScreenHeight}" );

			m_State = ComponentState.Ready;

			LoadFont( DEFAULTFONT );

			base.LoadContent();
		}

		/// <summary>
		/// Clears the font list and unloads every asset that this component's own ContentManager
		/// loaded.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				m_slFonts.Clear();
				m_ContentManger.Unload();
			}

			base.Dispose( disposing );
		}

		public override void Update( GameTime gameTime )
		{
			base.Update( gameTime );
		}

		public override void Draw( GameTime gameTime )
		{
			base.Draw( gameTime );
		}

		public void DrawDebugText( float time, string text )
		{
		}

		/// <summary>
		/// A name that is already loaded returns at once. A call before LoadContent is logged and
		/// skipped, and load errors are logged rather than thrown, so callers must check for the
		/// key afterwards, as MeasureString does.
		/// </summary>
		public void LoadFont( string font )
		{
			if ( m_slFonts.ContainsKey( font ) )
				return;

			try
			{
				if ( m_State < ComponentState.Ready )
				{
					FWDebug.Error( "FWText is not ready to load fonts. Failed to load [" + font + "]." );
					return;
				}

				SpriteFont f1 = m_ContentManger.Load<SpriteFont>( font );
				lock ( m_ContentManger )	// one loader thread at a time copies the list, so no font is lost
					m_slFonts = new SortedList<string, SpriteFont>( m_slFonts ) { { font, f1 } };	// a new list, as the loader threads add fonts while a frame draws
			}
			catch ( Exception ex )
			{
				FWDebug.Error( "Failed to load font [" + font + "].", ex );
			}
		}

		/// <summary>
		/// Unlike the string overload, a missing "font" attribute is logged and then thrown to the
		/// caller.
		/// </summary>
		public void LoadFont( XmlElement xml )
		{
			if ( !xml.HasAttribute( "font" ) )
			{
				Exception e = new Exception( "Missing \"font\" attribute from " + xml.Name + "." );
				FWDebug.Error( e );
				throw e;
			}

			LoadFont( xml.GetAttribute( "font" ) );
		}

		/// <summary>
		/// Loads the font on first use; if it still cannot be found the result is Vector2.Zero.
		/// </summary>
		public Vector2 MeasureString(string font, string text)
		{
			if ( m_slFonts.ContainsKey( font ) )
				return m_slFonts[font].MeasureString( text );
			else
			{
				LoadFont( font );

				if ( m_slFonts.ContainsKey( font ) )
					return m_slFonts[font].MeasureString( text );

				return Vector2.Zero;
			}
		}

		/// <summary>
		/// Does not load the font; an unknown name gives 0.
		/// </summary>
		public int LineSpacing(string font)
		{
			if ( m_slFonts.ContainsKey( font ) )
				return m_slFonts[font].LineSpacing;
			else
				return 0;
		}

		/// <summary>
		/// The font must already be loaded, since the SortedList indexer throws
		/// KeyNotFoundException for an unknown key; the same holds for every DrawText overload.
		/// </summary>
		public void DrawText( SpriteBatch sb, string font, string text, Vector2 position, Color color )
		{
			sb.DrawString( m_slFonts[font], text, position, color );
		}

		public void DrawText( SpriteBatch sb, string font, string text, Vector2 position, Color color, float scale )
		{
			// The origin is half the measured size, so position marks the text's center and scale
			// grows it around that point: text 100 wide at x 400 spans 350–450 at scale 1 and
			// 300–500 at scale 2.
			Vector2 center = m_slFonts[font].MeasureString( text );
			center = center / 2;

			sb.DrawString( m_slFonts[font], text, position, color, 0.0f, center, scale, SpriteEffects.None, 0.5f );
		}

		/// <summary>
		/// y is row times the font's LineSpacing (row 3, spacing 22 gives 66). On an 800-wide
		/// screen, text 120 wide starts at x 680 when right-justified and at x 340 when centered.
		/// </summary>
		public void DrawText( SpriteBatch sb, string font, string text, Color color, int row, HorizJust hAlignment )
		{
			switch( hAlignment )
			{
				case HorizJust.Left:
				{
					sb.DrawString( m_slFonts[font], text, new Vector2( 0, row * m_slFonts[font].LineSpacing ), color );
					break;
				}
				case HorizJust.Right:
				{
					Vector2 OriginalMeasure = m_slFonts[font].MeasureString(text);

					sb.DrawString( m_slFonts[font], text, new Vector2( m_ScreenWidth.GetFloat - OriginalMeasure.X, row * m_slFonts[font].LineSpacing ), color );

					break;
				}
				case HorizJust.Center:
				{
					Vector2 OriginalMeasure = m_slFonts[font].MeasureString( text );

					sb.DrawString( m_slFonts[font], text, new Vector2( ( m_ScreenWidth.GetFloat / 2 ) - ( OriginalMeasure.X / 2 ), row * m_slFonts[font].LineSpacing ), color );

					break;
				}
			}
		}

		/// <summary>
		/// Same layout as the row-based DrawText, but it justifies against the true screen width
		/// variable.
		/// </summary>
		public void DrawTextTruePos( SpriteBatch sb, string font, string text, Color color, int row, HorizJust hAlignment )
		{
			switch( hAlignment )
			{
				case HorizJust.Left:
				{
					sb.DrawString( m_slFonts[font], text, new Vector2( 0, row * m_slFonts[font].LineSpacing ), color );
					break;
				}
				case HorizJust.Right:
				{
					Vector2 OriginalMeasure = m_slFonts[font].MeasureString( text );

					sb.DrawString( m_slFonts[font], text, new Vector2( m_ScreenWidthTrue.GetFloat - OriginalMeasure.X, row * m_slFonts[font].LineSpacing ), color );

					break;
				}
				case HorizJust.Center:
				{
					Vector2 OriginalMeasure = m_slFonts[font].MeasureString( text );

					sb.DrawString( m_slFonts[font], text, new Vector2( ( m_ScreenWidthTrue.GetFloat / 2 ) - ( OriginalMeasure.X / 2 ), row * m_slFonts[font].LineSpacing ), color );

					break;
				}
			}
		}

		public void DrawText( SpriteBatch sb, string font, string text, Color color, Rectangle rect, HorizJust hAlignment, VertJust vAlignment )
		{
			// Null text draws nothing, so callers may pass an unset string.
			if ( text == null )
				return;

			Vector2 position = new Vector2( rect.X, rect.Y );
			Vector2 size = m_slFonts[font].MeasureString( text );

			// For rect (0,300,800,200) and text 120x20, Center/Center gives x 0+400-60 = 340 and y
			// 300+100-10 = 390; Left and Top keep the rectangle's corner.
			switch ( hAlignment )
			{
				case HorizJust.Right:
				{
					position.X = position.X + ( rect.Width - size.X );
					break;
				}
				case HorizJust.Center:
				{
					position.X = position.X + ( ( rect.Width / 2f ) - ( size.X / 2 ) );

					break;
				}
			}

			switch ( vAlignment )
			{
				case VertJust.Bottom:
				{
					position.Y = position.Y + ( rect.Height - size.Y );
					break;
				}
				case VertJust.Center:
				{
					position.Y = position.Y + ( ( rect.Height / 2f ) - ( size.Y / 2 ) );

					break;
				}
			}

			sb.DrawString( m_slFonts[font], text, position, color );
		}
	}
}
