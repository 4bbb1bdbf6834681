/*
 * Adds a settings button to the ribbon that runs CmdSetting. The button has a localized label and
 * tooltip, an icon, and availability decided by CmdAvailableProject; the app needs no registration
 * work.
 */
using Autodesk.Revit.UI;
using TalriTor.Common;
using System.Reflection;
using System.IO;
using Solveria;
using Solveria.Common;

namespace TalriTor.Tools
{
    public class SettingTool: IApp
    {
        readonly string btnName = "btnSetting";
        string btnHelpFile = "";

        PushButton mainButton;

        public void RegisterApp(UIControlledApplication a) {}
        public void UnregisterApp(UIControlledApplication a) { }

        public void AddCmdButton(RibbonPanel panel)
        {
            // The command is bound by its full class name in the executing assembly.
            mainButton = panel.AddItem(new PushButtonData(btnName, LocalizedStrings.BtnSettings, Assembly.GetExecutingAssembly().Location, typeof(Tools.Project.Setting.CmdSetting).FullName)) as PushButton;
            mainButton.ToolTip = LocalizedStrings.BtnSettingsTooltip;
            mainButton.LargeImage =  Utils.ConvertFromImage(Properties.Resources.settings);
            mainButton.AvailabilityClassName = typeof(CmdAvailableProject).FullName;
            // Help attaches only when the help file exists on disk.
            if (File.Exists(btnHelpFile))
            {
                ContextualHelp ch = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
                mainButton.SetContextualHelp(ch);
            }
        }

        /// <summary>
        /// Re-reads the localized strings. mainButton is set only in AddCmdButton, so that must run
        /// first.
        /// </summary>
        public void UpdateLocalization()
        {
            this.mainButton.ItemText = LocalizedStrings.BtnSettings;
            this.mainButton.ToolTip = LocalizedStrings.BtnSettingsTooltip;
        }
    }
}
