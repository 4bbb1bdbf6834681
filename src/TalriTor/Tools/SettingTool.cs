/*
 * Adds a settings push button that runs CmdSetting to a ribbon panel, with a localized label,
 * tooltip and icon, and refreshes the label and tooltip when the language changes. The class
 * subscribes to no application events, so registering and unregistering do nothing.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Reflection;
using TalriTor.Common;
using System.IO;

namespace TalriTor.Tools
{
    /// <summary>
    /// Class with app settings.
    /// </summary>
    public class SettingTool : TalriTor.Common.IApp
    {
        /// <summary>
        /// Command name.
        /// </summary>
        private readonly string btnName = "btnSetting";

        // Main button.
        private PushButton mainButton;

        /// <summary>
        /// Help file path.
        /// </summary>
        private string btnHelpFile = "";

        /// <summary>
        /// Left empty: nothing is subscribed here, so UnregisterApp has nothing to undo.
        /// </summary>
        public void RegisterApp(UIControlledApplication a)
        {

        }

        public void UnregisterApp(UIControlledApplication a)
        {

        }

        /// <summary>
        /// Appends the button into the panel.
        /// </summary>
        /// <param name="panel"></param>
        public void AddCmdButton(RibbonPanel panel)
        {
            // The localized label is read once here and again in UpdateLocalization after a
            // language change.
            mainButton = panel.AddItem(new PushButtonData(
                            btnName,
                            Solveria.LocalizedStrings.BtnSettings,
                            System.Reflection.Assembly.GetExecutingAssembly().Location,
                            typeof(TalriTor.Tools.Project.Setting.CmdSetting).FullName)) as PushButton;

            mainButton.ToolTip = Solveria.LocalizedStrings.BtnSettingsTooltip;
            mainButton.LargeImage = Solveria.Common.Utils.ConvertFromImage(TalriTor.Properties.Resources.settings); 
            // Whether the button is enabled is left to CmdAvailableProject, which is named by its
            // full type name.
            mainButton.AvailabilityClassName = typeof(TalriTor.Common.CmdAvailableProject).FullName;
            if (System.IO.File.Exists(btnHelpFile))
            {
                ContextualHelp ctxHelp = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
                mainButton.SetContextualHelp(ctxHelp);
            }
        }

        /// <summary>
        /// Updates buttons states when localization changes.
        /// </summary>
        public void UpdateLocalization()
        {
            // Relies on AddCmdButton having run first, because mainButton is assigned only there
            // and is not null-checked here.
            mainButton.ItemText = Solveria.LocalizedStrings.BtnSettings;
            mainButton.ToolTip = Solveria.LocalizedStrings.BtnSettingsTooltip;
        }
    }
}
