// Part of the Revit API stand-in: the element-kind side of Autodesk.Revit.DB.Document: Create, FamilyCreate,
// FamilyManager, OwnerFamily, LoadFamily / LoadFamilySymbol (family files are model files with "isFamily":true),
// Import of drawings, PrintManager and print settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private Autodesk.Revit.Creation.Document create;
        private Autodesk.Revit.Creation.FamilyItemFactory familyCreate;
        private FamilyManager familyManager;
        internal readonly DocumentPrintState PrintState = new DocumentPrintState();

        /// <summary>Print jobs submitted through PrintManager.SubmitPrint (nothing is printed).</summary>
        internal readonly List<PrintJob> PrintJobs = new List<PrintJob>();

        public Autodesk.Revit.Creation.Document Create => create ?? (create = new Autodesk.Revit.Creation.Document(this));

        /// <summary>Form creation in a family document (null in a project).</summary>
        public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate =>
            !IsFamilyDocument ? null : familyCreate ?? (familyCreate = new Autodesk.Revit.Creation.FamilyItemFactory(this));

        /// <summary>The types and family parameters of a family document (null in a project).</summary>
        public FamilyManager FamilyManager => !IsFamilyDocument ? null : familyManager ?? (familyManager = new FamilyManager(this));

        /// <summary>The family a family document defines (created on first use when the file has none).</summary>
        public Family OwnerFamily
        {
            get
            {
                if (!IsFamilyDocument)
                {
                    return null;
                }
                Family f = AllElements().OfType<Family>().FirstOrDefault();
                if (f == null)
                {
                    loading++;
                    try
                    {
                        f = new Family(this) { name = Title };
                        f.Data["familyCategory"] = (long)BuiltInCategory.OST_GenericModel;
                        AddElement(f);
                    }
                    finally
                    {
                        loading--;
                    }
                }
                return f;
            }
        }

        public PrintManager PrintManager => new PrintManager(this);

        public ICollection<ElementId> GetPrintSettingIds() => AllElements().OfType<PrintSetting>().Select(p => p.Id).ToList();

        // --- Loading families ---

        public bool LoadFamily(string filename, out Family family) => LoadFamily(filename, null, out family);

        /// <summary>Loads a family file; false (family null) when a family of that name is kept as it is.</summary>
        public bool LoadFamily(string filename, IFamilyLoadOptions familyLoadOptions, out Family family)
        {
            Document familyDoc = OpenFamilyFile(filename);
            string name = Path.GetFileNameWithoutExtension(filename);
            bool loaded = false;
            Family result = null;
            InLoadTransaction(() => result = FamilyLoader.Load(familyDoc, this, familyLoadOptions, false, name, null, out loaded));
            family = loaded ? result : null;
            return loaded;
        }

        /// <summary>Called on a family document: loads its family into the target (an existing one is overwritten).</summary>
        public Family LoadFamily(Document targetDocument) => LoadFamily(targetDocument, null);

        public Family LoadFamily(Document targetDocument, IFamilyLoadOptions familyLoadOptions)
        {
            if (targetDocument == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("targetDocument");
            }
            if (IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The family document has an open transaction.");
            }
            Family result = null;
            string name = !string.IsNullOrEmpty(PathName) ? Path.GetFileNameWithoutExtension(PathName) : Title;
            targetDocument.InLoadTransaction(() =>
                result = FamilyLoader.Load(this, targetDocument, familyLoadOptions, true, name, null, out _));
            return result;
        }

        public bool LoadFamilySymbol(string filename, string name, out FamilySymbol symbol) =>
            LoadFamilySymbol(filename, name, null, out symbol);

        /// <summary>Loads one type of a family file (the family too when missing).</summary>
        public bool LoadFamilySymbol(string filename, string name, IFamilyLoadOptions familyLoadOptions, out FamilySymbol symbol)
        {
            Document familyDoc = OpenFamilyFile(filename);
            string familyName = Path.GetFileNameWithoutExtension(filename);
            Family family = AllElements().OfType<Family>().FirstOrDefault(f => f.Name == familyName);
            symbol = family?.GetFamilySymbolIds().Select(GetElement).OfType<FamilySymbol>().FirstOrDefault(s => s.Name == name);
            if (symbol != null)
            {
                return false;
            }
            bool loaded = false;
            Family result = null;
            InLoadTransaction(() => result = FamilyLoader.Load(familyDoc, this, familyLoadOptions, true, familyName, name, out loaded));
            symbol = result?.GetFamilySymbolIds().Select(GetElement).OfType<FamilySymbol>().FirstOrDefault(s => s.Name == name);
            return loaded && symbol != null;
        }

        private static Document OpenFamilyFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The file name is empty.", "filename");
            }
            Document familyDoc = OpenFile(filename);
            if (!familyDoc.IsFamilyDocument)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The file \"" + filename + "\" is not a family file.", "filename");
            }
            return familyDoc;
        }

        /// <summary>Runs a change in the open transaction, or in a "Load Family" transaction of its own.</summary>
        private void InLoadTransaction(Action action)
        {
            if (IsModifiable)
            {
                action();
                return;
            }
            using (var t = new Transaction(this, "Load Family"))
            {
                t.Start();
                action();
                t.Commit();
            }
        }

        // --- Import ---

        /// <summary>Imports a drawing (read as a model file; its curves become one ImportInstance).</summary>
        public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            if (options == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("options");
            }
            EnsureModifiable();
            ImportInstance import = ImportInstance.Make(this, file, options, pDBView);
            elementId = import.Id;
            return true;
        }
    }
}
