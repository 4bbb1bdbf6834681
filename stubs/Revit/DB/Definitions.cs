// Part of the Revit API stand-in: parameter definitions (Definition, InternalDefinition, ExternalDefinition), the
// shared-parameter file (DefinitionFile, DefinitionGroups, Definitions; Revit's tab-separated text format) and
// ExternalDefinitionCreationOptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public abstract partial class Definition : IDisposable
    {
        internal string name;
        internal ForgeTypeId dataType;
        internal ForgeTypeId groupType;

        public string Name => name;

        public ForgeTypeId GetDataType() => dataType ?? SpecTypeId.String.Text;

        public ForgeTypeId GetGroupTypeId() => groupType ?? GroupTypeId.Data;

        public virtual void Dispose()
        {
        }
    }

    public partial class InternalDefinition : Definition
    {
        internal BuiltInParameter builtIn;
        internal Guid? guid;

        internal InternalDefinition(string name, BuiltInParameter bip, ForgeTypeId spec, ForgeTypeId group)
        {
            this.name = name;
            builtIn = bip;
            dataType = spec;
            groupType = group;
        }

        public BuiltInParameter BuiltInParameter => builtIn;

        public override bool Equals(object obj)
        {
            if (obj is InternalDefinition o)
            {
                if (builtIn != BuiltInParameter.INVALID || o.builtIn != BuiltInParameter.INVALID)
                {
                    return builtIn == o.builtIn;
                }
                if (guid.HasValue || o.guid.HasValue)
                {
                    return guid == o.guid;
                }
                return name == o.name;
            }
            if (obj is ExternalDefinition e)
            {
                return guid == e.GUID;
            }
            return false;
        }

        public override int GetHashCode() => builtIn != BuiltInParameter.INVALID ? (int)builtIn
            : guid?.GetHashCode() ?? (name ?? "").GetHashCode();
    }

    public partial class ExternalDefinition : Definition
    {
        internal ExternalDefinition(DefinitionGroup owner, string name, ForgeTypeId spec, Guid guid)
        {
            OwnerGroup = owner;
            this.name = name;
            dataType = spec;
            GUID = guid;
            Visible = true;
            UserModifiable = true;
            Description = "";
        }

        public Guid GUID { get; internal set; }

        public DefinitionGroup OwnerGroup { get; internal set; }

        public bool Visible { get; internal set; }

        public bool UserModifiable { get; internal set; }

        public bool HideWhenNoValue { get; internal set; }

        public string Description { get; internal set; }

        internal ForgeTypeId dataCategory;

        public override bool Equals(object obj)
        {
            if (obj is ExternalDefinition e)
            {
                return e.GUID == GUID;
            }
            if (obj is InternalDefinition i)
            {
                return i.guid == GUID;
            }
            return false;
        }

        public override int GetHashCode() => GUID.GetHashCode();
    }

    public partial class ExternalDefinitionCreationOptions
    {
        private ForgeTypeId type;

        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
        {
            Name = name;
            SetDataType(dataType);
            GUID = Guid.NewGuid();
            Visible = true;
            UserModifiable = true;
            Description = "";
        }

        public string Name { get; set; }

        public Guid GUID { get; set; }

        public bool Visible { get; set; }

        public bool UserModifiable { get; set; }

        public bool HideWhenNoValue { get; set; }

        public string Description { get; set; }

        public ForgeTypeId GetDataType() => type;

        /// <summary>As Revit: the type must be a spec or a category (a parameter id like ParameterTypeId.TextText is rejected).</summary>
        public void SetDataType(ForgeTypeId dataType)
        {
            if (dataType == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("dataType");
            }
            if (!SpecUtils.IsSpec(dataType) && !Category.IsBuiltInCategory(dataType))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    "dataType is neither a spec nor a category identifier.", "dataType");
            }
            type = dataType;
        }
    }

    /// <summary>A shared-parameter file opened through Application.OpenSharedParameterFile.</summary>
    public partial class DefinitionFile : IDisposable
    {
        internal DefinitionFile(string path)
        {
            Filename = path;
            Groups = new DefinitionGroups(this);
        }

        public string Filename { get; }

        public DefinitionGroups Groups { get; }

        public void Dispose()
        {
        }

        /// <summary>Reads a shared-parameter file (UTF-16 or UTF-8, tab separated: *META / *GROUP / *PARAM).</summary>
        internal static DefinitionFile Open(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            var file = new DefinitionFile(path);
            var groupsById = new Dictionary<int, DefinitionGroup>();
            string[] header = null;
            foreach (var raw in ReadLines(path))
            {
                var line = raw.TrimEnd('\r', '\n');
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                var cols = line.Split('\t');
                if (cols[0].StartsWith("*", StringComparison.Ordinal))
                {
                    header = cols;
                    continue;
                }
                string Col(string name)
                {
                    if (header == null)
                    {
                        return null;
                    }
                    var i = Array.IndexOf(header, name);
                    return i >= 0 && i < cols.Length ? cols[i] : null;
                }
                switch (cols[0])
                {
                    case "META":
                        break;
                    case "GROUP":
                        if (int.TryParse(Col("ID"), out var gid))
                        {
                            var g = new DefinitionGroup(file, Col("NAME") ?? "") { id = gid };
                            groupsById[gid] = g;
                            file.Groups.items.Add(g);
                        }
                        break;
                    case "PARAM":
                        if (!Guid.TryParse(Col("GUID"), out var guid))
                        {
                            break;
                        }
                        int.TryParse(Col("GROUP"), out var pg);
                        if (!groupsById.TryGetValue(pg, out var owner))
                        {
                            owner = new DefinitionGroup(file, "Group " + pg) { id = pg };
                            groupsById[pg] = owner;
                            file.Groups.items.Add(owner);
                        }
                        var spec = SharedParameterTypes.FromFileName(Col("DATATYPE"));
                        var def = new ExternalDefinition(owner, Col("NAME") ?? "", spec, guid)
                        {
                            Visible = Col("VISIBLE") != "0",
                            Description = Col("DESCRIPTION") ?? "",
                            UserModifiable = Col("USERMODIFIABLE") != "0",
                            HideWhenNoValue = Col("HIDEWHENNOVALUE") == "1"
                        };
                        var dc = Col("DATACATEGORY");
                        if (!string.IsNullOrEmpty(dc))
                        {
                            def.dataCategory = new ForgeTypeId(dc);
                        }
                        owner.Definitions.items.Add(def);
                        break;
                }
            }
            return file;
        }

        private static IEnumerable<string> ReadLines(string path)
        {
            var bytes = File.ReadAllBytes(path);
            Encoding enc = new UTF8Encoding(false);
            if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
            {
                enc = Encoding.Unicode;
            }
            else if (bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF)
            {
                enc = Encoding.BigEndianUnicode;
            }
            using (var reader = new StreamReader(new MemoryStream(bytes), enc, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }

        /// <summary>Writes the file back in Revit's format (UTF-16 with BOM, as Revit writes it).</summary>
        internal void Write()
        {
            var sb = new StringBuilder();
            sb.Append("# This is a Revit shared parameter file.\r\n");
            sb.Append("# Do not edit manually.\r\n");
            sb.Append("*META\tVERSION\tMINVERSION\r\n");
            sb.Append("META\t2\t1\r\n");
            sb.Append("*GROUP\tID\tNAME\r\n");
            foreach (var g in Groups.items)
            {
                sb.Append("GROUP\t").Append(g.id.ToString(CultureInfo.InvariantCulture)).Append('\t').Append(g.Name).Append("\r\n");
            }
            sb.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE\r\n");
            foreach (var g in Groups.items)
            {
                foreach (var d in g.Definitions.items.OfType<ExternalDefinition>())
                {
                    sb.Append("PARAM\t").Append(d.GUID.ToString("D"))
                        .Append('\t').Append(d.Name)
                        .Append('\t').Append(SharedParameterTypes.ToFileName(d.GetDataType()))
                        .Append('\t').Append(d.dataCategory?.TypeId ?? "")
                        .Append('\t').Append(g.id.ToString(CultureInfo.InvariantCulture))
                        .Append('\t').Append(d.Visible ? "1" : "0")
                        .Append('\t').Append(d.Description ?? "")
                        .Append('\t').Append(d.UserModifiable ? "1" : "0")
                        .Append('\t').Append(d.HideWhenNoValue ? "1" : "0")
                        .Append("\r\n");
                }
            }
            File.WriteAllText(Filename, sb.ToString(), Encoding.Unicode);
        }
    }

    public partial class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile file;
        internal readonly List<DefinitionGroup> items = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file)
        {
            this.file = file;
        }

        /// <summary>The group of that name, or null.</summary>
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public DefinitionGroup this[string name] => get_Item(name);

        public DefinitionGroup get_Item(string name) => items.FirstOrDefault(g => g.Name == name);

        public bool Contains(string name) => get_Item(name) != null;

        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The group name is empty.", "name");
            }
            if (Contains(name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A group named \"" + name + "\" already exists.", "name");
            }
            var g = new DefinitionGroup(file, name) { id = items.Count == 0 ? 1 : items.Max(x => x.id) + 1 };
            items.Add(g);
            file.Write();
            return g;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DefinitionGroup : IDisposable
    {
        internal readonly DefinitionFile file;
        internal int id;

        internal DefinitionGroup(DefinitionFile file, string name)
        {
            this.file = file;
            Name = name;
            Definitions = new Definitions(this);
        }

        public string Name { get; }

        public Definitions Definitions { get; }

        public void Dispose()
        {
        }
    }

    public partial class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionGroup group;
        internal readonly List<Definition> items = new List<Definition>();

        internal Definitions(DefinitionGroup group)
        {
            this.group = group;
        }

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (options == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("options");
            }
            if (string.IsNullOrEmpty(options.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The definition name is empty.", "options");
            }
            if (items.Any(d => d.Name == options.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    "A definition named \"" + options.Name + "\" already exists in the group.", "options");
            }
            var all = group.file.Groups.items.SelectMany(g => g.Definitions.items).OfType<ExternalDefinition>();
            if (all.Any(d => d.GUID == options.GUID))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(
                    "A definition with the GUID " + options.GUID + " already exists in the file.", "options");
            }
            var spec = options.GetDataType();
            var def = new ExternalDefinition(group, options.Name, spec, options.GUID)
            {
                Visible = options.Visible,
                UserModifiable = options.UserModifiable,
                HideWhenNoValue = options.HideWhenNoValue,
                Description = options.Description ?? ""
            };
            if (Category.IsBuiltInCategory(spec))
            {
                def.dataType = SpecTypeId.Reference.FamilyType;
                def.dataCategory = spec;
            }
            items.Add(def);
            group.file.Write();
            return def;
        }

        public IEnumerator<Definition> GetEnumerator() => items.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
