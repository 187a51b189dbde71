/*
 * A game mode that cycles through a list of animated objects on key or button presses, showing
 * each one's text in a band at the top of the screen. LoadXml builds one Object per object
 * element. Each Object is an AnimationObject that also owns the picObject animations nested inside
 * it and forwards Reset, Activate and Draw to them. Update moves to the next object only after the
 * current one's AnimationTime has elapsed, and Draw shows only the current object.
 */
namespace TorvaVel
{
	public class GcGameType4 : GcBaseGame
	{
		/// <summary>
		/// Index of the object now shown. It stays -1 until the first press, so Draw shows nothing
		/// before then.
		/// </summary>
		protected int							m_iIndex = -1;
		
		/// <summary>
		/// Seconds before another press is accepted; set from the current object's AnimationTime.
		/// </summary>
		protected float							m_fDelayTime = 0;
		
		protected Microsoft.Xna.Framework.Rectangle
			                                    m_rectText;
		
		protected System.Collections.Generic.List<Object>
			                                    m_lObjects;
		
		/// <summary>
		/// Clear the objects list.
		/// </summary>
		protected void ClearObjectsList()
		{
			foreach(Object o in m_lObjects)
			{
				o.Dispose();
			}
			
			m_lObjects.Clear();
		}
		
		/// <summary>
		/// our default constructor
		/// </summary>
		public GcGameType4(Microsoft.Xna.Framework.Game game, System.Xml.XmlDocument xml, string sFileName)
			:base(game, xml, sFileName)
		{}
		
		public override void Initialize()
		{
			try
			{
				// The list must exist before LoadXml fills it. Any load error is logged and
				// rethrown wrapped, so a bad file stops initialisation.
				m_lObjects = new System.Collections.Generic.List<Object>();
				
				// Load Xml
				LoadXml();
			}
			catch(System.Exception e)
			{
				CYNORIA.FWDebug.Error(e.Message);
				throw new System.Exception("Failed to load the GcGameType4 XmlFile.", e);
			}
			
			base.Initialize();
		}
		
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				ClearObjectsList();
			}
			
			base.Dispose(disposing);
		}
		
		protected override void LoadContent()
		{
			// The text band spans the full screen width and is 100 pixels tall at the top.
			m_rectText = new Microsoft.Xna.Framework.Rectangle(0, 0, m_ScreenWidth, 100);
			base.LoadContent();
		}
		
		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
		{
			// While the GUI is open the whole update is skipped, base included, so the delay does
			// not count down.
			if(m_Gui.IsGuiOpen)
				return;
			
			if(m_fDelayTime <= 0)
			{
				if(m_FWInput.AnyKeyPressed() || m_FWInput.IsButtonPressed())
				{
					// Resets the outgoing object, then steps the index with wrap-around; with
					// three objects it goes -1, 0, 1, 2, 0. The file must supply at least one
					// object element, since the new index is used directly.
					if(m_iIndex >= 0)
						m_lObjects[m_iIndex].Reset();
					
					if(++m_iIndex >= m_lObjects.Count)
						m_iIndex = 0;
					
					m_lObjects[m_iIndex].Activate();
					
					// update the funny text.
					SetFunny(m_lObjects[m_iIndex].Text);
					
					// set the delay time.
					m_fDelayTime = m_lObjects[m_iIndex].AnimationTime;
				}
			}
			else
			{
				m_fDelayTime -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			}
			
			base.Update(gameTime);
		}
		
		public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
		{
			// The current object and its text are drawn between PreDraw and PostDraw.
			PreDraw(gameTime);
			
			if(m_iIndex >= 0)
			{
				m_lObjects[m_iIndex].Draw(gameTime);
				m_fwFont.DrawText(m_SpriteBatch, m_lObjects[m_iIndex].Text, m_rectText,
				                  CYNORIA.FWText.HorizJust.Center, CYNORIA.FWText.VertJust.Center,
				                  m_cFontColor, m_fFontScale);
			}
			
			PostDraw(gameTime);
			
			base.Draw(gameTime);
		}
		
		protected override void LoadXml()
		{
			// allow the base do it's job.
			base.LoadXml();
			
			// get the root.
			System.Xml.XmlElement xe = m_xmlDoc.DocumentElement;
			
			System.Xml.XmlNodeList xl = xe.SelectNodes("object");
			foreach(System.Xml.XmlNode xn in xl)
			{
				System.Xml.XmlElement xeObject = (System.Xml.XmlElement)xn;
				
				// Add a new object.
				Object o = new Object(this, xeObject);
				
				m_lObjects.Add(o);
			}
		}
		
		protected class Object : AnimationObject
		{
			protected string								m_Name;
			
			protected System.Collections.Generic.List<AnimationObject>
				                                            m_RealObjects;
			
			/// <summary>
			/// Clear the real objects list.
			/// </summary>
			protected void ClearRealObjectsList()
			{
				foreach(AnimationObject ao in m_RealObjects)
				{
					ao.Dispose();
				}
				
				m_RealObjects.Clear();
			}
			
			
			/// <summary>
			/// Throws if the text attribute is missing. A failing picObject is logged and rethrown
			/// wrapped with this object's text, so one bad child fails the whole load.
			/// </summary>
			public Object(GcBaseGame game, System.Xml.XmlElement xml)
				:base(game, xml)
			{
				m_RealObjects = new System.Collections.Generic.List<AnimationObject>();
				
				// this will tell what text to display.
				if(xml.HasAttribute("text")) m_Name = xml.GetAttribute("text");
				else throw new System.Exception("Missing \"text\" attribute from <Object>.");
				
				// Load the sub objects.
				System.Xml.XmlNodeList xlObjects = xml.SelectNodes("picObject");
				foreach(System.Xml.XmlNode xn in xlObjects)
				{
					System.Xml.XmlElement xeObject = (System.Xml.XmlElement)xn;
					
					try
					{
						// create the Animation Object.
						AnimationObject ao = new AnimationObject(game, xeObject);
						// Add it to the real objects list.
						m_RealObjects.Add(ao);
					}
					catch(System.Exception e)
					{
						CYNORIA.FWDebug.Error(e);
						System.Exception ex = new System.Exception("Failed to load \"" + m_Name + "\" picObject.", e);
						CYNORIA.FWDebug.Error(ex.Message);
						throw ex;
					}
				}
			}
			
			protected override void Dispose(bool disposing)
			{
				if(disposing)
				{
					ClearRealObjectsList();
				}
				base.Dispose(disposing);
			}
			
			/// <summary>
			/// Children are reset, and in Activate started, before the base animation, all within
			/// the same call.
			/// </summary>
			public override void Reset()
			{
				foreach(AnimationObject ao in m_RealObjects)
				{
					ao.Reset();
				}
				
				base.Reset();
			}
			
			public override void Activate()
			{
				foreach(AnimationObject ao in m_RealObjects)
				{
					ao.Activate();
				}
				
				base.Activate();
			}
			
			public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
			{
				// The base animation is drawn first, then each child in list order.
				base.Draw(gameTime);
				
				foreach(AnimationObject ao in m_RealObjects)
				{
					ao.Draw(gameTime);
				}
			}
		}
	}
}
