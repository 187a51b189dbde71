using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;

namespace CYNORIA
{
	/// <summary>
	/// Provides access to the configuration settings from the Settings.xml file
	/// </summary>
	public static class FWSettings{
		/// <summary>
		/// The relative location of the configuration xml file
		/// </summary>
		private const string CONFIGURATION = @"/XmlFiles/Settings.xml";
		/// <summary>
		/// The settings xml node name
		/// </summary>
		private const string SETTING = "setting";
		/// <summary>
		/// The settings node name xml attribute value
		/// </summary>
		private const string SETTING_NAME = "name";

		/// <summary>
		/// The configuration xml document
		/// </summary>
		private static XmlDocument m_xml;
		/// <summary>
		/// A temporary storage of the settings in the configuration file
		/// </summary>
		private static SortedList<string, XmlElement> m_slSettings;
		/// <summary>
		/// The full rooted path location of the executing assembly
		/// </summary>
		private static string _installPath = string.Empty;

		/// <summary>
		/// The directory of the executing assembly. The static constructor also makes it the
		/// current directory.
		/// </summary>
		public static string Path
		{
			get{return _installPath;}
		}

		/// <summary>
		/// static constructor, sets paths, reads xml and parses into temporary variables
		/// </summary>
		static FWSettings(){
			//Get the full path to the executing assembly
			_installPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

			// Removes six characters: the five of "file:" plus the one character after them.
			if (_installPath.StartsWith("file:"))
			{
				_installPath = _installPath.Remove(0, 6);
			}
			// From here on, relative paths such as "ScreenShots" resolve against the install
			// directory.
			Directory.SetCurrentDirectory(_installPath);


			//setup the setting storage
			m_slSettings = new SortedList<string, XmlElement>();
			//open the configuration file
			m_xml = new XmlDocument();
			// External resources referenced by the file are not resolved while loading.
			m_xml.XmlResolver = null;
			// CONFIGURATION begins with "/", so it is appended to the install path directly. If
			// this throws, the type fails to initialise and every later use of FWSettings throws
			// TypeInitializationException.
			m_xml.Load(_installPath+CONFIGURATION);
			//get the root node
			XmlElement root = m_xml.DocumentElement;
			//get all the setting nodes
			XmlNodeList xmlSettings = root.SelectNodes(SETTING);
			// A duplicate setting name makes SortedList.Add throw, which also fails type
			// initialisation.
			foreach (XmlNode xml_n in xmlSettings){
				XmlElement xmlSetting = (XmlElement)xml_n;
				//ensure the setting has a name
				if (xmlSetting.HasAttribute(SETTING_NAME)) {
					//store the setting into the temporary sortedlist
					m_slSettings.Add(xmlSetting.GetAttribute(SETTING_NAME), xmlSetting);
				}
				else {
					//remove any settings that don't have names 
					//as they only serve to cause problems
					root.RemoveChild(xmlSetting);
				}
			}
		}

		/// <summary>
		/// Gets the specified setting, based on the setting node name, and 
		/// the setting attribute. 
		/// </summary>
		/// <param name="node">The name of the configuration node</param>
		/// <param name="setting">The name of the configuration attribute</param>
		/// <param name="sDefault">The value to return if not found, and also set the setting to</param>
		/// <returns></returns>
		public static string GetSetting(string node, string setting, string sDefault )
		{
			// A miss writes the default back and saves the whole file, so every lookup of an
			// absent setting costs a disk write.
			if (m_slSettings.ContainsKey(node))
			{
				XmlElement settingNode = m_slSettings[node];
				if (settingNode.HasAttribute(setting))
				{
					return settingNode.GetAttribute(setting);
				}
			}
			SetSetting(node, setting, sDefault);
			return sDefault;
		}

		/// <summary>
		/// Sets the specified setting value to whatever is provided
		/// </summary>
		/// <param name="node">the configuration node name</param>
		/// <param name="setting">the configuration setting name</param>
		/// <param name="value">the value to set it to</param>
		public static void SetSetting(string node, string setting, string value)
		{
			XmlElement settingNode = null;
			// A new element is cached as well as appended, so later lookups find it without
			// searching the document again.
			if (!m_slSettings.ContainsKey(node))
			{
				settingNode = m_xml.CreateElement(SETTING);
				settingNode.SetAttribute(SETTING_NAME, node);
				m_xml.DocumentElement.AppendChild(settingNode);
				m_slSettings.Add(node, settingNode);
			}
			else
			{
				settingNode = m_slSettings[node];
			}
			settingNode.SetAttribute(setting, value);
			// The whole document is saved on every call.
			m_xml.Save(_installPath + CONFIGURATION);
		}

	}
}
