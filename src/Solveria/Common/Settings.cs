/*
 * Central source of file-system paths, fixed file names and extensible-storage schema GUIDs.
 * Per-user folders sit under the roaming application-data folder and are created on first access;
 * templates and families are resolved relative to the executing assembly and throw
 * FileNotFoundException with a localized message when the file is absent. Several getters touch
 * the disk or read RevitAddon.Instance, so reading them can create folders and files and needs the
 * add-in to be initialized.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Solveria.Common
{
    public class Settings
    {
        public static string UserResourcesDir
        {
            get 
            { 
                // Ends with a backslash so callers append sub-folder and file names directly.
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\SolveRia Tools\\"; 
            }
        }

        public static string PluginDir
        {
            get
            {
                // Takes the first path segment ending in ".bundle", e.g. a directory
                // "…\Foo.bundle\Contents\" yields "Foo.bundle"; the fixed name is used when the
                // assembly is not inside such a folder.
                Regex regex = new Regex(@"[^\\]+\.bundle");
                Match match = regex.Match(Settings.CurrentAssemblyDirName);
                if(match.Success)
                {
                    return match.Groups[0].Value;
                }
                else
                {
                    return "solveria-tools.bundle";
                }
            }
        }

        public static string PluginsProgramDir
        {
            get
            { 
                // Machine-wide plugin folder; PluginsAppDir below is the per-user counterpart.
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "\\Autodesk\\ApplicationPlugins\\";
            }
        }

        public static string PluginsAppDir
        {
            get
            { 
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Autodesk\\ApplicationPlugins\\";
            }
        }

        public static string CurrentAssemblyPath
        {
            get
            {
                return Path.GetDirectoryName(CurrentAssembly) + @"\";
            }
        }

        public static string CurrentAssemblyResourcesDir
        {
            get
            {
                // Resources folder one level above the assembly folder, normalized by GetFullPath;
                // AssemblyResourcesDir builds the same location without normalization.
                return Path.GetFullPath(Path.Combine(Settings.CurrentAssemblyPath, @"..\Resources\"));
            }
        }

        public static string Version
        {
            get
            {
                // Used as the version sub-folder name by AssemblyResourceVersionDir.
                return "2024"; //change version in all files
            }
        }

        public static string ParamGroupProperty
        {
            get
            {
                return Solveria.LocalizedStrings.ParamGroupProperties;
            }
        }

        public static string AssemblyResourcesDir
        {
            get
            {
                return CurrentAssemblyPath + @"..\Resources\";
            }
        }

        public static string FilesDir
        {
            get
            {
                // Folder is created on first access; CreateDirectory also creates UserResourcesDir
                // when missing.
                string path = UserResourcesDir + "Files\\";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string FamiliesDir
        {
            get
            {
                string path = UserResourcesDir + "Families\\";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string TextureDir
        {
            get
            {
                string path = UserResourcesDir + "Textures\\";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string CatalogSharedParamsTxt
        {
            get
            {
                // One file per add-in language; it is written from the embedded resource only when
                // missing, so changes made by ParameterImporter persist until
                // CleanupSharedParametersFile deletes it.
                string path = UserResourcesDir + string.Format("SolveRia_Shared_Params_{0}.txt", Solveria.Addon.RevitAddon.Instance.Lang);

                Directory.CreateDirectory(UserResourcesDir);
                if (!File.Exists(path))
                    File.WriteAllText(path, Solveria.Properties.Resources.SolveRia_Shared_Params);

                return path;
            }
        }

        public static string CurrentAssembly
        {
            get
            {
                return Assembly.GetExecutingAssembly().Location;
            }
        }

        public static string CurrentAssemblyDirName
        {
            get
            {
                return Path.GetDirectoryName(CurrentAssembly) + @"\";
            }
        }

        public static string AssemblyResourceVersionDir
        {
            get
            {
                // Appends the version folder, e.g. "X\Resources\" plus the version gives
                // "X\Resources\<version>\".
                return string.Format(@"{0}{1}\", CurrentAssemblyResourcesDir, Version);
            }
        }

        public static string LayerTagFamily
        {
            get
            {
                string path = AssemblyResourceVersionDir + LayerTagFamilyName + ".rfa";
                if (!File.Exists(path))
                    throw new FileNotFoundException(LocalizedStrings.ErrLayerTagNotFound);
                return path;
            }
        }

        public static string LayerTagFamilyName
        {
            get
            {
                return "BT_Popisek_skladby";
            }
        }

        public static string RealLayerTagFamilyName
        {
            get
            {
                // Only language "cs" gets the same name as the family file; every other language
                // gets a different name.
                if (Solveria.Addon.RevitAddon.Instance.Lang == "cs")
                    return LayerTagFamilyName;
                else
                    return "BT_Layers_tag";
            }
        }

        public static string SharedParamTxt
        {
            get
            {
                // Taken from the Resources root, not from the version sub-folder used by the
                // templates.
                string path = CurrentAssemblyResourcesDir + "\\BT_shared_params.txt";
                if (!File.Exists(path))
                    throw new FileNotFoundException(LocalizedStrings.ErrTxtParamNotFound);
                return path;
            }
        }

        public static string RvtSandwichName
        {
            get
            {
                return "BT_project_template.rte";
            }
        }

        public static string RvtSandwich
        {
            get
            {
                string path = AssemblyResourceVersionDir + RvtSandwichName;
                if (!File.Exists(path))
                    throw new FileNotFoundException(LocalizedStrings.ErrSandwichTempNotFound);
                return path;
            }
        }

        /// <summary>
        /// Fixed GUIDs identify the schemas across sessions; data already stored in documents is
        /// found only under these exact values.
        /// </summary>
        public static Guid CatalogueSchemaGuid
        {
            get
            {
                return new Guid("{5D33BD98-66E3-4AB9-ADFE-6E61CF431798}");
            }
        }

        public static Guid DoorSchemaGuid
        {
            get
            {
                return new Guid("{CA214CF7-58D9-4864-A346-3C2EA8BCAD42}");
            }
        }

        public static Guid DoorParameterGuid
        {
            get
            {
                return new Guid("{231cdcf3-25b6-458c-b2d8-07549b40361a}");
            }
        }

        public static Guid SettingsGuid
        {
            get
            {
                return new Guid("{34dda8f9-80d6-4c5e-8e20-df98d64e7802}");
            }
        }

        public static string DetailTemplateName
        {
            get
            {
                return "BT_detail_template.rft";
            }
        }

        public static string DetailTemplate
        {
            get
            {
                string path = AssemblyResourceVersionDir + DetailTemplateName;
                if (!File.Exists(path))
                    throw new FileNotFoundException(LocalizedStrings.ErrDetailTempNotFound);
                return path;
            }
        }

        public static string LoadFamilyTemplateDir
        {
            get
            {
                // Returns the full path of a family template file in the version folder, not a
                // directory.
                string path = AssemblyResourceVersionDir + "BT_LOAD.rft";
                if (!File.Exists(path))
                    throw new FileNotFoundException(LocalizedStrings.ErrSandwichTempNotFound);
                return path;
            }
        }
    }
}
