/*
 * Stores and reads per-document project settings as a JSON string for the add-on and mirrors
 * selected keys onto Revit's ProjectInformation and SiteLocation. Reads and writes are deferred
 * through RevitEvent, which hands the work a UIApplication, and both end by reporting to the
 * caller's callback. A write first saves the raw JSON through InfoGenerator and then copies name,
 * address, author, coordinates and client name into the model, all inside one transaction. A read
 * loads that JSON and then overwrites the mirrored keys with the model's current values, so the
 * model wins wherever the two differ.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Solveria.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Solveria.Addon
{
	/// <summary>
	/// Singleton settings provider; the private constructor leaves Instance as the only way to get
	/// one, and RevitAddon.CreateProjectSettings hands that instance to the base add-on.
	/// </summary>
	class ProjectSettingsCS : MelroBex.ProjectSettings
	{
		/// <summary>
		/// RevitAddon's DocumentChanged handler skips transactions with this name so that saving
		/// settings is not reported back as a settings change.
		/// </summary>
		public static string SavingSettingsTransactionName = "SolveRia Tools - saving settings";

		/// <summary>
		/// Lazy&lt;T&gt; in its default mode creates the single instance once, on first access to
		/// Instance, even if several threads ask at the same time.
		/// </summary>
		private static readonly Lazy<ProjectSettingsCS> initializer = new Lazy<ProjectSettingsCS>(() => new ProjectSettingsCS());
		public static ProjectSettingsCS Instance { get { return initializer.Value; } }

		/// <summary>
		/// Keyed by Document instance, so a document with no stored GUID gets the same generated
		/// GUID on every read in this session until settings containing it are saved.
		/// </summary>
		private Dictionary<Document, string> guidCache = new Dictionary<Document, string>();

		ProjectSettingsCS() { }

		/// <summary>
		/// Reports success with a newly constructed TPoint3D, so no coordinate offset is taken from
		/// the Revit model.
		/// </summary>
		public override bool GetCoordinateSystemOffset(out MelroBex.TPoint3D offset)
		{
			offset = new MelroBex.TPoint3D();
			return true;
		}

		public override void ReadSystemProperties(MelroBex.JsonCompletedCallback callback)
		{
			RevitEvent.Raise((app) =>
			{
				// With no open document the callback gets only the status code and no settings
				// object.
				if (app.ActiveUIDocument == null || app.ActiveUIDocument.Document == null)
				{
					callback.Completed(0);
					return;
				}
				callback.Completed(this.GetDocumentSettings(app.ActiveUIDocument.Document), 0);
			});
		}

		/// <summary>
		/// Only schedules the work; DoWriteSystemProperties runs later inside the RevitEvent call
		/// and reports through the callback.
		/// </summary>
		public override void WriteSystemProperties(JObject properties, MelroBex.IntCompletedCallback callback)
		{
			RevitEvent.Raise((app) =>
			{
				this.DoWriteSystemProperties(app, properties, callback);
			});
		}

		/// <summary>
		/// Public so code already running in a Revit API context can save directly; callers must
		/// pass a UIApplication whose active document is the target.
		/// </summary>
		public void DoWriteSystemProperties(UIApplication app, JObject jsonProperties, MelroBex.IntCompletedCallback callback)
		{
			if (jsonProperties == null || app.ActiveUIDocument == null || app.ActiveUIDocument.Document == null)
			{
				callback.Completed(0);
				return;
			}
		  Document doc = app.ActiveUIDocument.Document;
			using (Transaction t = new Transaction(doc))
			{
				// The transaction name matches one of the names RevitAddon's DocumentChanged
				// handler ignores, so this save does not raise ProjectSettingsChanged.
				t.Start(LocalizedStrings.Save_settings_action);
				InfoGenerator generator = new InfoGenerator();
				// The full JSON is stored before any field is mapped, so keys not mapped below
				// survive and GetDocumentSettings can return them later.
				generator.SaveSettingData(doc, jsonProperties.ToString(Formatting.None));

			  if (jsonProperties.ContainsKey("PROJECTNAME")) { doc.ProjectInformation.Name = jsonProperties["PROJECTNAME"] != null ? jsonProperties["PROJECTNAME"].ToString() : String.Empty; }
			  // Semicolons become line breaks here and are turned back by GetDocumentSettings,
			  // e.g. "Street 1;City" is stored as two lines and read back as "Street 1;City".
			  if (jsonProperties.ContainsKey("SITEFULLADDRESS")) { doc.ProjectInformation.Address = jsonProperties["SITEFULLADDRESS"] != null ? jsonProperties["SITEFULLADDRESS"].ToString().Replace(";", "\n") : String.Empty; }
			  if (jsonProperties.ContainsKey("AUTHOR")) { doc.ProjectInformation.Author = jsonProperties["AUTHOR"] != null ? jsonProperties["AUTHOR"].ToString() : String.Empty; }
			  // Any failure, whether converting a token to double or assigning to SiteLocation, is
			  // swallowed; a failed latitude also skips longitude.
			  try
			  {
				// JSON holds degrees and Revit holds radians: 90 becomes 90 / 180 * PI = PI/2.
				if (jsonProperties.ContainsKey("PLACE_LATITUDE")) { doc.SiteLocation.Latitude = (double)jsonProperties["PLACE_LATITUDE"] / 180 * Math.PI; }
				if (jsonProperties.ContainsKey("PLACE_LONGITUDE")) { doc.SiteLocation.Longitude = (double)jsonProperties["PLACE_LONGITUDE"] / 180 * Math.PI; }
			  }
			  catch { }

			  // Parts are appended in a fixed order, each followed by a space, and missing keys
			  // are skipped; prefix "P", given "G" and family "F" yield "P G F" after trimming.
			  String clientName = "";
			  if (jsonProperties.ContainsKey("CLIENT_PREFIXTITLE")) { clientName = String.Format("{0} ", jsonProperties["CLIENT_PREFIXTITLE"]); }
			  if (jsonProperties.ContainsKey("CLIENT_GIVENNAME")) { clientName += String.Format("{0} ", jsonProperties["CLIENT_GIVENNAME"]); }
			  if (jsonProperties.ContainsKey("CLIENT_MIDDLENAME")) { clientName += String.Format("{0} ", jsonProperties["CLIENT_MIDDLENAME"]); }
			  if (jsonProperties.ContainsKey("CLIENT_FAMILYNAME")) { clientName += String.Format("{0} ", jsonProperties["CLIENT_FAMILYNAME"]); }
			  if (jsonProperties.ContainsKey("CLIENT_SUFFIXTITLE")) { clientName += String.Format("{0} ", jsonProperties["CLIENT_SUFFIXTITLE"]); }
			  // ClientName is left untouched when none of the client keys is present.
			  if (clientName.Length > 0) { doc.ProjectInformation.ClientName = clientName.Trim(); }

				t.Commit();
			}
			callback.Completed(0);
		}

		/// <summary>
		/// Builds the settings returned to the add-on: stored JSON, or an empty object when nothing
		/// is stored, then a GUID and the model's current values layered on top.
		/// </summary>
		internal JObject GetDocumentSettings(Document curDoc)
		{
			InfoGenerator generator = new InfoGenerator();
			JObject settings = null;
			if (generator.HasSettingData(curDoc))
			{
				String data = generator.GetSettingData(curDoc);
				if (data != null)
				{
					settings = JObject.Parse(data);
				}
			}

			if (settings == null)
			{
				settings = new JObject();
			}

			// A GUID already in the stored JSON always wins over the cache.
			if (!settings.ContainsKey("GUID"))
			{
				String guid;
				if (!this.guidCache.TryGetValue(curDoc, out guid))
				{
					guid = Guid.NewGuid().ToString();
					this.guidCache[curDoc] = guid;
				}
				settings["GUID"] = guid;
			}
			settings["AUTHOR"] = curDoc.ProjectInformation.Author;
		  settings["PROJECTNAME"] = curDoc.ProjectInformation.Name;
		  // A null address becomes an empty string; otherwise line breaks are turned into
		  // semicolons, the reverse of the write path.
		  settings["SITEFULLADDRESS"] = curDoc.ProjectInformation.Address != null ? curDoc.ProjectInformation.Address.Replace("\n", ";") : String.Empty;
			// the client name is written composed of these parts: kept while they still compose it, else the whole name is the given name
			String[] clientKeys = { "CLIENT_PREFIXTITLE", "CLIENT_GIVENNAME", "CLIENT_MIDDLENAME", "CLIENT_FAMILYNAME", "CLIENT_SUFFIXTITLE" };
			String clientName = "";
			foreach (String key in clientKeys) { if (settings.ContainsKey(key)) { clientName += String.Format("{0} ", settings[key]); } }
			// If the stored parts "P", "G", "F" give "P G F" and ClientName still equals that, the
			// parts stay; if ClientName was changed in Revit to "X Y", all parts are dropped and
			// CLIENT_GIVENNAME holds "X Y".
			if (clientName.Length == 0 || clientName.Trim() != curDoc.ProjectInformation.ClientName)
			{
				foreach (String key in clientKeys) { settings.Remove(key); }
				settings["CLIENT_GIVENNAME"] = curDoc.ProjectInformation.ClientName;
			}
			// Radians back to degrees; if SiteLocation throws, the coordinate keys keep whatever
			// the stored JSON had.
			try
			{
				settings["PLACE_LATITUDE"] = curDoc.SiteLocation.Latitude * 180 / Math.PI;
				settings["PLACE_LONGITUDE"] = curDoc.SiteLocation.Longitude * 180 / Math.PI;
			}
			catch { }

			return settings;
		}

	}
}
