using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MelroBex;
using Solveria;
using Solveria.Addon;
using System.Drawing;

namespace TalriTor.Tools
{
    /// <summary>
    /// Button of one SolveRia catalogue: opens the catalogue in the core.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public abstract class CatalogueTool : BaseTool
    {
        /// <summary>
        /// Catalogue command, the string that DoProcessFiles gets back with the downloaded files.
        /// </summary>
        public abstract string CatalogueCommand { get; }

        public override string ButtonHelpFile { get { return ""; } }

        // No catalogue icon exists: a blank placeholder.
        public override Bitmap ButtonIcon { get { return new Bitmap(32, 32); } }

        /// <summary>
        /// Returns Succeeded whatever OpenCatalogue does, unless it throws.
        /// </summary>
        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            AddonCommand command = new AddonCommand(CatalogueCommand);
            // Stored before the core opens the catalogue, so App.mainApp.lastCatalogue already
            // names this catalogue while it is open.
            App.mainApp.lastCatalogue = command;
            RevitAddon.Instance.OpenCatalogue(command);
            return Result.Succeeded;
        }
    }

    public class MaterialCatalogue : CatalogueTool
    {
        /// <summary>
        /// A public const, so code that gets the string back with the downloaded files can compare
        /// against it without an instance. Changing the value changes the string handed to the
        /// core.
        /// </summary>
        public const string Command = "material";
        public override string CatalogueCommand { get { return Command; } }
        /// <summary>
        /// Each catalogue tool has its own button name, since the names identify the ribbon
        /// buttons.
        /// </summary>
        public override string ButtonName { get { return "btnMaterialCatalogue"; } }
        public override string ButtonTitle { get { return LocalizedStrings.BtnMaterialCatalogue; } }
        public override string ButtonTooltip { get { return LocalizedStrings.BtnMaterialTooltip; } }
    }

    public class SandwichCatalogue : CatalogueTool
    {
        public const string Command = "sandwich";
        public override string CatalogueCommand { get { return Command; } }
        public override string ButtonName { get { return "btnSandwichCatalogue"; } }
        public override string ButtonTitle { get { return LocalizedStrings.BtnSandwichCatalogue; } }
        public override string ButtonTooltip { get { return LocalizedStrings.BtnSandwichTooltip; } }
    }

    public class ObjectCatalogue : CatalogueTool
    {
        public const string Command = "object";
        public override string CatalogueCommand { get { return Command; } }
        public override string ButtonName { get { return "btnObjectCatalogue"; } }
        public override string ButtonTitle { get { return LocalizedStrings.BtnObjectCatalogue; } }
        public override string ButtonTooltip { get { return LocalizedStrings.BtnObjectTooltip; } }
    }

    public class PaletteCatalogue : CatalogueTool
    {
        public const string Command = "palette";
        public override string CatalogueCommand { get { return Command; } }
        public override string ButtonName { get { return "btnPaletteCatalogue"; } }
        public override string ButtonTitle { get { return LocalizedStrings.BtnPaletteCatalogue; } }
        public override string ButtonTooltip { get { return LocalizedStrings.BtnPaletteTooltip; } }
    }

    public class DetailCatalogue : CatalogueTool
    {
        public const string Command = "detail";
        public override string CatalogueCommand { get { return Command; } }
        public override string ButtonName { get { return "btnDetailCatalogue"; } }
        public override string ButtonTitle { get { return LocalizedStrings.BtnDetailCatalogue; } }
        public override string ButtonTooltip { get { return LocalizedStrings.BtnDetailTooltip; } }
    }

    public class CadastreCatalogue : CatalogueTool
    {
        public const string Command = "cadastre";
        public override string CatalogueCommand { get { return Command; } }
        public override string ButtonName { get { return "btnCadastreCatalogue"; } }
        public override string ButtonTitle { get { return LocalizedStrings.BtnCatastreCatalogue; } }
        public override string ButtonTooltip { get { return LocalizedStrings.BtnCatastreTooltip; } }
    }
}
