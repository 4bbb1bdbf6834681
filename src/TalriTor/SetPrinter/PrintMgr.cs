/*
 * Wraps a Revit document's print manager: it lists installed printers, the document's print
 * settings and its view/sheet sets, and prints a named set on a chosen printer with a chosen
 * setting. Each list property queries anew on every read and returns null instead of an empty
 * list, which PrintForm checks for on load.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using Autodesk.Revit.DB;

namespace TalriTor.SetPrinter {
    public partial class PrintMgr {
        Document doc;
        PrintManager printManager;
        string defaultPrinter;
        string DefaultPrinter { get { return defaultPrinter; } }

        public List<string> InstalledPrinterNames {
            get {
                PrinterSettings.StringCollection printers = PrinterSettings.InstalledPrinters;

                // Mono does not implement StringCollection.CopyTo: enumerate it
                List<string> installedPrinters = new List<string>();
                foreach (string name in printers) {
                    installedPrinters.Add(name);
                }

                return installedPrinters.Count == 0 ? null : installedPrinters;
            }
        }

        public List<string> PrintSettingNames {
            get {
                // The ids are copied into an array and each one is resolved to its element to read
                // the setting's name.
                ICollection<ElementId> printSettings = doc.GetPrintSettingIds();
                ElementId[] printSettingsIds = new ElementId[printSettings.Count];
                printSettings.CopyTo(printSettingsIds, 0);

                List<string> printSettingNames = new List<string>();
                foreach (ElementId id in printSettingsIds) {
                    printSettingNames.Add(doc.GetElement(id).Name);
                }

                return printSettingNames.Count == 0 ? null : printSettingNames;
            }
        }

        public List<string> ViewSheetSetNames {
            get {
                IEnumerable<ViewSheetSet> viewSheetSets = new FilteredElementCollector(doc).OfClass(typeof(ViewSheetSet)).Cast<ViewSheetSet>();

                List<string> viewSheetSetsName = new List<string>();
                foreach (ViewSheetSet set in viewSheetSets) {
                    viewSheetSetsName.Add(set.Name);
                }

                return viewSheetSetsName.Count == 0 ? null : viewSheetSetsName;
            }
        }

        /// <summary>
        /// The print range is set to Select once, here; the printer name current at construction is
        /// kept in defaultPrinter.
        /// </summary>
        public PrintMgr(Document doc) {
            this.doc = doc;
            printManager = doc.PrintManager;
            printManager.PrintRange = Autodesk.Revit.DB.PrintRange.Select;
            defaultPrinter = printManager.PrinterName;
        }

        void SelectPrinter(string name) {
            printManager.SelectNewPrintDriver(name);
        }

        /// <summary>
        /// The printer is selected before the print setting is applied, then every set whose name
        /// matches exactly has each of its views submitted separately. A name that matches no set
        /// submits nothing and raises no error; duplicate names print every matching set.
        /// </summary>
        public void Print(string printerName, string viewSheetSetName, string printSettingName) {
            SelectPrinter(printerName);
            SetPrintSetting(printSettingName);

            var viewSheetSets = new FilteredElementCollector(doc).OfClass(typeof(ViewSheetSet)).Cast<ViewSheetSet>();

            foreach (ViewSheetSet set in viewSheetSets) {
                if (set.Name.Equals(viewSheetSetName)) {
                    foreach (View vSheet in set.Views) {
                        printManager.SubmitPrint(vSheet);
                    }
                }
            }
        }
    }
}
