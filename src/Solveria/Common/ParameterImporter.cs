/*
 * Adds shared parameters to a Revit document and binds them to categories, using a plugin-specific
 * shared-parameter text file. The constructor switches the application's SharedParametersFilename
 * to that file and opens or creates a property group and an "IFC" group; Dispose sets the previous
 * file name back, so each instance should be disposed once its work is done.
 * AddDefinitionToProject finds a definition by GUID in one of those groups, rewrites the text file
 * to drop a definition whose data type differs, creates a definition when none is left, and then
 * inserts the document binding. The file helpers treat the file as rows of tab-separated columns.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;
using System.Text;

namespace Solveria.Common
{
    public class ParameterImporter : IDisposable
    {
        readonly UIApplication uiApp;
        /// <summary>
        /// File name that was active before the constructor switched it; Dispose restores it.
        /// </summary>
        string defaultSharedFile;
        DefinitionGroup defGroup;
        DefinitionGroup ifcDefGroup;

        public ParameterImporter(UIApplication uiApp, string paramGroupName = null)
        {
            this.uiApp = uiApp;
            defaultSharedFile = (string)uiApp.Application.SharedParametersFilename.Clone();
            this.uiApp.Application.SharedParametersFilename = Settings.CatalogSharedParamsTxt;
            DefinitionFile sharedParameterFile = uiApp.Application.OpenSharedParameterFile();
            
            // A null group name falls back to the localized default group name.
            string currentParamGroup = paramGroupName == null ? Settings.ParamGroupProperty : paramGroupName;

            // Groups are looked up by name and created when missing, so a fresh file gets both
            // groups on first use.
            defGroup =  sharedParameterFile.Groups[currentParamGroup];
            if (defGroup == null)
                defGroup = sharedParameterFile.Groups.Create(currentParamGroup);

            ifcDefGroup = sharedParameterFile.Groups["IFC"];
            if (ifcDefGroup == null)
                ifcDefGroup = sharedParameterFile.Groups.Create("IFC");

        }

        public void AddDefinitionToProject(Document doc, Category elementCategory, string paramName, string paramGuid, string paramDescription, ForgeTypeId paramType, bool isInstance, BuiltInParameterGroup paramGroup, bool isIfc = false)
        {
            // isIfc selects the "IFC" group; otherwise the property group chosen in the
            // constructor is used.
            DefinitionGroup definitionGroup = isIfc ? ifcDefGroup : defGroup;

            // Braces are added when missing, so a bare GUID string and a braced one produce the
            // same Guid; any other malformed text still makes the Guid constructor throw.
            if(!paramGuid.StartsWith("{"))
                paramGuid = "{" + paramGuid;
            if (!paramGuid.EndsWith("}"))
                paramGuid += "}";
            Guid guid = new Guid(paramGuid);

            // The match is by GUID, not by name, so a renamed definition with the same GUID is
            // still reused.
            Definition paramDef = (from d in definitionGroup.Definitions
                                    where (d as ExternalDefinition).GUID == guid
                                    select d).FirstOrDefault();

            // A definition with this GUID but another data type is removed from the text file: the
            // application's file name is cleared during the rewrite, then set back and the file
            // reopened so definitionGroup refers to the reloaded group instead of the old one. A
            // new definition is then created below with the same GUID.
            if (paramDef != null && paramDef.GetDataType() != paramType)
            {
                uiApp.Application.SharedParametersFilename = null;
                RemoveSharedParameterFromFile(paramDef.Name, Settings.CatalogSharedParamsTxt);
                uiApp.Application.SharedParametersFilename = Settings.CatalogSharedParamsTxt;
                paramDef = null;
                var file = uiApp.Application.OpenSharedParameterFile();
                definitionGroup = file.Groups[definitionGroup.Name];
            }

            if (paramDef == null)
            {
                // Name clashes get a numeric suffix: if "Width" is taken the loop tries "Width
                // (1)", "Width (2)" and so on; after "Width (20)" i reaches 21 and the loop stops,
                // keeping that last name.
                string currentParamName = paramName;
                int i = 1;
                while (definitionGroup.Definitions.Where(d => d.Name == currentParamName).Count() != 0)
                {
                    currentParamName = string.Format("{0} ({1})", paramName, i);
                    i++;
                    if(i > 20)
                    {
                        break; //at maximum 20 parameters
                    }
                }
                ExternalDefinitionCreationOptions edco = new ExternalDefinitionCreationOptions(currentParamName, paramType);
                edco.Visible = true;
                edco.GUID = guid;
                edco.Description = paramDescription;
                paramDef = definitionGroup.Definitions.Create(edco);
            }

            // The new binding covers the target category and is an instance or type binding
            // according to isInstance.
            CategorySet myCategories = new CategorySet();
            myCategories.Insert(elementCategory);

            Binding bindingDefinition = null;
            if (isInstance)
                bindingDefinition = new InstanceBinding(myCategories);
            else
                bindingDefinition = new TypeBinding(myCategories);

            // If the parameter is already bound, categories of its current binding of the same
            // kind are added to myCategories; the old binding is removed either way and the new
            // one inserted. When the existing binding is of the other kind, eb is null and no
            // categories are merged.
            if (doc.ParameterBindings.Contains(paramDef))
            {
                ElementBinding eb = null;
                if (isInstance)
                    eb = doc.ParameterBindings[paramDef] as InstanceBinding;
                else
                    eb = doc.ParameterBindings[paramDef] as TypeBinding;
                if (eb != null)
                {
                    foreach (Category category in eb.Categories)
                    {
                        if (!myCategories.Contains(category))
                            myCategories.Insert(category);
                    }
                }
                doc.ParameterBindings.Remove(paramDef);
            }
            doc.ParameterBindings.Insert(paramDef, bindingDefinition, paramGroup);
        }

        /// <summary>
        /// Deleting the file makes the next read of Settings.CatalogSharedParamsTxt recreate it
        /// from the embedded resource.
        /// </summary>
        internal static void CleanupSharedParametersFile()
        {
            File.Delete(Settings.CatalogSharedParamsTxt);
        }

        /// <summary>
        /// Restores the shared-parameter file name saved by the constructor and disposes the two
        /// groups.
        /// </summary>
        public void Dispose()
        {
            uiApp.Application.SharedParametersFilename = defaultSharedFile;
            if (defGroup != null)
                defGroup.Dispose();

            if (ifcDefGroup != null)
                ifcDefGroup.Dispose();
        }

        /// <summary>
        /// Removes the first row from index 6 onward whose third column equals paramName, e.g. a
        /// row whose columns are PARAM, a GUID and "Width" matches "Width". Returns false without
        /// writing the file when no row matches.
        /// </summary>
        bool RemoveSharedParameterFromFile(string paramName, string fileName)
        {
            List<string[]> lines = ReadSharedParameterFile(fileName);

            //lines:        0.line          - version
            //              1. line         - filepath param
            //              2. line         - 
            //              3. line         - Group header
            //              4. line         - Params head
            //              5. line         - Common parameter header
            //              6. line to end  - Parameters

            int findCommonParamIndex = -1;
            if (lines.Count > 6)
            {
                for (int i = 6; i < lines.Count; i++)
                {
                    if (lines[i][2] == paramName)
                    {
                        findCommonParamIndex = i;
                        break;
                    }
                }
            }

            if (findCommonParamIndex == -1)
                return false;

            lines.RemoveAt(findCommonParamIndex);

            WriteContentBackToTxtFile(lines, fileName);
            return true;
        }

        List<string[]> ReadSharedParameterFile(string path)
        {
            List<string[]> lines = new List<string[]>();
            // Every line, blank ones included, becomes one array because Split always returns at
            // least one element, so list indexes match file line numbers.
            using (StreamReader sr = new StreamReader(path))
            {
                while (sr.EndOfStream == false)
                {
                    string[] line = sr.ReadLine().Split(new char[] { '\t' });
                    if (line != null && line.Length != 0)
                    {
                        lines.Add(line);
                    }
                }
            }
            return lines;
        }

        void WriteContentBackToTxtFile(List<string[]> lines, string path)
        {
            // The file is overwritten in UTF-16 (Encoding.Unicode) rather than appended to.
            using (StreamWriter sr = new StreamWriter(path, false, Encoding.Unicode))
            {
                foreach (string[] s in lines)
                {
                    string outVal = string.Empty;
                    foreach (string word in s)
                    {
                        outVal += string.Format("{0}\t", word);
                    }
                    // Drops the tab added after the last column, e.g. columns "A" and "B" give
                    // "A\tB\t" and are written as "A\tB".
                    outVal = outVal.Remove(outVal.Length - 1);
                    sr.WriteLine(outVal);
                }
            }
        }
    }
}
