/*
 * Connects the MelroBex add-on base to the Revit host. The constructor loads the plugin, publishes
 * the static Instance, reads language and region, starts RevitEvent, and places a helper button
 * whose availability class is polled by Revit; after start-up that button is moved to the Quick
 * Access Toolbar. Document and view events track the active project document by hash code and
 * notify the base of opened, closed and changed projects, passing changes on to an optional
 * element synchroniser. Downloaded files are sorted into project, family and texture folders and
 * handed to the subclass's DoProcessFiles inside a RevitEvent call. TempHandler adds an HTTP route
 * that lists, reads and deletes entries under the system temp folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using System.Net;
using System.Web;
using System.Diagnostics;
using System.Windows.Interop;
using System.Threading;
using System.Globalization;

using Autodesk.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Solveria.Catalogues.Forms;

using MelroBex;
using MelroBex.Handlers;
using Solveria.Common;
using Solveria.Plugin;
using Solveria.Catalogues;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.UI.Events;

namespace Solveria.Addon
{
  /// <summary>
  /// Subclasses supply the settings GUID and the file processing; everything else here is shared
  /// wiring.
  /// </summary>
  public abstract class RevitAddon : MelroBex.Addon
  {
    internal Plugin.Plugin currentPlugin;
    TempHandler tempHandler;
    AttributeHandler attributeHandler;
    ElementSynchronizer elementSynchroniser;
    ElementHandler elementHandler;

    /// <summary>
    /// Set in the constructor; SetCurrentThreadCulture reads Lang through it, so it must not run
    /// before an add-on has been constructed.
    /// </summary>
    public static RevitAddon Instance;
    /// <summary>
    /// Hash code of the Document currently treated as the active project; 0 means none.
    /// </summary>
    int activeProjectHash;
    /// <summary>
    /// Counts uses of the saved proxy credentials; it is never reset here, so they are offered at
    /// most once per add-on instance.
    /// </summary>
    int credentialsAttemptFromSettings;
    /// <summary>
    /// Set by OpenCatalogue and passed to DoProcessFiles, so downloaded files are processed with
    /// the most recently opened catalogue command.
    /// </summary>
    string lastCommand;
    ProgressWindow progressWindow;
    AddonStatusHandler _StatusHandler;
    private readonly UIControlledApplication app;

    /// <summary>
    /// Created on first use; ElementHandler and InitAttributeHandler both go through this getter,
    /// so they share one AttributeHandler.
    /// </summary>
    public AttributeHandler AttributeHandler
    {
      get
      {
        if (this.attributeHandler == null)
        {
          this.attributeHandler = new AttributeHandler();
        }

        return this.attributeHandler;
      }
    }

    public ElementHandler ElementHandler
    {
      get
      {
        if (this.elementHandler == null)
        {
          this.elementHandler = new ElementHandler(this.AttributeHandler);
        }
        return this.elementHandler;
      }
    }

    /// <summary>
    /// Each access calls the virtual getter, so subclasses can redirect where GetExtractedFiles
    /// copies files.
    /// </summary>
    public string RvtDir { get { return this.GetRvtDir(); } }
    public string RfaDir { get { return this.GetRfaDir(); } }
    public string TextureDir { get { return this.GetTextureDir(); } }
    public Guid SettingsGuid { get { return this.GetSettingsGuid(); } }

    protected abstract Guid GetSettingsGuid();

    /// <summary>
    /// The enabler gets this instance before any ribbon item exists, and RevitEvent is initialized
    /// before the ribbon and events are set up.
    /// </summary>
    public RevitAddon(UIControlledApplication app, string configFile, BTVersion version) : base(false, false, 0, version, configFile)
    {
      SelectionHandlerCommandEnabler.Addon = this;

      this.app = app;
      LoadCurrentPlugin();
      Instance = this;
      SetLanguageBrand();
      RevitEvent.Initialize();
      HackSelectionHandler(app);
      // Failures while subscribing are swallowed, so an add-on constructed this way can run
      // without document tracking.
      try
      {
        app.ControlledApplication.DocumentClosing += ControlledApplication_DocumentClosing;
        app.ControlledApplication.DocumentOpened += ControlledApplication_DocumentOpened;
        app.ControlledApplication.DocumentChanged += ControlledApplication_DocumentChanged;

        app.ViewActivated += UIControlledApplication_ViewActivated;
      }
      catch
      {}
    }

    /// <summary>
    /// Opt-in for subclasses; until it is called elementSynchroniser is null and every event
    /// handler skips it.
    /// </summary>
    protected void UseElementSynchroniser()
    {
      this.elementSynchroniser = new ElementSynchronizer(this.app.ActiveAddInId);
      // Registered as optional, then triggered on any change and on deletion of elements passing
      // the synchroniser's filter.
      UpdaterRegistry.RegisterUpdater(this.elementSynchroniser, true);
      UpdaterRegistry.AddTrigger(this.elementSynchroniser.GetUpdaterId(), this.elementSynchroniser.GetElementFilter(), Autodesk.Revit.DB.Element.GetChangeTypeAny());
      UpdaterRegistry.AddTrigger(this.elementSynchroniser.GetUpdaterId(), this.elementSynchroniser.GetElementFilter(), Autodesk.Revit.DB.Element.GetChangeTypeElementDeletion());
    }

    /// <summary>
    /// Revit evaluates the button's AvailabilityClassName when it refreshes command availability,
    /// which is how SelectionHandlerCommandEnabler, holding this add-on, gets called.
    /// </summary>
    void HackSelectionHandler(UIControlledApplication a)
    {
      a.CreateRibbonTab(this.GetRibbonAuxName());
      Autodesk.Revit.UI.RibbonPanel panel = a.CreateRibbonPanel(this.GetRibbonAuxName(), "ModifyPanel");
      PushButtonData pbData = new PushButtonData("cmd_Dummy", string.Format("X"), Assembly.GetExecutingAssembly().Location, "Solveria.Common.SelectionHandlerButton")
      {
        AvailabilityClassName = "Solveria.Common.SelectionHandlerCommandEnabler"
      };
      panel.AddItem(pbData);
      // The ribbon items only exist in ComponentManager after start-up, so moving the button waits
      // for ApplicationInitialized.
      a.ControlledApplication.ApplicationInitialized += ControlledApplication_ApplicationInitialized;
    }

    /// <summary>
    /// Looks up the helper tab, panel and button by the IDs HackSelectionHandler used; the button's
    /// ID is built from the tab name, the panel title and the command name.
    /// </summary>
    void ControlledApplication_ApplicationInitialized(object sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
    {
      Autodesk.Windows.RibbonControl rc = ComponentManager.Ribbon;
      Autodesk.Windows.RibbonTab rt = null;
      Autodesk.Windows.RibbonPanel bar_panel = null;
      Autodesk.Windows.RibbonItem item = null;
      foreach (Autodesk.Windows.RibbonTab r in rc.Tabs)
      {
        if (r.Id == this.GetRibbonAuxName())
        {
          rt = r;
          foreach (Autodesk.Windows.RibbonPanel p in r.Panels)
          {
            if (p.Source.Title == "ModifyPanel")
            {
              bar_panel = p;
              foreach (Autodesk.Windows.RibbonItem i in p.Source.Items)
              {
                if (i.Id == @"CustomCtrl_%CustomCtrl_%" + this.GetRibbonAuxName() + @"%ModifyPanel%cmd_Dummy")
                {
                  item = i; break;
                }
              }
            }

          }
          break;
        }
      }
      if (bar_panel != null && item != null && rt != null)
      {
        // Counts non-blank IDs up to and including the print item; with [A, B,
        // ID_REVIT_FILE_PRINT, C] i ends at 3, so the button goes right after print.
        int i = 0;
        foreach (Autodesk.Windows.RibbonItem ri in ComponentManager.QuickAccessToolBar.Items)
        {
          if (!String.IsNullOrWhiteSpace(ri.Id))
          {
            i++;
            if (ri.Id == "ID_REVIT_FILE_PRINT")
            {
              break;
            }
          }
        }
        // If the print item is never reached and every item has an ID, i equals Count and the
        // button is appended instead.
        if (i < ComponentManager.QuickAccessToolBar.Items.Count)
        {
          ComponentManager.QuickAccessToolBar.InsertStandardItem(i, item);
        }
        else
        {
          ComponentManager.QuickAccessToolBar.AddStandardItem(item);
        }
        // Removing the panel leaves the button only on the Quick Access Toolbar; an empty helper
        // tab is also hidden.
        rt.Panels.Remove(bar_panel);
        if (rt.Panels.Count == 0)
        {
          rt.IsVisible = false;
        }
      }
    }

    /// <summary>
    /// Family documents never become the active project, but the synchroniser is initialized for
    /// every opened document.
    /// </summary>
    void ControlledApplication_DocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
    {
      if (e.Document != null)
      {
        if (!e.Document.IsFamilyDocument)
        {
          // Comparing hashes keeps a repeat event for the same document from firing ProjectOpened
          // twice.
          if (this.activeProjectHash != e.Document.GetHashCode())
          {
            this.activeProjectHash = e.Document.GetHashCode();
            base.ProjectOpened();
          }
        }
      }

      if (this.elementSynchroniser != null)
      {
        this.elementSynchroniser.Init(e.Document);
      }
    }

    void ControlledApplication_DocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
    {
      Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;
      if (app != null)
      {
        //the app is being closed, all the docs are supposedly closed
        if (app.Documents.Size == 0)
        {
          base.CloseCefWindow();
        }
      }
      // Only closing the tracked project resets the hash and fires ProjectClosed; closing other
      // documents leaves it alone.
      if (e.Document.GetHashCode() == this.activeProjectHash)
      {
        this.activeProjectHash = 0;
        base.ProjectClosed();
      }
      if (this.elementSynchroniser != null)
      {
        this.elementSynchroniser.Clear(e.Document);
      }
    }

    void ControlledApplication_DocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
    {
      // Settings saves are skipped entirely, including the synchroniser, so writing settings never
      // echoes back as a change.
      if (e.GetTransactionNames().Contains(LocalizedStrings.Save_settings_action) || e.GetTransactionNames().Contains(ProjectSettingsCS.SavingSettingsTransactionName))
      {
        return;
      }
      ICollection<ElementId> temp = e.GetModifiedElementIds();
      Document doc = e.GetDocument();
      if (doc.ProjectInformation != null && doc.SiteLocation != null)
      {
        // Only edits to ProjectInformation or SiteLocation, the elements ProjectSettingsCS reads
        // and writes, count as a settings change.
        if (temp.Contains(doc.ProjectInformation.Id) || temp.Contains(doc.SiteLocation.Id))
        {
          base.ProjectSettingsChanged(false);
        }
      }

      if (this.elementSynchroniser != null)
      {
        this.elementSynchroniser.ProcessDocumentChanged(e);
      }
    }

    /// <summary>
    /// Activating a view of another project document switches projects: the CEF window is closed
    /// first, then the new hash is stored and ProjectOpened fires.
    /// </summary>
    void UIControlledApplication_ViewActivated(Object sender, ViewActivatedEventArgs e)
    {
      if (e.Document == null)
      {
        return;
      }
      if (!e.Document.IsFamilyDocument)
      {
        if (e.Document.GetHashCode() != this.activeProjectHash)
        {
          base.CloseCefWindow();
          this.activeProjectHash = e.Document.GetHashCode();
          base.ProjectOpened();
        }
      }
    }

    /// <summary>
    /// Both HackSelectionHandler and ApplicationInitialized call this, so they agree on the tab ID
    /// within one process.
    /// </summary>
    string GetRibbonAuxName()
    {
      return Settings.CurrentAssemblyDirName.GetHashCode().ToString() + "_aux";
    }

    void LoadCurrentPlugin()
    {
      if (this.currentPlugin == null)
      {
        PluginManager pluginManager = new PluginManager();
        this.currentPlugin = pluginManager.GetPlugin(Settings.PluginDir);
      }
    }

    public String Lang { get; private set; }
    public String Region { get; private set; }

    /// <summary>
    /// Sets both culture and UI culture of the calling thread only; other threads keep their own.
    /// </summary>
    public static void SetCurrentThreadCulture()
    {
      var culture = System.Globalization.CultureInfo.GetCultureInfo(GetCultureName(Instance.Lang));
      System.Threading.Thread.CurrentThread.CurrentCulture = culture;
      System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
    }

    /// <summary>
    /// An empty "lang" falls back to "cs"; an empty "region" is derived from the language, e.g.
    /// "de" gives "DE".
    /// </summary>
    private void SetLanguageBrand()
    {
      MelroBex.Config conf = new MelroBex.Config();

      this.Lang = conf.GetProperty("lang");
      if (this.Lang == "")
      {
        this.Lang = "cs";
      }
      this.Region = conf.GetProperty("region");
      if (this.Region == "")
      {
        this.Region = GetNaturalRegion(this.Lang);
      }
    }

    /// <summary>
    /// Uses LocalizationManager's full code when its short code equals lang exactly; otherwise
    /// builds one, e.g. "fr" gives "fr-FR" and an unlisted "it" gives "it-GB".
    /// </summary>
    public static String GetCultureName(String lang)
    {
      LanguageInfo languageInfo = LocalizationManager.GetLang(lang);
      if (languageInfo != null && languageInfo.iShortCode == lang)
      {
        return languageInfo.iFullCode;
      }
      return lang + '-' + GetNaturalRegion(lang);
    }

    private static string GetNaturalRegion(string lang)
    {
      switch (lang)
      {
        case "cs": return "CZ";
        case "en": return "GB";
        case "de": return "DE";
        case "sl": return "SI";
        case "hr": return "HR";
        case "fr": return "FR";
        case "es": return "ES";
        case "pl": return "PL";
        default: return "GB";
      }
    }

    protected virtual String GetRvtDir()
    {
      return Settings.FilesDir;
    }

    protected virtual String GetRfaDir()
    {
      return Settings.FamiliesDir;
    }

    protected virtual String GetTextureDir()
    {
      return Settings.TextureDir;
    }

    public event EventHandler OnLocalizationChanged;

    /// <summary>
    /// Lang and Region are re-read before subscribers are notified, so handlers see the new values.
    /// </summary>
    internal void LocalizationChanged()
    {
      this.SetLanguageBrand();
      LocalizationManager.ReloadLocalizations(false);
      OnLocalizationChanged?.Invoke(this, EventArgs.Empty);
    }

    public void OpenCatalogue(AddonCommand catalogue)
    {
      this.lastCommand = catalogue;
      this.ExecuteAddonCommand(catalogue, null, null);
    }

    /// <summary>
    /// The product name passed on is the plugin's, lower-cased, or "revit" when no plugin loaded.
    /// </summary>
    public virtual void Init(String brand, String serverUrl = null, bool hideOnClose = true)
    {
      IntPtr wh = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
      this.InitAddon(wh, this.currentPlugin != null ? this.currentPlugin.AutodeskProduct.ToLower() : "revit", brand, serverUrl, true);
      this.InitServer(24001);
    }

    /// <summary>
    /// Wraps the process main window in a new NativeWindow on each access; returns null while there
    /// is no main window handle.
    /// </summary>
    public static System.Windows.Forms.IWin32Window MainWindow
    {
      get
      {
        if (Process.GetCurrentProcess().MainWindowHandle == IntPtr.Zero) return null;
        System.Windows.Forms.NativeWindow nw = new System.Windows.Forms.NativeWindow();
        nw.AssignHandle(Process.GetCurrentProcess().MainWindowHandle);
        return nw;
      }
    }

    protected override StatusHandler InitStatusHandler()
    {
      _StatusHandler = new AddonStatusHandler(this.app, this);
      return _StatusHandler;
    }

    protected override ProjectSettings CreateProjectSettings()
    {
      return ProjectSettingsCS.Instance;
    }

    protected override IAttributeHandler InitAttributeHandler()
    {
      return this.AttributeHandler;
    }

    protected override IElementHandler InitElementHandler()
    {
      return this.ElementHandler;
    }

    /// <summary>
    /// Copies every file in aPath into the matching folder, overwriting existing files, and returns
    /// only the paths that copied successfully.
    /// </summary>
    IEnumerable<string> GetExtractedFiles(string aPath)
    {
      String[] files = Directory.GetFiles(aPath);

      List<String> rslt = new List<string>();

      foreach (String filePath in files)
      {
        FileInfo info = new FileInfo(filePath);
        string newPath;
        // Matching is case-sensitive, so "A.RVT" is not matched here; "ortho_1.png" goes to RvtDir
        // while "wall.png" falls through to TextureDir.
        if (info.Name.EndsWith(".rvt") || info.Name.EndsWith(".xml") || info.Name.EndsWith(".svg") || info.Name.EndsWith(".transform") || info.Name.EndsWith(".clip") || info.Name.EndsWith(".dwg") || (info.Name.StartsWith("ortho_") && (info.Name.EndsWith(".png") || info.Name.EndsWith(".jpg"))))
        {
          // Folder and name are joined by plain concatenation, so each folder value must end with
          // a separator.
          newPath = this.RvtDir + info.Name;
        }
        else if (info.Name.EndsWith(".txt") || info.Name.EndsWith(".rfa"))
        {
          newPath = this.RfaDir + info.Name;
        }
        else
        {
          newPath = this.TextureDir + info.Name;
        }
        // A failed copy is skipped silently and the file is left out of the result.
        try
        {
          File.Copy(filePath, newPath, true);
          rslt.Add(newPath);
        }
        catch
        {
        }

      }

      return rslt;
    }

    protected override void ProcessFilesOfDirectory(string aPath, StringCompletedCallback callback)
    {      
      // The base prepares the directory first; copying and processing then run inside a RevitEvent
      // call.
      base.PreprocessDirectory(aPath);
      RevitEvent.Raise((UIApplication app) =>
      {
        try
        {        
          IEnumerable<String> files = this.GetExtractedFiles(aPath);
          this.DoProcessFiles(app, files, this.lastCommand);
          callback.Completed(0);
        }
        catch (Exception ex)
        {
          // Errors from copying or processing go to the caller as message and HResult rather than
          // propagating.
          callback.Completed(ex.Message, ex.HResult);
        }
      });
    }

    protected abstract void DoProcessFiles(UIApplication app, IEnumerable<String> aFiles, String aCommand);

    /// <summary>
    /// The IDs are not used; the base is told with IntPtr.Zero, from inside a RevitEvent call.
    /// </summary>
    internal void SelectionChanged(ICollection<ElementId> newSelIds)
    {
      RevitEvent.Raise((app) =>
      {
        base.SelectionChanged(IntPtr.Zero);
      });
    }

    protected override void GetCredentialsForRealm(string aResourceURI, bool aIsProxy, string aRealm, int aLastError, StringsCompletedCallback callback)
    {
      string address = aResourceURI;
      // Saved credentials are offered only for the saved proxy address, only when both user name
      // and password are set, and only on the first attempt.
      if (address == Properties.Settings.Default.ProxyAddress && !String.IsNullOrEmpty(Properties.Settings.Default.ProxyUsername) && !String.IsNullOrEmpty(Properties.Settings.Default.ProxyPassword)
        && this.credentialsAttemptFromSettings == 0)
      {
        credentialsAttemptFromSettings++;
        callback.Completed(Properties.Settings.Default.ProxyUsername, Properties.Settings.Default.ProxyPassword, 0);
        return;
      }
      ProxyLoginForm f = new ProxyLoginForm(address);
      if (f.ShowDialog() == DialogResult.OK)
      {
        // Remember stores address, user name and password in the user settings for the next
        // session.
        if (f.Remember)
        {
          Properties.Settings.Default.ProxyAddress = address;
          Properties.Settings.Default.ProxyUsername = f.Username;
          Properties.Settings.Default.ProxyPassword = f.Password;
          Properties.Settings.Default.Save();
        }
        callback.Completed(f.Username, f.Password, 0);
        return;
      }
      // A cancelled dialog is reported with -1 and no credentials.
      callback.Completed(-1);
    }

    protected override MelroBex.ProgressWindow CreateProgressWindow(IntPtr mainWindow)
    {
      this.progressWindow = new ProgressWindow();      
      return this.progressWindow;
    }

    public MelroBex.ProgressWindow GetProgressWindow()
    {
      return this.progressWindow;
    }

    protected override bool OnDoEvents()
    {
      System.Windows.Forms.Application.DoEvents();
      return true;
    }

    /// <summary>
    /// Depends on CreateProgressWindow having run; before that progressWindow is null.
    /// </summary>
    public ProgressForm GetProgressForm()
    {
      return this.progressWindow.ProgressForm;
    }

    /// <summary>
    /// The base is disposed first, then RevitEvent is shut down.
    /// </summary>
    protected override void DoDispose()
    {
      base.DoDispose();

      Solveria.Common.RevitEvent.Self.Shutdown();
    }

    public JObject GetDocumentSettings(Document doc)
    {
      return ProjectSettingsCS.Instance.GetDocumentSettings(doc);
    }

    protected override void InitHandlers(ref List<AddonHandlerBase> handlers)
    {
      base.InitHandlers(ref handlers);

      // TempHandler is added after the base handlers and is kept in tempHandler.
      handlers.Add(this.tempHandler = new TempHandler(this));
    }

	}

	/// <summary>
	/// Serves requests under temp/ by acting on a path taken from the "path" query parameter,
	/// resolved under the system temp folder.
	/// </summary>
	class TempHandler : AddonHandlerBase
	{
		public TempHandler(RevitAddon addon) : base(addon, "temp/(path*)") { }

		public override void Handle(HTTPRequest aRequest, HTTPRequestCallback callback)
		{
			var path = aRequest.GetUri().LocalPath;
			// The query parameter, not the URL path, selects the target; the URL only has to start
			// with /temp.
			if (!path.StartsWith("/temp")) {
				callback.Completed(System.Net.HttpStatusCode.BadRequest, "", "");
				return;
			}
			var paramsQs = HttpUtility.ParseQueryString(aRequest.GetUri().Query);
			path = paramsQs.Get("path");
			if (path == null) {
				path = "";
			}
			var target = System.IO.Path.GetTempPath();
			if (path.Length > 0) {
				target += path;
			}
			// GetFullPath resolves ".." segments before the prefix check, so "path=..\x" resolves
			// above the temp folder and gets 400.
			target = System.IO.Path.GetFullPath(target);
			if (!target.StartsWith(System.IO.Path.GetTempPath())) {
				callback.Completed(System.Net.HttpStatusCode.BadRequest, "Invalid path parameter", "");
				return;
			}

			// Anything that is not an existing directory, including a missing path, is handled as
			// a file.
			if (System.IO.Directory.Exists(target)) {
				HandleDir(paramsQs, callback, target);
			} else {
				HandleFile(paramsQs, callback, target);
			}
		}

		private void HandleDir(System.Collections.Specialized.NameValueCollection parameters, HTTPRequestCallback callback, string path)
		{
			Newtonsoft.Json.Linq.JToken result;
			// Directory.Delete without the recursive flag throws if the directory is not empty.
			if (parameters.Get("type") == "delete") {
				System.IO.Directory.Delete(path);
				result = new Newtonsoft.Json.Linq.JObject() { ["result"] = "ok" };
			} else {
				var resultArray = new Newtonsoft.Json.Linq.JArray();
				// Lists immediate children only, each as a JSON object from FileInfoToJson.
				foreach (var item in System.IO.Directory.EnumerateFileSystemEntries(path)) {
					System.IO.FileSystemInfo fi = PathInfo(item);
					resultArray.Add(FileInfoToJson(fi));
				}
				result = resultArray;
			}
			callback.Completed(System.Net.HttpStatusCode.OK, result);
		}

		private System.IO.FileSystemInfo PathInfo(String path)
		{
			if (System.IO.Directory.Exists(path)) {
				return new System.IO.DirectoryInfo(path);
			} else {
				return new System.IO.FileInfo(path);
			}
		}

		private Newtonsoft.Json.Linq.JObject FileInfoToJson(System.IO.FileSystemInfo fi)
		{
			var item = new Newtonsoft.Json.Linq.JObject();
			item["name"] = fi.Name;
			item["type"] = (fi is System.IO.DirectoryInfo) ? "dir" : "file";
			// Directories report size 0.
			item["size"] = (fi as System.IO.FileInfo)?.Length ?? 0;
			// The local write time converts to a DateTimeOffset with the local offset, so the
			// result is true Unix seconds.
			item["modified"] = ((DateTimeOffset)fi.LastWriteTime).ToUnixTimeSeconds();
			return item;
		}

		/// <summary>
		/// The "type" parameter selects get, delete or info; no type or an empty one means info,
		/// and any other value throws.
		/// </summary>
		private void HandleFile(System.Collections.Specialized.NameValueCollection parameters, HTTPRequestCallback callback, string path)
		{
			var action = parameters.Get("type");
			if (action == "get") {
				long offset = 0;
				long size = long.MaxValue;
				var str = parameters.Get("offset");
				// An unparsable offset is left at 0 by TryParse, and an unparsable size falls back
				// to long.MaxValue, so the read runs to end of file.
				if (str != null) {
					long.TryParse(str, out offset);
				}
				str = parameters.Get("size");
				if (str != null && !long.TryParse(str, out size)) {
					size = long.MaxValue;
				}
				byte[] buffer = new byte[1024 * 64 - 7];
				using (var fs = System.IO.File.OpenRead(path)) {
					fs.Seek(offset, System.IO.SeekOrigin.Begin);
					using (var os = callback.CompletedAsynchronously(System.Net.HttpStatusCode.OK, "")) {
						// With offset=100 and size=10 one read of Min(buffer length, 10) = 10
						// bytes is written; the loop also stops at end of file.
						while (size > 0) {
							var n = fs.Read(buffer, 0, (int)Math.Min(buffer.Length, size));
							if (n <= 0) {
								break;
							}
							size -= n;
							os.Write(buffer, 0, n);
						}
					}
				}
			} else if (action == "delete") {
				// Only files reach here, since existing directories go to HandleDir.
				PathInfo(path).Delete();
				callback.Completed(System.Net.HttpStatusCode.OK, new Newtonsoft.Json.Linq.JObject() { ["result"] = "ok" });
			} else if (action == null || action == "" || action == "info") {
				var fi = new System.IO.FileInfo(path);
				callback.Completed(System.Net.HttpStatusCode.OK, FileInfoToJson(fi));
			} else {
				throw new Exception("Unknown action type: " + action);
			}
		}
	}
}
