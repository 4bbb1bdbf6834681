using System;
using Autodesk.Revit.DB;
using Solveria;

namespace TalriTor.SetPrinter {
    public partial class PrintMgr {
        /// <summary>
        /// Makes the print setting of this name the current one of the print manager.
        /// </summary>
        void SetPrintSetting(string name) {
            foreach (ElementId id in doc.GetPrintSettingIds()) {
                PrintSetting setting = doc.GetElement(id) as PrintSetting;
                // The name must match exactly, case included.
                if (setting != null && setting.Name.Equals(name)) {
                    printManager.PrintSetup.CurrentPrintSetting = setting;
                    // Apply makes the print manager take the new current setting.
                    printManager.Apply();
                    return;
                }
            }

            // Print calls this only after switching the printer, so a missing name leaves the
            // printer switched and submits no sheet.
            throw new ArgumentException(String.Format("{0}: {1}", LocalizedStrings.NoPrintSetting, name));
        }
    }
}
