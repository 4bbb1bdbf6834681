/*
 * Watches Revit project documents for families whose first type carries a parameter named
 * "bimupdate" holding a URL. It queries that URL for version information and caches the result per
 * document (keyed by the document's hash code) and per family id. The document-opened,
 * view-activated and document-changed events feed families into IsFamilyUpToDate, which fills the
 * cache; HasAvailableUpdates reads the current document's cache to pick the ribbon icon. When a
 * document is opened and updates exist, a timer raises an external event that shows the summary
 * dialog. The dialog's download callback loads the new family files in a transaction, moves old
 * instances onto the new family's types and drops the cache entry so the family is checked again.
 * currentDocumentHash ties these steps together and is cleared when its document closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Newtonsoft.Json.Linq;

namespace bimupdate_revit_pelritor
{
    /// <summary>
    /// Per-family result of a version check, set from the JSON flags in IsFamilyUpToDate.
    /// </summary>
    internal enum UpToDate
    {
        Unknown,
        UpToDate,
        NewVersionAvailable,
        TestVersion
    }

    /// <summary>
    /// Cached outcome of one check; checkUrl and checkedTime decide whether a later call may reuse
    /// it instead of sending a new request.
    /// </summary>
    internal struct VersionCheckState
    {
        public string checkUrl;
        public string version;
        public string familyName;
        public string downloadUrl;
        public ElementId elementId;
        public UpToDate upToDate;
        public DateTime checkedTime;
    }

    /// <summary>
    /// Signature of the callback the summary dialog raises after a download; ShowSummaryDialog
    /// receives the temp file path, the downloaded file name and the name of the family to replace.
    /// </summary>
    internal delegate void FamilyDownloadedHandler(
        VersionCheckState check, string filePath,
        string filename, string oldFamilyName);

    /// <summary>
    /// Monitor Revit objects of type Family. Check if a newer
    /// version of the family is available.
    /// Monitoring is implemented through event handlers for
    /// document changed and closed events which keep track of the
    /// active documents and the families in them, respectively.
    /// </summary>
    public class ObjectMonitor
    {
        ///<summary>
        /// Version check cache per document.
        /// </summary>
        readonly Dictionary<int, Dictionary<ElementId, VersionCheckState>> iCache = new Dictionary<int, Dictionary<ElementId, VersionCheckState>>();

        ///<summary>
        /// Internal name of the family parameter holding the version check URL.
        /// </summary>
        private const string INTERNAL_PARAM_VERSION_STATUS = "bimupdate";

        /// <summary>
        /// Cache lifetime, added as milliseconds to checkedTime, so 14400000 ms is four hours.
        /// </summary>
        private const int KCacheExpiration = 14400000;

        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed monitor.
        /// </summary>
        internal static ObjectMonitor Instance;

        /// <summary>
        /// Hash code of the document whose cache drives the ribbon icon; 0 means none, and
        /// comparing against it is how a switch to another document is detected.
        /// </summary>
        private int currentDocumentHash = 0;

        private PushButton ribbonButton;

        private readonly BitmapSource checkIcon;
        private readonly BitmapSource updateAvailableIcon;

        /// <summary>
        /// Regex patterns built by AllowDomain; a check URL's host must match one of them before
        /// any request is sent.
        /// </summary>
        private readonly List<string> allowedDomains = new List<string>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public ObjectMonitor(UIControlledApplication app)
        {
            Instance = this;

            // Registration failures are swallowed, leaving the monitor without event handlers
            // while the icons and domain list are still set up.
            try
            {
                app.ControlledApplication.DocumentClosing += new EventHandler<DocumentClosingEventArgs>(ControlledApplication_DocumentClosing);
                app.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(ControlledApplication_DocumentOpened);
                app.ControlledApplication.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(ControlledApplication_DocumentChanged);

                app.ViewActivated += UIControlledApplication_ViewActivated;
            }
            catch { }


            checkIcon = ConvertFromImage(Resources.Test);
            updateAvailableIcon = ConvertFromImage(Resources.Test2);

            // These become the patterns ^localhost$ and ^localhost:.*$.
            AllowDomain("localhost");
            AllowDomain("localhost:*");
        }

        public void AllowDomain(string domain)
        {
            // Escapes the text, then turns an escaped ? into any single character and an escaped *
            // into any run, anchored at both ends; for example "*.local" becomes ^.*\.local$.
            string pattern = "^" + Regex.Escape(domain).Replace("\\?", ".").Replace("\\*", ".*") + "$";
            allowedDomains.Add(pattern);
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Converts a GDI+ bitmap into a WPF BitmapSource usable as a ribbon image.
        /// </summary>
        private static BitmapSource ConvertFromImage(Bitmap image)
        {
            IntPtr hBitmap = image.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                    IntPtr.Zero, System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // GetHbitmap creates a GDI object the caller must release; it is freed here even
                // when the conversion throws.
                DeleteObject(hBitmap);
            }
        }

        /// <summary>
        /// Add button for checking object updates.
        /// </summary>
        public void AddButtonToPanel(RibbonPanel panel)
        {
            // A separator is added only when the panel already holds items.
            if (panel.GetItems().Count > 0)
            {
                panel.AddSeparator();
            }
            // The button runs the CheckButton command from this assembly, and Revit asks
            // CmdAvailable whether the button is enabled.
            PushButtonData pushButtonData = new PushButtonData("check", "Zkontrolovat rodiny", System.Reflection.Assembly.GetExecutingAssembly().Location, typeof(CheckButton).FullName)
            {
                ToolTip = "Otevře okno se seznamem aktualizací dostupných rodin",
                LargeImage = checkIcon,
                AvailabilityClassName = typeof(CmdAvailable).FullName
            };
            // Kept so UpdateRibbonButton and CheckFamiliesVersions can swap the icon; stays null
            // if AddItem returns something other than a PushButton.
            ribbonButton = panel.AddItem(pushButtonData) as PushButton;
        }

        /// <summary>
        /// Document opened event handler.
        /// </summary>
        private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // An opened document becomes current and is checked in foreground mode, which may open
            // the summary dialog.
            currentDocumentHash = e.Document.GetHashCode();
            CheckFamiliesVersions(e.Document, true);
        }

        /// <summary>
        /// Document closing event handler.
        /// </summary>
        void ControlledApplication_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // The document's cache is dropped; if it was current, HasAvailableUpdates finds no
            // cache until another document becomes current.
            int hash = e.Document.GetHashCode();
            iCache.Remove(hash);
            if (hash == currentDocumentHash)
            {
                currentDocumentHash = 0;
            }
        }

        /// <summary>
        /// Document changed event handler.
        /// </summary>
        void ControlledApplication_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Edits made inside family editor documents are ignored.
            if (e.GetDocument().IsFamilyDocument)
            {
                return;
            }

            int hash = e.GetDocument().GetHashCode();
            ICollection<ElementId> deletedIds = e.GetDeletedElementIds();

            // Deleted ids are removed first so that deleted families stop counting as updates.
            if (deletedIds != null && iCache.TryGetValue(hash, out Dictionary<ElementId, VersionCheckState> hash_cache))
            {
                foreach (ElementId id in deletedIds)
                {
                    hash_cache.Remove(id); // removing deleted element
                }
            }

            // Added and modified families go through the same check; cached entries that have not
            // expired and whose URL is unchanged are reused without a request.
            ICollection<ElementId> families = e
                .GetAddedElementIds(new ElementClassFilter(typeof(Family)));

            CheckFamilies(families, e.GetDocument());

            ICollection<ElementId> modified_families = e
                .GetModifiedElementIds(new ElementClassFilter(typeof(Family)));

            CheckFamilies(modified_families, e.GetDocument());
        }

        /// <summary>
        /// The result of IsFamilyUpToDate is discarded; the calls exist to fill the cache.
        /// </summary>
        private void CheckFamilies(ICollection<ElementId> families, Document document)
        {
            foreach (ElementId id in families)
            {
                if (document.GetElement(id) is Family f)
                {
                    IsFamilyUpToDate(document, f); // bool out, unused
                }
            }
        }

        private void UIControlledApplication_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Empty session, closing Revit
            if (e.Document == null)
            {
                return;
            }

            // Activating a view of a different project document rechecks it in the background
            // without a dialog; switching views within the current document does nothing.
            if (!e.Document.IsFamilyDocument && e.Document.GetHashCode() != currentDocumentHash)
            {
                currentDocumentHash = e.Document.GetHashCode();
                CheckFamiliesVersions(e.Document, false);
            }
        }

        private void CheckFamiliesVersions(Document doc, bool foreground)
        {
            // Family documents are not scanned; the icon is reset to the default state.
            if (doc.IsFamilyDocument)
            {
                if (ribbonButton != null)
                {
                    ribbonButton.LargeImage = checkIcon;
                }
                return;
            }

            // Iterate all families in document to set correct icon.
            // Icon state will be changed when family will change.
            FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(Family));

            foreach (Family family in collector.Cast<Family>())
            {
                IsFamilyUpToDate(doc, family); // bool out, unused
            }

            // UpdateRibbonButton runs first, so the icon is refreshed even in background mode, and
            // the dialog is scheduled only in foreground mode.
            if (UpdateRibbonButton() && foreground)
            {
                // A WinForms timer tick runs outside a Revit API context, so the dialog is shown
                // through an ExternalEvent, which Revit dispatches to DialogHandler.Execute.
                DialogHandler handler = new DialogHandler(this);
                ExternalEvent ev = ExternalEvent.Create(handler);

                // Run dialog with 5s timer so the document can be opened first and modal dialog won't block it
                Timer myTimer = new Timer();
                myTimer.Interval = 5000;
                // The timer stops itself on its first tick, so the event is raised once.
                myTimer.Tick += (sender, e) =>
                {
                    myTimer.Stop();
                    ev.Raise();
                };
                myTimer.Start();
            }
        }

        /// <summary>
        /// Update ribbon button icon indicating if there is any update available.
        /// </summary>
        private bool UpdateRibbonButton()
        {
            // Returns the HasAvailableUpdates result even when no ribbon button exists.
            bool isNewVersion = HasAvailableUpdates();
            if (ribbonButton != null)
            {
                if (isNewVersion)
                {
                    ribbonButton.LargeImage = updateAvailableIcon;
                }
                else
                {
                    ribbonButton.LargeImage = checkIcon;
                }
            }
            return isNewVersion;
        }

        /// <summary>
        /// Reads the URL from the family's first type, consults the cache, and otherwise requests
        /// the URL with format=json and caches the parsed state. Several paths return true without
        /// writing to the cache: no parameter, a malformed URL, a host not allowed, or a request or
        /// parse failure.
        /// </summary>
        private bool IsFamilyUpToDate(Document doc, Family family)
        {
            string check_url = "";
            ElementId famTypeId = family.GetFamilySymbolIds().First();

            foreach (Parameter parameter in (doc.GetElement(famTypeId) as FamilySymbol).Parameters)
            {
                string name = parameter.Definition.Name;

                // Built-in parameters are compared by their enum name instead of their display
                // name.
                if (parameter.Definition is InternalDefinition internalDefinition)
                {
                    // BuiltInParameter can be invalid
                    if (internalDefinition.BuiltInParameter != BuiltInParameter.INVALID)
                    {
                        // BuiltInParameter.ToString() returns string like "PROP_NAME"

                        BuiltInParameter bip = internalDefinition.BuiltInParameter;
                        name = bip.ToString();
                    }
                }

                if (name == INTERNAL_PARAM_VERSION_STATUS)
                {
                    // A null string value is treated as empty, so the family is skipped.
                    check_url = parameter.AsString() ?? "";
                    break;
                }
            }

            // Object don't contain parameter for testing/checking version
            if (check_url.Length == 0)
            {
                return true;
            }

            DateTime now = DateTime.Now;

            // The document's cache is created when first needed, under the same GetHashCode key
            // the event handlers use.
            if (!iCache.TryGetValue(doc.GetHashCode(), out Dictionary<ElementId, VersionCheckState> hash_cache))
            {
                hash_cache = new Dictionary<ElementId, VersionCheckState>();
                iCache.Add(doc.GetHashCode(), hash_cache);
            }

            if (hash_cache.TryGetValue(family.Id, out VersionCheckState check))
            {
                DateTime expiration = check.checkedTime.AddMilliseconds(KCacheExpiration);
                // For example, a check made at 10:00 expires at 14:00, so a call at 13:59 reuses
                // it and a call at 14:00 sends a new request. A cached NewVersionAvailable is the
                // only state that returns false; TestVersion and Unknown count as up to date.
                if (check.checkUrl == check_url && now < expiration)
                {
                    return check.upToDate != UpToDate.NewVersionAvailable;
                }
            }

            UriBuilder uri;
            try
            {
                uri = new UriBuilder(check_url);
            }
            catch (UriFormatException)
            {
                return true;
            }

            // Find returns the first pattern that matches the host, or null.
            string allowedDomain = allowedDomains.Find((string domain) =>
            {
                return Regex.IsMatch(uri.Host, domain);
            });

            if (allowedDomain == null)
            {
                // Domain is not whitelisted, no communication with the URL
                return true;
            }

            // Existing query parameters are kept, and format is set to json, replacing any value
            // it had.
            var query = HttpUtility.ParseQueryString(uri.Query);
            query["format"] = "json";
            uri.Query = query.ToString();

            string version_check;
            JObject response;

            // Network and JSON errors are swallowed and count as up to date; since nothing is
            // cached, the next call tries again.
            try
            {
                using (WebClient web_client = new WebClient())
                {
                    version_check = web_client.DownloadString(uri.ToString());
                }

                response = JObject.Parse(version_check);
            }
            catch (Exception)
            {
                return true;
            }

            VersionCheckState new_check = new VersionCheckState
            {
                checkUrl = check_url,
                version = (string)response["version"],
                familyName = family.Name,
                downloadUrl = (string)response["url"],
                checkedTime = now,
                elementId = family.Id,
                upToDate = UpToDate.Unknown
            };

            // The flags are tested in order, so up_to_date takes precedence over test_version,
            // which takes precedence over update_available.
            if ((bool)response["up_to_date"])
            {
                new_check.upToDate = UpToDate.UpToDate;
            }
            else if ((bool)response["test_version"])
            {
                new_check.upToDate = UpToDate.TestVersion;
            }
            else if ((bool)response["update_available"])
            {
                new_check.upToDate = UpToDate.NewVersionAvailable;
            }
            else
            {
                new_check.upToDate = UpToDate.Unknown;
            }

            // Replaces any older entry for the same family.
            hash_cache[family.Id] = new_check;

            // When no cached entry existed, check holds default values, so its upToDate is
            // Unknown.
            return new_check.upToDate == check.upToDate;
        }

        /// <summary>
        /// Any entry not marked UpToDate counts, including TestVersion and Unknown.
        /// </summary>
        public bool HasAvailableUpdates()
        {
            bool has_updates = false;

            if (iCache.TryGetValue(currentDocumentHash, out Dictionary<ElementId, VersionCheckState> hash_cache))
            {
                foreach (VersionCheckState check in hash_cache.Values)
                {
                    if (check.upToDate != UpToDate.UpToDate)
                    {
                        has_updates = true;
                        break;
                    }
                }
            }
            return has_updates;
        }

        /// <summary>
        /// Linear scan that returns the first element of type T whose name matches exactly, or
        /// null.
        /// </summary>
        T FindElementByName<T>(Document doc, string name) where T : Element
        {
            FilteredElementCollector collector =
                new FilteredElementCollector(doc);

            foreach (Element e in collector.OfClass(typeof(T)).ToElements())
            {
                if (e.Name == name)
                {
                    return (T)e;
                }
            }
            return null;
        }

        /// <summary>
        /// Run event display dialog to show details of obsolete objects.
        /// </summary>
        public void ShowSummaryDialog(Document document)
        {
            // A new dialog is built on each call, and the callback captures the document passed
            // in.
            SummaryDialog dialog = new SummaryDialog();
            dialog.FamilyDownloaded += new FamilyDownloadedHandler(
                (VersionCheckState check, string filePath, string filename, string oldFamilyName) =>
                {
                    List<string> loaded_rfa_files = new List<string>();

                    // Extract a temp ZIP file into a folder in the temp directory
                    // GUID with path for folder to extract ZIP to

                    if (filename.EndsWith(".zip"))
                    {
                        // Each download gets its own uniquely named folder under the temp
                        // directory.
                        string extractPath = Path.GetTempPath() + Guid.NewGuid().ToString() + "\\";

                        try
                        {
                            // Extraction or listing errors are swallowed, leaving the list empty
                            // or partial.
                            ZipExtractor.ExtractToDirectory(filePath, extractPath);

                            // Only files directly in the folder are taken; subfolders are not
                            // searched.
                            string[] files = Directory.GetFiles(extractPath);
                            loaded_rfa_files.AddRange(files);

                            System.IO.File.Delete(filePath);
                        }
                        catch (Exception)
                        { }
                    }
                    else
                    {
                        // The temp file is renamed to the downloaded file name in the same folder,
                        // so LoadFamily loads a file with that name.
                        string rfa_path = Path.GetDirectoryName(filePath) + Path.DirectorySeparatorChar + filename;
                        File.Move(filePath, rfa_path);
                        filePath = rfa_path;
                        loaded_rfa_files.Add(filePath);
                    }

                    // sort by shortest file - we need to load the shortest named file
                    // first because there is sometimes additional .rfa files in ZIP file
                    loaded_rfa_files = loaded_rfa_files.OrderBy(s => s.Length).ToList();

                    bool familyLoaded = false;

                    using (Transaction transaction = new Transaction(document))
                    {
                        transaction.Start("BIM Update - aktualizace rodiny");

                        List<string> loaded_family_names = new List<string>();

                        foreach (string file in loaded_rfa_files)
                        {
                            TalriTor.Common.FamilyLoadOption famLoader = new TalriTor.Common.FamilyLoadOption();

                            // The |= keeps the flag true once any file has loaded; when no Family
                            // is returned, the file name stands in for the family name.
                            familyLoaded |= document.LoadFamily(file, famLoader, out Family document_family);

                            if (document_family != null)
                            {
                                loaded_family_names.Add(document_family.Name);
                            }
                            else
                            {
                                loaded_family_names.Add(Path.GetFileNameWithoutExtension(file));
                            }

                            // Each file is deleted after its load attempt, whatever the outcome.
                            System.IO.File.Delete(file);
                        }

                        // Loaded file is not valid RFA file
                        if (!familyLoaded)
                        {
                            // When nothing loaded, the changes are rolled back and the flag is
                            // then set to true, so the cache entry is still removed below.
                            transaction.RollBack();
                            familyLoaded = true;
                        }
                        else
                        {
                            // Chooses the loaded family name closest to the old one; when they
                            // differ, instances of the old family are moved inside this same
                            // transaction.
                            string new_name = StringUtils.FindClosestString(oldFamilyName, loaded_family_names);

                            if (new_name != oldFamilyName)
                            {
                                ChangeFamilies(document, oldFamilyName, new_name);
                            }

                            transaction.Commit();
                        }
                    }

                    // Remove element from cache to force recheck
                    if (familyLoaded && iCache.TryGetValue(currentDocumentHash, out Dictionary<ElementId, VersionCheckState> document_cache))
                    {
                        document_cache.Remove(check.elementId);
                    }

                    if (!familyLoaded)
                    {
                        throw new Exception("Nepodařilo se načíst novou verzi rodiny.");
                    }
                });

            // Any existing content is cleared before the entries are added.
            dialog.StackContent.Children.Clear();

            // Every cached entry for the document is passed to the dialog, whatever its state.
            if (iCache.TryGetValue(document.GetHashCode(), out Dictionary<ElementId, VersionCheckState> hash_cache))
            {
                foreach (VersionCheckState check in hash_cache.Values)
                {
                    dialog.AddFamily(check);
                }
            }

            // With no entries, a label is shown instead.
            if (dialog.StackContent.Children.Count == 0)
            {
                dialog.StackContent.Children.Add(new System.Windows.Controls.Label
                {
                    Content = "Projekt neobsahuje žádné rodiny s aktualizacemi"
                });
            }

            dialog.ShowDialog();
            // The icon is refreshed after the dialog closes, reflecting any entries removed by
            // downloads.
            UpdateRibbonButton();
        }

        private void ChangeFamilies(Document document, string oldFamilyName, string importedFamily)
        {
            // If either family is not found by name, nothing is changed.
            Family oldFamily = FindElementByName<Family>(document, oldFamilyName);
            Family family = FindElementByName<Family>(document, importedFamily);

            if (oldFamily == null || family == null)
            {
                return;
            }

            Dictionary<string, FamilySymbol> symbols = new Dictionary<string, FamilySymbol>();

            // Types are keyed by name; if two share a name, the later one wins.
            foreach (ElementId id in family.GetFamilySymbolIds())
            {
                if (document.GetElement(id) is FamilySymbol symbol)
                {
                    symbols[symbol.Name] = symbol;
                }
            }

            foreach (FamilyInstance instance in new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(e => e.Symbol.Family.Id == oldFamily.Id).ToList())
            {
                // Each instance of the old family is moved to the new type whose name is closest
                // to the instance's name; a failed change is swallowed so the remaining instances
                // are still processed.
                string new_name = StringUtils.FindClosestString(instance.Name, symbols.Keys);

                try
                {
                    instance.ChangeTypeId(symbols[new_name].Id);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Runs when the ExternalEvent raised in CheckFamiliesVersions fires, and shows the dialog
        /// for whichever document is active at that moment.
        /// </summary>
        class DialogHandler : IExternalEventHandler
        {
            private readonly ObjectMonitor monitor;

            internal DialogHandler(ObjectMonitor monitor)
            {
                this.monitor = monitor;
            }

            public void Execute(UIApplication app)
            {
                monitor.ShowSummaryDialog(app.ActiveUIDocument.Document);
            }

            public string GetName()
            {
                return "Object Monitor dialog handler";
            }
        }

        /// <summary>
        /// A standalone entry point that opens the dialog with one sample entry marked
        /// NewVersionAvailable; WPF windows need the STA thread attribute.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            SummaryDialog dialog = new SummaryDialog();

            dialog.StackContent.Children.Clear();

            dialog.AddFamily(new VersionCheckState
            {
                upToDate = UpToDate.NewVersionAvailable,
                familyName = "Test objekt",
                downloadUrl = "https://vendor.example/download/archicad/"
            });

            dialog.ShowDialog();
        }
    }
}
