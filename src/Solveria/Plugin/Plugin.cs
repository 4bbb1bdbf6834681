/*
 * Locates a bundle's PackageContents.xml, checking the program plugins folder before the
 * application one. It then reads the attributes of the first node named ApplicationPackage into a
 * Plugin record.
 */
using System.Xml;
using System.IO;

namespace Solveria.Plugin
{
	public class Plugin
	{
		public string Author { get; set; }
		public string AutodeskProduct { get; set; }
		public string Name { get; set; }
		public string AppVersion { get; set; }
		public string ProductCode { get; set; }
		public string UpgradeCode { get; set; }
		public string XmlFile { get; set; }

		public override string ToString() => base.ToString();
	}

	public class PluginManager
	{
		const string PACKAGE_XML = "PackageContents.xml";
		
		public PluginManager()
		{
		}

		/// <summary>
		/// Picks the program folder only when it holds the package file for
		/// Common.Settings.PluginDir; otherwise it returns the app folder without checking that
		/// one.
		/// </summary>
		string GetPluginsDir()
		{
			if (File.Exists(Common.Settings.PluginsProgramDir + Common.Settings.PluginDir +"\\"+ PACKAGE_XML))
			{
				return Common.Settings.PluginsProgramDir;
			}
			else
			{
				return Common.Settings.PluginsAppDir;
			}				
		}
		/// <summary>
		/// Returns null when neither folder holds the package file; the program folder wins when
		/// both do.
		/// </summary>
		public Plugin GetPlugin(string bundleName)
		{
			Plugin plugin = null;

			string pluginPath = Common.Settings.PluginsProgramDir + bundleName + "\\" + PACKAGE_XML;
			string localPluginPath = Common.Settings.PluginsAppDir + bundleName + "\\" + PACKAGE_XML;

			if (File.Exists(pluginPath))
			{
				return GetPluginFromPackage(pluginPath);
			}
			else if (File.Exists(localPluginPath))
			{
				return GetPluginFromPackage(localPluginPath);
			}

			return plugin;
		}
		
		Plugin GetPluginFromPackage(string fileName)
        {
			using (XmlReader reader = XmlReader.Create(fileName))
			{
				while (reader.Read())
				{
					// A file without such a node yields null, and a malformed file makes Read
					// throw; absent attributes come back as null properties.
					if (reader.Name == "ApplicationPackage")
                    {
						return new Plugin
						{
							AutodeskProduct = reader.GetAttribute("AutodeskProduct"),
							Author = reader.GetAttribute("Author"),
							Name = reader.GetAttribute("Name"),
							AppVersion = reader.GetAttribute("AppVersion"),
							ProductCode = reader.GetAttribute("ProductCode"),
							UpgradeCode = reader.GetAttribute("UpgradeCode"),
							XmlFile = fileName
						};
					}
				}
			}

			return null;
		}
	}
}
