namespace CYNORIA
{
	/// <summary>
	/// This is the Game Configuration stuffs.
	/// </summary>
	public static class GameConfig
	{
		/// <summary>
		/// Appended to the folder path, which has no trailing separator; hence the leading slash.
		/// </summary>
		private const string CONFIGURATION = "/Configuration.xml";
		
		// Xml document information.
		private static System.Xml.XmlDocument						m_xml;
		/// <summary>
		/// Values are the live customSetting elements, so changing an attribute on one edits the
		/// document that Save writes.
		/// </summary>
		private	static System.Collections.Generic.SortedList<string, System.Xml.XmlElement>
																	m_slGameSettings;
		// key can not be used, key will be blocked.
		public	static System.Collections.Generic.SortedList<string, bool>
																	m_slProtectOnlyKeys;
		
		/// <summary>
		/// Major Windows NT version; left at 0 on other platforms.
		/// </summary>
		private static int											m_iWindows = 0;
		// folder location of My Games.
		private static string										m_sMyGames;
		// Full screen.
		private static bool											m_bFullScreen = false;
		// Should the mouse be locked to the program.
		private static bool											m_bLockMouse = true;
		// The last game played.
		private static string										m_sLastGame;
		// The volume of the game.
		private static float										m_fVolume = .5f;
		// How fast the mouse moves.
		private static float										m_fMouseSpeed = 1.0f;
		// Default is FullScreen mode.
		private static DisplaySetting								dsFullScreen;
		// Default is Windowed mode.
		private static DisplaySetting								dsWindowed;
		// should We defuault to software rendering.
		private static bool											m_bSoftwareRender = false;
		
		
		/// <summary>
		/// This will return the My Games directory.
		/// </summary>
		public static string MyGamesDir { get { return m_sMyGames; } }
		
		/// <summary>
		/// Are we in full screen mode.
		/// </summary>
		public static bool IsFullScreen
		{
			get { return m_bFullScreen; }
			set { m_bFullScreen = value; }
		}
		
		/// <summary>
		/// Should the mouse be locked to the window.
		/// </summary>
		public static bool IsLockMouse
		{
			get { return m_bLockMouse; }
			set { m_bLockMouse = value; }
		}
		
		/// <summary>
		/// what was the last game the player played. 
		/// </summary>
		public static string LastGame
		{
			get { return m_sLastGame; }
			set { m_sLastGame = value; }
		}
		
		/// <summary>
		/// What is the game's volume.
		/// </summary>
		public static float Volume
		{
			get { return m_fVolume; }
			set { m_fVolume = value; }
		}
		
		/// <summary>
		/// how fast the mouse should move.
		/// </summary>
		public static float MouseSpeed
		{
			get { return m_fMouseSpeed; }
			set { m_fMouseSpeed = value; }
		}
		
		/// <summary>
		/// What is the default full screen size.
		/// </summary>
		public static DisplaySetting FullScreen
		{
			get { return dsFullScreen; }
		}
		
		/// <summary>
		/// What is the default window size.
		/// </summary>
		public static DisplaySetting Windowed
		{
			get { return dsWindowed; }
		}
		
		/// <summary>
		/// Is software rendering.
		/// </summary>
		public static bool IsSoftwareRender { get { return m_bSoftwareRender; } }
		
		/// <summary>
		/// Runs once, on first use of GameConfig. The version check only logs and never stops
		/// start-up. Any exception while loading is logged and swallowed, so settings not yet read
		/// keep their defaults.
		/// </summary>
		static GameConfig()
		{
			System.OperatingSystem os = System.Environment.OSVersion;
			FWDebug.Info(os.VersionString);
			switch (os.Platform)
			{
				case System.PlatformID.Win32NT:{
					m_iWindows = os.Version.Major;
					// Major versions above 6 match no case and log nothing.
					switch(os.Version.Major)
					{
						case 3:
						case 4:{
							FWDebug.Error(os.VersionString);
							FWDebug.Error("This version of windows is not supported.");
							break;
						}
						case 5:{
							switch(os.Version.Minor)
							{
								case 0:{
									FWDebug.Error(os.VersionString);
									FWDebug.Error("This version of windows is not supported.");
									break;
								}
								case 1:{
									FWDebug.Info("Windows XP");
									break;
								}
								default:{
									FWDebug.Info("This version of windows is untested.");
									break;
								}
							} break;
						}
						case 6:{
							switch(os.Version.Minor)
							{
								case 0:{
									FWDebug.Info("Windows Vista");
									break;
								}
								case 1:{
									FWDebug.Info("Windows 7");
									break;
								}
								default:{
									FWDebug.Info("This version of windows is untested.");
									break;
								}
							} break;
						}
					} break;
				}
				default:{
					FWDebug.Error("Invalid windows version.");
					break;
				}
			}
			
			try
			{
			FWDebug.Info("Game config.");
			// Create the xml document.
			m_slGameSettings	= new System.Collections.Generic.SortedList<string, System.Xml.XmlElement>();
			// create the block keys list.
			m_slProtectOnlyKeys	= new System.Collections.Generic.SortedList<string, bool>();
			// Create the display settings.
			dsFullScreen		= new DisplaySetting();
			dsWindowed			= new DisplaySetting();
			
			// there has been a request that it shouldn't save to the program files directory.
			// get the my games directory. For both XP and Vista/Win7, both are the same.
			FWDebug.Info("Get Local Application Data.");
			// Per-user local application data. The two folders below it are created if missing.
			m_sMyGames = System.Environment.GetFolderPath( System.Environment.SpecialFolder.LocalApplicationData);

			// check selnenia in the my games directory.
			FWDebug.Info("Check for Selnenia.");
			m_sMyGames += "/Selnenia Entertainment";
			if(!System.IO.Directory.Exists(m_sMyGames))
			{
				System.IO.Directory.CreateDirectory(m_sMyGames);
			}
			// check My Ivy League Baby in my games directory.
			FWDebug.Info("Check for My Ivy League Baby.");
			m_sMyGames += "/My Ivy League Baby";
			if(!System.IO.Directory.Exists(m_sMyGames))
			{
				System.IO.Directory.CreateDirectory(m_sMyGames);
			}
			
			// create the xml document.
			FWDebug.Info("Check for configuration file.");
			m_xml = new System.Xml.XmlDocument();
			// On first run, the default file (relative to the working directory) is copied into
			// the user folder. Later runs read only that copy, so changes to the default file do
			// not reach existing users.
			if(!System.IO.File.Exists(m_sMyGames + CONFIGURATION))
			{
				m_xml.Load(@"XmlFiles/Configuration.xml");
				m_xml.Save( m_sMyGames + CONFIGURATION );
			}
			else
			{
				m_xml.Load( m_sMyGames + CONFIGURATION );
			}
			
			FWDebug.Info("Load config file.");
			LoadXML();
			
			// Done.
			}
			catch(System.Exception e)
			{ FWDebug.Error(e); }
		}
		
		/// <summary>
		/// Load the xml file.
		/// </summary>
		private static void LoadXML()
		{
			// Every attribute is optional, and a missing one keeps the field default. For the
			// flags, only the exact text "0" means false; any other value, including "false" or an
			// empty string, means true.
			System.Xml.XmlElement xeRoot = m_xml.DocumentElement;
			
			if(xeRoot.HasAttribute("fullScreen"))
			{
				// Yes it is fullscreen.
				if(xeRoot.GetAttribute("fullScreen") == "0") IsFullScreen = false;
				else IsFullScreen = true;
			}
			
			if(xeRoot.HasAttribute("lockMouse"))
			{
				// Yes it should be locked.
				if(xeRoot.GetAttribute("lockMouse") == "0") IsLockMouse = false;
				else IsLockMouse = true;
			}
			
			if(xeRoot.HasAttribute("softwareRender"))
			{
				// Yes is software rendering.
				if(xeRoot.GetAttribute("softwareRender") == "0")
					m_bSoftwareRender = false;
				else
					m_bSoftwareRender = true;
			}
			
			if(xeRoot.HasAttribute("lastGame"))
				m_sLastGame = xeRoot.GetAttribute("lastGame");
			
			// Invariant culture, so "0.50" reads the same on systems that use a comma as decimal
			// separator. Save writes two decimals, so 0.333 comes back as 0.33.
			if(xeRoot.HasAttribute("volume"))
				m_fVolume = (float)System.Convert.ToDouble(xeRoot.GetAttribute("volume"), System.Globalization.CultureInfo.InvariantCulture);
			
			if(xeRoot.HasAttribute("mouseSpeed"))
				m_fMouseSpeed = (float)System.Convert.ToDouble(xeRoot.GetAttribute("mouseSpeed"), System.Globalization.CultureInfo.InvariantCulture);			
			
			System.Xml.XmlNodeList xlDisplay = xeRoot.SelectNodes("display");
			
			foreach(System.Xml.XmlNode xn in xlDisplay)
			{
				System.Xml.XmlElement xe = (System.Xml.XmlElement)xn;
				// Elements with any other type, or none, are ignored. Convert.ToInt32 throws on
				// non-numeric text, which ends loading and skips the remaining settings.
				switch(xe.GetAttribute("type"))
				{
					case "FullScreen":
					{
						if(xe.HasAttribute("width"))
							dsFullScreen.Width = System.Convert.ToInt32(xe.GetAttribute("width"));
						
						if(xe.HasAttribute("height"))
							dsFullScreen.Height = System.Convert.ToInt32(xe.GetAttribute("height"));
						
						break;
					}
					case "Windowed":
					{
						if(xe.HasAttribute("width"))
							dsWindowed.Width = System.Convert.ToInt32(xe.GetAttribute("width"));
						
						if(xe.HasAttribute("height"))
							dsWindowed.Height = System.Convert.ToInt32(xe.GetAttribute("height"));						
						
						break;
					}
				}
			}
			
			// Protect only keys.
			InitializeProtectOnlyKeys();
			
			#region ProtectOnlyKeys
			// The defaults are added first, so values in protectOnlyBlock override them, and names
			// not among the defaults are added. A missing block is created so that Save always
			// finds one.
			System.Xml.XmlElement xePO		= (System.Xml.XmlElement)xeRoot.SelectSingleNode("protectOnlyBlock");
			
			// does the node exist.
			if(xePO != null)
			{	// for each attirbute
				for(int i = 0; i < xePO.Attributes.Count; i++)
				{	// if the key exists.
					if(m_slProtectOnlyKeys.ContainsKey(xePO.Attributes[i].LocalName))
					{	
						m_slProtectOnlyKeys[xePO.Attributes[i].LocalName] = (xePO.Attributes[i].Value == "0") ? false : true;
					}// else we add it.
					else
					{
						m_slProtectOnlyKeys.Add(xePO.Attributes[i].LocalName,
						                        (xePO.Attributes[i].Value == "0") ? false : true);
					}
				}
			}
			else // the attribute doesn't exist. create it.
			{
				System.Xml.XmlElement xeFO = m_xml.CreateElement("protectOnlyBlock");
				m_xml.DocumentElement.AppendChild(xeFO);
			}
			#endregion
			
			// Custom Settings
			System.Xml.XmlNodeList xlcsKeys = xeRoot.SelectNodes("customSetting");
			// A customSetting without settingName is dropped from the document. A repeated
			// settingName makes Add throw, which the static constructor logs.
			foreach(System.Xml.XmlNode xn in xlcsKeys)
			{
				System.Xml.XmlElement xe = (System.Xml.XmlElement)xn;
				if(xe.HasAttribute("settingName"))
				{
					m_slGameSettings.Add(xe.GetAttribute("settingName"),xe);
				} else {
					xeRoot.RemoveChild(xe);
				}
			}
		}
		
		/// <summary>
		/// Save the xml settings.
		/// </summary>
		public static void Save()
		{
			// softwareRender is read but not written here, so the file keeps its value.
			System.Xml.XmlElement xeRoot = m_xml.DocumentElement;
			
			// Save the full screen option.
			xeRoot.SetAttribute("fullScreen", IsFullScreen ? "1" : "0");
			// Save the lock mouse option.
			xeRoot.SetAttribute("lockMouse", IsLockMouse ? "1" : "0");
			// Save the last game played.
			xeRoot.SetAttribute("lastGame", m_sLastGame);
			// Save the Volume option.
			xeRoot.SetAttribute("volume", m_fVolume.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
			// Save the mouse speed option.
			xeRoot.SetAttribute("mouseSpeed", m_fMouseSpeed.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
			
			// Save Display Size if it has changed.
			System.Xml.XmlNodeList xlDisplay = xeRoot.SelectNodes("display");
			
			// Sizes are written only into display elements already in the file; none are added.
			foreach(System.Xml.XmlNode xn in xlDisplay)
			{
				System.Xml.XmlElement xe = (System.Xml.XmlElement)xn;
				switch(xe.GetAttribute("type"))
				{
					case "FullScreen":
					{
						xe.SetAttribute("width", dsFullScreen.Width.ToString());
						xe.SetAttribute("height", dsFullScreen.Height.ToString());
						break;
					}
					case "Windowed":
					{
						xe.SetAttribute("width", dsWindowed.Width.ToString());
						xe.SetAttribute("height", dsWindowed.Height.ToString());
						break;
					}
				}
			}
			
			#region ProtectOnlyKeys
			// Get the protect only key block.
			System.Xml.XmlElement xePO	=
				(System.Xml.XmlElement)xeRoot.SelectSingleNode("protectOnlyBlock");
			
			// update protect only keys.
			foreach(string key in m_slProtectOnlyKeys.Keys)
			{	// does it have the attribute.
				// protectOnlyBlock exists here because LoadXML creates it when missing.
				if(xePO.HasAttribute(key))
				{	// set it.
					xePO.SetAttribute(key, (m_slProtectOnlyKeys[key] ? "1" : "0"));
				}
				else // does not have it, Create a new one.
				{
					System.Xml.XmlAttribute xa = m_xml.CreateAttribute(key);
					xa.Value = (m_slProtectOnlyKeys[key] ? "1" : "0");
					xePO.Attributes.Append(xa);
				}
			}
			#endregion
			
			// Saves the data.
			m_xml.Save( m_sMyGames + CONFIGURATION );
		}	// End GameConfig.Save()
		
		/// <summary>
		/// Get a custom setting.
		/// </summary>
		/// <param name="node">The node to retrieve.</param>
		/// <param name="setting">The setting to look for.</param>
		/// <param name="sDefault">The default value to set.</param>
		/// <returns>The correct setting.</returns>
		#region GetCustomSetting(string, string, string)
		public static string GetCustomSetting(string node, string setting, string sDefault)
		{
			// check to see if it contains the node.
			if(m_slGameSettings.ContainsKey(node))
			{
				// A missing node or setting is recorded with sDefault. The default then reaches
				// the file on the next Save, and later calls return it.
				System.Xml.XmlElement xnTemp = m_slGameSettings[node];
				if(xnTemp.HasAttribute(setting))
				{
					return xnTemp.GetAttribute(setting);
				}
			}
			
			// set a default value.
			SetCustomSetting(node, setting, sDefault);
			// return the default value.
			return sDefault;
		}
		#endregion
		
		/// <summary>
		/// Set a custom setting to our records.
		/// </summary>
		/// <param name="node">The node to find.</param>
		/// <param name="setting">the setting to find of the node.</param>
		/// <param name="value">The value to add.</param>
		#region SetCustomSetting(string, string, string)
		public static void SetCustomSetting(string node, string setting, string value)
		{
			// The customSetting element and its list entry are created together, so the list and
			// the document stay in step.
			System.Xml.XmlElement xe = null;
			
			// See if it contains node to begin with.
			if(!m_slGameSettings.ContainsKey(node))
			{	
				xe = m_xml.CreateElement("customSetting");
				xe.SetAttribute("settingName", node);
				m_xml.DocumentElement.AppendChild(xe);
				// add to the sorted list.
				m_slGameSettings.Add(node, xe);
			}
			else // get the node.
			{
				xe = m_slGameSettings[node];
			}
			
			// Now that we have the node, set it.
			xe.SetAttribute(setting, value);
		}
		#endregion
		
		/// <summary>
		/// Initialize the teh block keys list settings.
		/// </summary>
		public static void InitializeProtectOnlyKeys()
		{
			// add the keys.
			m_slProtectOnlyKeys.Add("F1", true); m_slProtectOnlyKeys.Add("F2", true); m_slProtectOnlyKeys.Add("F3", true);
			// Add throws on a key already present, so these defaults can be added only once per
			// list.
			m_slProtectOnlyKeys.Add("F4", true); m_slProtectOnlyKeys.Add("F5", true); m_slProtectOnlyKeys.Add("F6", true);
			m_slProtectOnlyKeys.Add("F7", true); m_slProtectOnlyKeys.Add("F8", true); m_slProtectOnlyKeys.Add("F9", true);
			m_slProtectOnlyKeys.Add("F10", true); m_slProtectOnlyKeys.Add("F11", true); m_slProtectOnlyKeys.Add("F12", true);
			m_slProtectOnlyKeys.Add("TAB", true); m_slProtectOnlyKeys.Add("SHIFT", true); m_slProtectOnlyKeys.Add("ENTER", true);
			m_slProtectOnlyKeys.Add("INSERT", true); m_slProtectOnlyKeys.Add("DELETE", true); m_slProtectOnlyKeys.Add("HOME", true);
			m_slProtectOnlyKeys.Add("END", true); m_slProtectOnlyKeys.Add("PAGEUP", true); m_slProtectOnlyKeys.Add("PAGEDOWN", true);
			m_slProtectOnlyKeys.Add("ARROWUP", true); m_slProtectOnlyKeys.Add("ARROWLEFT", true); m_slProtectOnlyKeys.Add("ARROWRIGHT", true);
			m_slProtectOnlyKeys.Add("ARROWDOWN", true); m_slProtectOnlyKeys.Add("ESC", true); m_slProtectOnlyKeys.Add("BACKSPACE", true);
			m_slProtectOnlyKeys.Add("SPACEBAR", true);
		}
		
		/// <summary>
		/// It will check to see if a key is in the list and if it can be blocked. 
		/// </summary>
		/// <returns>returns true if key is found and can be blocked.</returns>
		public static bool BlockProtectOnlyKey(string key)
		{
			// Keys not in the list are never blocked.
			return m_slProtectOnlyKeys.ContainsKey(key) && m_slProtectOnlyKeys[key];
		}
		
		/// <summary>
		/// Set if a key can be blocked or not.
		/// </summary>
		public static void SetProtectOnlykey(string key, bool value)
		{
			// Unlike the initial Add calls, this updates an existing key instead of throwing.
			if(m_slProtectOnlyKeys.ContainsKey(key))
				m_slProtectOnlyKeys[key] = value;
			else
				m_slProtectOnlyKeys.Add(key, value);
		}
		
		/// <summary>
		/// custom data container
		/// </summary>
		public class DisplaySetting
		{
			// local variables.
			protected int iWidth, iHeight;
			
			/// <summary>
			/// Width and Height stay 0 unless the file provides them.
			/// </summary>
			public int Width 
			{
				get { return iWidth; }
				set { iWidth = value; }
			}
			
			public int Height
			{
				get { return iHeight; }
				set { iHeight = value; }
			}
		}	// End GameConfig.DisplaySetting
	}
}
