using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MelroBex;
using Solveria;
using Solveria.Addon;
using Solveria.Common;
using TalriTor.Common;
using TalriTor.Tools;

namespace TalriTor
{
    // Revit entry point of SolveRia Tools: starts the catalogue add-in and builds the ribbon.
    [Regeneration(RegenerationOption.Manual)]
    public class App : IExternalApplication
    {
        /// <summary>
        /// Set in OnStartup and read by other classes, e.g. MapGenerator for progress forms; null
        /// before startup.
        /// </summary>
        public static App mainApp;

        // Last opened catalogue, opened again by ShowCatalogue.
        internal AddonCommand lastCatalogue;

        private RevitAddon addon;
        private readonly List<IApp> tools = new List<IApp>();

        public Result OnStartup(UIControlledApplication a)
        {
            mainApp = this;
            addon = new SolveriaAddon(a, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SolveRia Tools", "config.txt"));
            // Done before any panel is built, since AddTool subscribes to RevitAddon.Instance
            // events.
            addon.Init(CompileConfig.BRAND_GUID);

            a.CreateRibbonTab(CompileConfig.BT_TAB);
            RibbonPanel catalogues = a.CreateRibbonPanel(CompileConfig.BT_TAB, LocalizedStrings.PanelCatalogues);
            // Only catalogues enabled in CompileConfig get a button, in the order
            // GetCatalogueTools yields them.
            foreach (CatalogueTool tool in GetCatalogueTools())
            {
                PushButton button = catalogues.AddItem(new PushButtonData(tool.ButtonName, tool.ButtonTitle, Assembly.GetExecutingAssembly().Location, tool.CommandName)) as PushButton;
                button.ToolTip = tool.ButtonTooltip;
                SetIcon(button, tool.ButtonIcon);
            }

            RibbonPanel projectTools = a.CreateRibbonPanel(CompileConfig.BT_TAB, LocalizedStrings.PanelProjectTools);
            AddTool(a, new TalriTor.LayersTag.AppLayersTag(), projectTools);
            AddTool(a, new TalriTor.Tools.Project.WindowSill.AppWindowSill(), projectTools);
            // Added directly, not through AddTool, so it is not kept in tools; CmdAvailableProject
            // decides when it is enabled.
            PushButton print = projectTools.AddItem(new PushButtonData("btnSetPrinter", LocalizedStrings.BtnSetPrinter, Assembly.GetExecutingAssembly().Location, typeof(TalriTor.SetPrinter.CmdSetPrinter).FullName)) as PushButton;
            print.ToolTip = LocalizedStrings.BtnSetPrinterTooltip;
            print.AvailabilityClassName = typeof(CmdAvailableProject).FullName;
            SetIcon(print, TalriTor.Properties.Resources._setPrinter.ToBitmap());

            RibbonPanel settings = a.CreateRibbonPanel(CompileConfig.BT_TAB, LocalizedStrings.PanelSettings);
            AddTool(a, new SettingTool(), settings);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication a)
        {
            // Every tool that reached RegisterApp is unregistered, including those whose button
            // failed.
            foreach (IApp tool in tools)
            {
                tool.UnregisterApp(a);
            }
            addon.Dispose();
            return Result.Succeeded;
        }

        public ProgressForm GetProgress(string text, int max)
        {
            return new ProgressForm(text, max);
        }

        /// <summary>
        /// Does nothing until lastCatalogue is set.
        /// </summary>
        public void ShowCatalogue()
        {
            if (lastCatalogue != null)
            {
                RevitAddon.Instance.OpenCatalogue(lastCatalogue);
            }
        }

        private static IEnumerable<CatalogueTool> GetCatalogueTools()
        {
            if (CompileConfig.HasMaterial) yield return new MaterialCatalogue();
            if (CompileConfig.HasSandwiches) yield return new SandwichCatalogue();
            if (CompileConfig.HasObjects) yield return new ObjectCatalogue();
            if (CompileConfig.HasPalette) yield return new PaletteCatalogue();
            if (CompileConfig.HasDetail) yield return new DetailCatalogue();
            if (CompileConfig.HasCadastre) yield return new CadastreCatalogue();
        }

        // Registers a tool before its button is made; a button that can't be made (its icon needs WPF) leaves the rest running.
        private void AddTool(UIControlledApplication a, IApp tool, RibbonPanel panel)
        {
            // Registered and tracked before the button exists, so OnShutdown still unregisters it
            // if the button throws.
            tool.RegisterApp(a);
            tools.Add(tool);
            try
            {
                tool.AddCmdButton(panel);
                // The localization handler is attached only when the button was made.
                RevitAddon.Instance.OnLocalizationChanged += (s, e) => tool.UpdateLocalization();
            }
            catch (Exception ex)
            {
                Console.WriteLine("SolveRia Tools: " + tool.GetType().Name + " button not made: " + ex.Message);
            }
        }

        /// <summary>
        /// A failed icon is logged and the button stays without an image.
        /// </summary>
        private static void SetIcon(PushButton button, System.Drawing.Bitmap icon)
        {
            try
            {
                SetLargeImage(button, icon);
            }
            catch (Exception ex)
            {
                Console.WriteLine("SolveRia Tools: icon of " + button.Name + " not made: " + ex.Message);
            }
        }

        // Kept apart: a method that names a WPF type fails as a whole where WPF is missing.
        private static void SetLargeImage(PushButton button, System.Drawing.Bitmap icon)
        {
            button.LargeImage = Utils.ConvertFromImage(icon);
        }
    }
}
