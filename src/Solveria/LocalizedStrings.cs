/*
 * Exposes the add-in's UI and message texts as static string properties, each fetching its
 * translation by key at the moment it is read. Every property goes through Get, which forwards the
 * key and any format values to MelroBex.LocalizationManager.GetString, so language and fallback
 * behaviour are whatever that manager provides. Nothing is cached: each read of a property
 * performs a fresh lookup. Most property names match their key exactly, but several differ in
 * case. The key literal inside the getter, not the property name, is what has to exist in the
 * resource data.
 */
using System.Text;

namespace Solveria
{
  /// <summary>
  /// Holds no fields and no instance members; every property is a static wrapper around one key.
  /// </summary>
  public class LocalizedStrings
  {
    /// <summary>
    /// Central lookup used by every property below. Those properties pass only a key, so values is
    /// an empty array for them. A caller needing placeholder values calls Get itself: Get(key, 3,
    /// "A") arrives with values = { 3, "A" }. A single null argument, Get(key, null), arrives as a
    /// null array rather than as an array holding null, and is passed on unchanged.
    /// </summary>
    public static string Get(string code, params object[] values)
    {
      // The carriage-return character is a fixed second argument for every lookup, and what
      // GetString does with it is decided inside the manager. The result is returned without any
      // further processing or null check.
      return MelroBex.LocalizationManager.GetString(code, '\r', values);
    }      
    /// <summary>
    /// The key is lower case while the property name starts with a capital. The string literal, not
    /// the property name, is what has to match the resource entry, so renaming the property does
    /// not affect the lookup.
    /// </summary>
    public static string Add_settings_schema_action
    {
      get
      {
        return Get("add_settings_schema_action");   
      }
    }
    /// <summary>
    /// Start of a family of keys with numeric suffixes, where each suffix is part of the key text
    /// itself. ANCHORAGE_FAILED_11 is therefore a separate resource entry, not this text with 11
    /// filled in. Adding a new code means adding both a property and a matching entry.
    /// </summary>
    public static string ANCHORAGE_FAILED
    {
      get
      {
        return Get("ANCHORAGE_FAILED");   
      }
    }
    public static string ANCHORAGE_FAILED_11
    {
      get
      {
        return Get("ANCHORAGE_FAILED_11");   
      }
    }
    public static string ANCHORAGE_FAILED_16
    {
      get
      {
        return Get("ANCHORAGE_FAILED_16");   
      }
    }
    public static string ANCHORAGE_FAILED_17
    {
      get
      {
        return Get("ANCHORAGE_FAILED_17");   
      }
    }
    public static string ANCHORAGE_FAILED_18
    {
      get
      {
        return Get("ANCHORAGE_FAILED_18");   
      }
    }
    public static string ANCHORAGE_FAILED_25
    {
      get
      {
        return Get("ANCHORAGE_FAILED_25");   
      }
    }
    public static string ANCHORAGE_FAILED_31
    {
      get
      {
        return Get("ANCHORAGE_FAILED_31");   
      }
    }
    public static string ANCHORAGE_FAILED_40
    {
      get
      {
        return Get("ANCHORAGE_FAILED_40");   
      }
    }
    /// <summary>
    /// Placed after _40 because the members follow a character-by-character ordering of names, in
    /// which "4" comes before "5"; the position of a property has no effect on the lookup.
    /// </summary>
    public static string ANCHORAGE_FAILED_5
    {
      get
      {
        return Get("ANCHORAGE_FAILED_5");   
      }
    }
    public static string ANCHORAGE_FAILED_7
    {
      get
      {
        return Get("ANCHORAGE_FAILED_7");   
      }
    }
    /// <summary>
    /// Btn keys are fetched one at a time like every other entry. A caption and its tooltip are
    /// therefore independent lookups, and each key needs its own resource entry.
    /// </summary>
    public static string BtnAdd
    {
      get
      {
        return Get("BtnAdd");   
      }
    }
    public static string BtnCancel
    {
      get
      {
        return Get("BtnCancel");   
      }
    }
    public static string BtnCatastreCatalogue
    {
      get
      {
        return Get("BtnCatastreCatalogue");   
      }
    }
    /// <summary>
    /// Pairs with BtnCatastreCatalogue, while TooltipCatastreCatalogue further down is a different
    /// key with its own entry; editing one text leaves the other unchanged.
    /// </summary>
    public static string BtnCatastreTooltip
    {
      get
      {
        return Get("BtnCatastreTooltip");   
      }
    }
    public static string BtnDataVerificationCatalogue
    {
      get
      {
        return Get("BtnDataVerificationCatalogue");   
      }
    }
    public static string BtnDetailCatalogue
    {
      get
      {
        return Get("BtnDetailCatalogue");   
      }
    }
    public static string BtnDetailTooltip
    {
      get
      {
        return Get("BtnDetailTooltip");   
      }
    }
    public static string BtnDoor
    {
      get
      {
        return Get("BtnDoor");   
      }
    }
    public static string BtnDoorTooltip
    {
      get
      {
        return Get("BtnDoorTooltip");   
      }
    }
    public static string BtnImport
    {
      get
      {
        return Get("BtnImport");   
      }
    }
    public static string BtnLayerTag
    {
      get
      {
        return Get("BtnLayerTag");   
      }
    }
    public static string BtnLayerTagTooltip
    {
      get
      {
        return Get("BtnLayerTagTooltip");   
      }
    }
    public static string BtnMaterialCatalogue
    {
      get
      {
        return Get("BtnMaterialCatalogue");   
      }
    }
    /// <summary>
    /// Likewise separate from TooltipMaterialCatalogue further down; the two getters resolve
    /// different keys.
    /// </summary>
    public static string BtnMaterialTooltip
    {
      get
      {
        return Get("BtnMaterialTooltip");   
      }
    }
    public static string BtnObjectCatalogue
    {
      get
      {
        return Get("BtnObjectCatalogue");   
      }
    }
    public static string BtnObjectTooltip
    {
      get
      {
        return Get("BtnObjectTooltip");   
      }
    }
    public static string BtnPaletteCatalogue
    {
      get
      {
        return Get("BtnPaletteCatalogue");   
      }
    }
    public static string BtnPaletteTooltip
    {
      get
      {
        return Get("BtnPaletteTooltip");   
      }
    }
    public static string BtnPrint
    {
      get
      {
        return Get("BtnPrint");   
      }
    }
    public static string BtnRemove
    {
      get
      {
        return Get("BtnRemove");   
      }
    }
    public static string BtnRoomTable
    {
      get
      {
        return Get("BtnRoomTable");   
      }
    }
    public static string BtnRoomTableTooltip
    {
      get
      {
        return Get("BtnRoomTableTooltip");   
      }
    }
    public static string BtnRoomTag
    {
      get
      {
        return Get("BtnRoomTag");   
      }
    }
    public static string BtnRoomTagTooltip
    {
      get
      {
        return Get("BtnRoomTagTooltip");   
      }
    }
    public static string BtnSandwichCatalogue
    {
      get
      {
        return Get("BtnSandwichCatalogue");   
      }
    }
    public static string BtnSandwichTooltip
    {
      get
      {
        return Get("BtnSandwichTooltip");   
      }
    }
    public static string BtnSaveSettings
    {
      get
      {
        return Get("BtnSaveSettings");   
      }
    }
    public static string BtnSelect
    {
      get
      {
        return Get("BtnSelect");   
      }
    }
    public static string BtnSetPrinter
    {
      get
      {
        return Get("BtnSetPrinter");   
      }
    }
    public static string BtnSetPrinterTooltip
    {
      get
      {
        return Get("BtnSetPrinterTooltip");   
      }
    }
    public static string BtnSettings
    {
      get
      {
        return Get("BtnSettings");   
      }
    }
    public static string BtnSettingsLocal
    {
      get
      {
        return Get("BtnSettingsLocal");   
      }
    }
    public static string BtnSettingsLocalTooltip
    {
      get
      {
        return Get("BtnSettingsLocalTooltip");   
      }
    }
    public static string BtnSettingsTooltip
    {
      get
      {
        return Get("BtnSettingsTooltip");   
      }
    }
    public static string BtnUnitSwitcher
    {
      get
      {
        return Get("BtnUnitSwitcher");   
      }
    }
    public static string BtnUnitSwitcherTooltip
    {
      get
      {
        return Get("BtnUnitSwitcherTooltip");   
      }
    }
    public static string ByCategory
    {
      get
      {
        return Get("ByCategory");   
      }
    }
    public static string Caution
    {
      get
      {
        return Get("Caution");   
      }
    }
    /// <summary>
    /// Entries without a prefix are looked up the same way as Err- or Msg-prefixed ones. The prefix
    /// is only part of the key text and changes nothing in how Get resolves it.
    /// </summary>
    public static string DetailAlreadyExists
    {
      get
      {
        return Get("DetailAlreadyExists");   
      }
    }
    public static string DetailUpdate
    {
      get
      {
        return Get("DetailUpdate");   
      }
    }
    public static string DoorCreated
    {
      get
      {
        return Get("DoorCreated");   
      }
    }
    public static string DoorOrientationExceptions
    {
      get
      {
        return Get("DoorOrientationExceptions");   
      }
    }
    public static string DoorOrientationParamVal
    {
      get
      {
        return Get("DoorOrientationParamVal");   
      }
    }
    /// <summary>
    /// Err-prefixed keys are only text: reading one raises nothing and reports nothing, it just
    /// returns the looked-up string.
    /// </summary>
    public static string ErrDetailTempNotFound
    {
      get
      {
        return Get("ErrDetailTempNotFound");   
      }
    }
    public static string ErrFamilyTemplateNotFound
    {
      get
      {
        return Get("ErrFamilyTemplateNotFound");   
      }
    }
    public static string ErrFileNotFound
    {
      get
      {
        return Get("ErrFileNotFound");   
      }
    }
    public static string ErrFillNotFound
    {
      get
      {
        return Get("ErrFillNotFound");   
      }
    }
    public static string ErrLayerNotTag
    {
      get
      {
        return Get("ErrLayerNotTag");   
      }
    }
    /// <summary>
    /// Differs from LayerTagNotFound further down only by the Err prefix; they are two distinct
    /// keys and resolve independently.
    /// </summary>
    public static string ErrLayerTagNotFound
    {
      get
      {
        return Get("ErrLayerTagNotFound");   
      }
    }
    public static string ErrLevelCreated
    {
      get
      {
        return Get("ErrLevelCreated");   
      }
    }
    public static string ErrMaterialNotFound
    {
      get
      {
        return Get("ErrMaterialNotFound");   
      }
    }
    /// <summary>
    /// The property is Error but the key is the upper-case ERROR. Keep the literal as written,
    /// since the lookup uses it and not the property name.
    /// </summary>
    public static string Error
    {
      get
      {
        return Get("ERROR");   
      }
    }
    public static string ErrorMaxLayers
    {
      get
      {
        return Get("ErrorMaxLayers");   
      }
    }
    public static string ErrParamNotFound
    {
      get
      {
        return Get("ErrParamNotFound");   
      }
    }
    public static string ErrProjectNotFound
    {
      get
      {
        return Get("ErrProjectNotFound");   
      }
    }
    public static string ErrSandwichNotImported
    {
      get
      {
        return Get("ErrSandwichNotImported");   
      }
    }
    public static string ErrSandwichTempNotFound
    {
      get
      {
        return Get("ErrSandwichTempNotFound");   
      }
    }
    public static string ErrTxtParamNotFound
    {
      get
      {
        return Get("ErrTxtParamNotFound");   
      }
    }
    public static string FamilyTypeCatalogue
    {
      get
      {
        return Get("FamilyTypeCatalogue");   
      }
    }
    public static string FamilyTypeName
    {
      get
      {
        return Get("FamilyTypeName");   
      }
    }
    public static string FillCoarseColor
    {
      get
      {
        return Get("FillCoarseColor");   
      }
    }
    public static string FillCutColor
    {
      get
      {
        return Get("FillCutColor");   
      }
    }
    public static string FillSurfaceColor
    {
      get
      {
        return Get("FillSurfaceColor");   
      }
    }
    public static string IFC_EXPORT_NOT_POSSIBLE
    {
      get
      {
        return Get("IFC_EXPORT_NOT_POSSIBLE");   
      }
    }
    /// <summary>
    /// Same pattern as Error: property Info reads the upper-case key INFO.
    /// </summary>
    public static string Info
    {
      get
      {
        return Get("INFO");   
      }
    }
    public static string InsertObjectToProject
    {
      get
      {
        return Get("InsertObjectToProject");   
      }
    }
    public static string InsertSandwichToProject
    {
      get
      {
        return Get("InsertSandwichToProject");   
      }
    }
    public static string Issue
    {
      get
      {
        return Get("Issue");   
      }
    }
    /// <summary>
    /// Separate key from ErrLayerTagNotFound above; both exist, so callers get different entries
    /// depending on which property they read.
    /// </summary>
    public static string LayerTagNotFound
    {
      get
      {
        return Get("LayerTagNotFound");   
      }
    }
    public static string Layout
    {
      get
      {
        return Get("Layout");   
      }
    }
    public static string LeftDoor
    {
      get
      {
        return Get("LeftDoor");   
      }
    }
    public static string LoadSharedParameters
    {
      get
      {
        return Get("LoadSharedParameters");   
      }
    }
    public static string Map
    {
      get
      {
        return Get("Map");   
      }
    }
    /// <summary>
    /// This property passes no values, so it fills none of the placeholders the text may contain. A
    /// caller that needs them filled uses Get with arguments instead.
    /// </summary>
    public static string MsgCreatedDetail
    {
      get
      {
        return Get("MsgCreatedDetail");   
      }
    }
    public static string MsgCreatedFamily
    {
      get
      {
        return Get("MsgCreatedFamily");   
      }
    }
    public static string MsgCreatedMaterial
    {
      get
      {
        return Get("MsgCreatedMaterial");   
      }
    }
    public static string MsgCreatedSandwich
    {
      get
      {
        return Get("MsgCreatedSandwich");   
      }
    }
    public static string MsgMapZoneCreating
    {
      get
      {
        return Get("MsgMapZoneCreating");   
      }
    }
    public static string MsgMaterialExists
    {
      get
      {
        return Get("MsgMaterialExists");   
      }
    }
    public static string MsgSaveDoorSettings
    {
      get
      {
        return Get("MsgSaveDoorSettings");   
      }
    }
    public static string MsgSettingsSaved
    {
      get
      {
        return Get("MsgSettingsSaved");   
      }
    }
    public static string MsgUnitImperial
    {
      get
      {
        return Get("MsgUnitImperial");   
      }
    }
    public static string MsgUnitMetric
    {
      get
      {
        return Get("MsgUnitMetric");   
      }
    }
    public static string MsgUpdatedMaterial
    {
      get
      {
        return Get("MsgUpdatedMaterial");   
      }
    }
    public static string MsgUpdater
    {
      get
      {
        return Get("MsgUpdater");   
      }
    }
    /// <summary>
    /// Property Name maps to the lower-case key name, so the getter's literal differs from the
    /// property in case.
    /// </summary>
    public static string Name
    {
      get
      {
        return Get("name");   
      }
    }
    public static string NoPrintSetting
    {
      get
      {
        return Get("NoPrintSetting");   
      }
    }
    public static string NoSetInProject
    {
      get
      {
        return Get("NoSetInProject");   
      }
    }
    public static string NothingToPrint
    {
      get
      {
        return Get("NothingToPrint");   
      }
    }
    public static string NotPrinted
    {
      get
      {
        return Get("NotPrinted");   
      }
    }
    public static string NumberOfSetsPrinted
    {
      get
      {
        return Get("NumberOfSetsPrinted");   
      }
    }
    public static string PanelCatalogues
    {
      get
      {
        return Get("PanelCatalogues");   
      }
    }
    public static string PanelFamilyTools
    {
      get
      {
        return Get("PanelFamilyTools");   
      }
    }
    public static string PanelOnlineTools
    {
      get
      {
        return Get("PanelOnlineTools");   
      }
    }
    public static string PanelProjectTools
    {
      get
      {
        return Get("PanelProjectTools");   
      }
    }
    public static string PanelSettings
    {
      get
      {
        return Get("PanelSettings");   
      }
    }
    public static string ParamDoorOrientation
    {
      get
      {
        return Get("ParamDoorOrientation");   
      }
    }
    public static string ParamGroupProperties
    {
      get
      {
        return Get("ParamGroupProperties");   
      }
    }
    public static string ParamGroupTools
    {
      get
      {
        return Get("ParamGroupTools");   
      }
    }
    public static string Printer
    {
      get
      {
        return Get("Printer");   
      }
    }
    public static string PrintSetAdd
    {
      get
      {
        return Get("PrintSetAdd");   
      }
    }
    public static string PrintSettings
    {
      get
      {
        return Get("PrintSettings");   
      }
    }
    /// <summary>
    /// Lower-case key project_settings behind a capitalized property, the same mismatch as
    /// Add_settings_schema_action.
    /// </summary>
    public static string Project_settings
    {
      get
      {
        return Get("project_settings");   
      }
    }
    public static string PromptSelectCompoundStructure
    {
      get
      {
        return Get("PromptSelectCompoundStructure");   
      }
    }
    /// <summary>
    /// Property Question reads the upper-case key QUESTION, like Error and Info.
    /// </summary>
    public static string Question
    {
      get
      {
        return Get("QUESTION");   
      }
    }
    public static string RightDoor
    {
      get
      {
        return Get("RightDoor");   
      }
    }
    /// <summary>
    /// Key save_settings_action is lower case; the property only capitalizes the first letter.
    /// </summary>
    public static string Save_settings_action
    {
      get
      {
        return Get("save_settings_action");   
      }
    }
    public static string SetPrinterName
    {
      get
      {
        return Get("SetPrinterName");   
      }
    }
    public static string SharedParameters
    {
      get
      {
        return Get("SharedParameters");   
      }
    }
    public static string SharedParametersLoaded
    {
      get
      {
        return Get("SharedParametersLoaded");   
      }
    }
    /// <summary>
    /// STR_ keys are spelled identically to their properties, including case and underscores, so
    /// for this group the property name and key text match one to one.
    /// </summary>
    public static string STR_ADDON_NAME
    {
      get
      {
        return Get("STR_ADDON_NAME");   
      }
    }
    public static string STR_ALERT
    {
      get
      {
        return Get("STR_ALERT");   
      }
    }
    public static string STR_DOWNLOAD_IN_PROGRESS
    {
      get
      {
        return Get("STR_DOWNLOAD_IN_PROGRESS");   
      }
    }
    public static string STR_LANDANO_EXPORT_NOT_CONFIGURED
    {
      get
      {
        return Get("STR_LANDANO_EXPORT_NOT_CONFIGURED");   
      }
    }
    public static string STR_LANDANO_EXPORT_NOTE
    {
      get
      {
        return Get("STR_LANDANO_EXPORT_NOTE");   
      }
    }
    /// <summary>
    /// Caption and DESCRIPTION text come from two separate keys and two separate calls to Get.
    /// </summary>
    public static string STR_MENU_EXPORT_LANDANO
    {
      get
      {
        return Get("STR_MENU_EXPORT_LANDANO");   
      }
    }
    public static string STR_MENU_EXPORT_LANDANO_DESCRIPTION
    {
      get
      {
        return Get("STR_MENU_EXPORT_LANDANO_DESCRIPTION");   
      }
    }
    public static string STR_MENU_HELP
    {
      get
      {
        return Get("STR_MENU_HELP");   
      }
    }
    public static string STR_MENU_LANDANO_SETTINGS
    {
      get
      {
        return Get("STR_MENU_LANDANO_SETTINGS");   
      }
    }
    public static string STR_MENU_LANDANO_SETTINGS_DESCRIPTION
    {
      get
      {
        return Get("STR_MENU_LANDANO_SETTINGS_DESCRIPTION");   
      }
    }
    public static string STR_MENU_REPORTS
    {
      get
      {
        return Get("STR_MENU_REPORTS");   
      }
    }
    public static string STR_MENU_WIND_LOAD
    {
      get
      {
        return Get("STR_MENU_WIND_LOAD");   
      }
    }
    /// <summary>
    /// The _LONG suffix is part of the key; no shorter variant is exposed among these properties.
    /// </summary>
    public static string STR_PROCESSING_IN_PROGRESS_LONG
    {
      get
      {
        return Get("STR_PROCESSING_IN_PROGRESS_LONG");   
      }
    }
    public static string TexturePathInfo
    {
      get
      {
        return Get("TexturePathInfo");   
      }
    }
    public static string TitleDoorFamilySelect
    {
      get
      {
        return Get("TitleDoorFamilySelect");   
      }
    }
    public static string TitleDoorSettings
    {
      get
      {
        return Get("TitleDoorSettings");   
      }
    }
    public static string TitleDownloadProgress
    {
      get
      {
        return Get("TitleDownloadProgress");   
      }
    }
    public static string TitleGenerateSandwich
    {
      get
      {
        return Get("TitleGenerateSandwich");   
      }
    }
    public static string TitleImportDetail
    {
      get
      {
        return Get("TitleImportDetail");   
      }
    }
    public static string TitleImportFamily
    {
      get
      {
        return Get("TitleImportFamily");   
      }
    }
    public static string TitleImportMaterial
    {
      get
      {
        return Get("TitleImportMaterial");   
      }
    }
    /// <summary>
    /// Distinct key from BtnCatastreTooltip above; each getter fetches only its own entry.
    /// </summary>
    public static string TooltipCatastreCatalogue
    {
      get
      {
        return Get("TooltipCatastreCatalogue");   
      }
    }
    /// <summary>
    /// Distinct key from BtnMaterialTooltip above, resolved independently.
    /// </summary>
    public static string TooltipMaterialCatalogue
    {
      get
      {
        return Get("TooltipMaterialCatalogue");   
      }
    }
    public static string UpdateFileNotValid
    {
      get
      {
        return Get("UpdateFileNotValid");   
      }
    }
    public static string UpdaterNotFound
    {
      get
      {
        return Get("UpdaterNotFound");   
      }
    }
    /// <summary>
    /// Var1 and Var2 are ordinary keys; the getter returns their text as GetString gives it for an
    /// empty values array.
    /// </summary>
    public static string Var1
    {
      get
      {
        return Get("Var1");   
      }
    }
    public static string Var2
    {
      get
      {
        return Get("Var2");   
      }
    }
    /// <summary>
    /// Property Wind_title reads the lower-case key wind_title, and Wind_tooltip below follows the
    /// same pattern.
    /// </summary>
    public static string Wind_title
    {
      get
      {
        return Get("wind_title");   
      }
    }
    public static string Wind_tooltip
    {
      get
      {
        return Get("wind_tooltip");   
      }
    }
  }
}
