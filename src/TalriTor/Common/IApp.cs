/*
 * Contract for Revit add-in modules: register and unregister, add a ribbon button, refresh
 * localized text.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TalriTor.Common
{
    public interface IApp
    {
        void RegisterApp(UIControlledApplication a);
        void UnregisterApp(UIControlledApplication a);
        void AddCmdButton(RibbonPanel panel);
        void UpdateLocalization();
    }
}
