// Part of the Revit API stand-in: ElementType (base of all types), ElementTypeGroup, and the project-wide elements
// ProjectInfo, SiteLocation, ProjectLocation (+ ProjectPosition) and Level.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ElementType : Element
    {
        internal ElementType()
        {
        }

        internal ElementType(Document document) : base(document)
        {
        }

        public virtual string FamilyName
        {
            get => (string)Data["familyName"] ?? ElementTypeGroupInfo.DefaultFamilyName(this);
            internal set => Data["familyName"] = value;
        }

        /// <summary>A copy of this type (same class, data, parameters and entities) with a new name.</summary>
        public virtual ElementType Duplicate(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is empty.", "name");
            }
            var doc = Document;
            if (doc.AllElements().OfType<ElementType>().Any(t => t.GetType() == GetType() && t.Name == name
                && t.FamilyName == FamilyName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + name + "\" is already in use.", "name");
            }
            doc.EnsureModifiable();
            var state = SaveState();
            var copy = (ElementType)CreateOfClass(GetType().Name, doc);
            state["id"] = -1;
            state["uniqueId"] = null;
            copy.LoadState(state);
            copy.uniqueId = null;
            copy.name = name;
            doc.AddElement(copy);
            OnDuplicated(copy);
            return copy;
        }

        /// <summary>Lets a subclass fix up the copy (e.g. nested ids); H4 overrides.</summary>
        internal virtual void OnDuplicated(ElementType copy)
        {
        }
    }

    /// <summary>
    /// This holds only the twelve groups shown. Revit's ElementTypeGroup has many more, for example
    /// ViewportType.
    /// </summary>
    public enum ElementTypeGroup
    {
        CeilingType,
        DetailGroupType,
        DimensionType,
        FloorType,
        FoundationSlabType,
        LevelType,
        LinearDimensionType,
        ModelGroupType,
        RoofType,
        TextNoteType,
        WallType,
        FilledRegionType
    }

    internal static class ElementTypeGroupInfo
    {
        /// <summary>The stand-in class whose elements form a group (by simple name).</summary>
        internal static string ClassNameOf(ElementTypeGroup group)
        {
            switch (group)
            {
                case ElementTypeGroup.TextNoteType:
                    return "TextNoteType";
                case ElementTypeGroup.WallType:
                    return "WallType";
                case ElementTypeGroup.FloorType:
                case ElementTypeGroup.FoundationSlabType:
                    return "FloorType";
                case ElementTypeGroup.RoofType:
                    return "RoofType";
                case ElementTypeGroup.CeilingType:
                    return "CeilingType";
                case ElementTypeGroup.LevelType:
                    return "LevelType";
                case ElementTypeGroup.ModelGroupType:
                case ElementTypeGroup.DetailGroupType:
                    return "GroupType";
                case ElementTypeGroup.DimensionType:
                case ElementTypeGroup.LinearDimensionType:
                    return "DimensionType";
                case ElementTypeGroup.FilledRegionType:
                    return "FilledRegionType";
                default:
                    return group.ToString();
            }
        }

        internal static string DefaultFamilyName(ElementType t)
        {
            switch (t.GetType().Name)
            {
                case "WallType":
                    return "Basic Wall";
                case "FloorType":
                    return "Floor";
                case "RoofType":
                    return "Basic Roof";
                case "CeilingType":
                    return "Compound Ceiling";
                case "TextNoteType":
                    return "Text";
                case "ViewFamilyType":
                    return "View";
                default:
                    return t.Category?.Name ?? "";
            }
        }
    }

    /// <summary>The project information element (one per project).</summary>
    public partial class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document)
        {
            SetCategory(BuiltInCategory.OST_ProjectInformation);
        }

        private string Get(string key) => (string)Data[key] ?? "";

        private void Set(string key, string value)
        {
            Document?.EnsureModifiable();
            Data[key] = value ?? "";
            Touch(ChangeKind.Parameter);
        }

        public new string Name
        {
            get => Get("projectName");
            set => Set("projectName", value);
        }

        public string Address
        {
            get => Get("address");
            set => Set("address", value);
        }

        public string Author
        {
            get => Get("author");
            set => Set("author", value);
        }

        public string ClientName
        {
            get => Get("clientName");
            set => Set("clientName", value);
        }

    }

    /// <summary>The site location (geographic position; latitude/longitude in radians as in Revit).</summary>
    public partial class SiteLocation : Element
    {
        internal SiteLocation(Document document) : base(document)
        {
        }

        private double Get(string key, double fallback) => (double?)Data[key] ?? fallback;

        private void Set(string key, double value)
        {
            Document?.EnsureModifiable();
            Data[key] = value;
            Touch(ChangeKind.Parameter);
        }

        /// <summary>Radians (default: Prague, as a Czech template would have).</summary>
        public double Latitude
        {
            get => Get("latitude", 50.0833 * Math.PI / 180.0);
            set => Set("latitude", value);
        }

        public double Longitude
        {
            get => Get("longitude", 14.4167 * Math.PI / 180.0);
            set => Set("longitude", value);
        }

        public string PlaceName
        {
            get => (string)Data["placeName"] ?? "Prague, Czech Republic";
            set
            {
                Document?.EnsureModifiable();
                Data["placeName"] = value ?? "";
                Touch(ChangeKind.Parameter);
            }
        }
    }

    /// <summary>A named placement of the project (shared coordinates).</summary>
    public partial class ProjectLocation : Element
    {
        internal ProjectLocation(Document document) : base(document)
        {
        }

        /// <summary>The position (offsets and angle to true north) stored for this location.</summary>
        public ProjectPosition GetProjectPosition(XYZ point)
        {
            return new ProjectPosition((double?)Data["eastWest"] ?? 0, (double?)Data["northSouth"] ?? 0,
                (double?)Data["elevation"] ?? 0, (double?)Data["angle"] ?? 0);
        }
    }

    public partial class ProjectPosition : IDisposable
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest;
            NorthSouth = northSouth;
            Elevation = elevation;
            Angle = angle;
        }

        public double EastWest { get; set; }

        public double NorthSouth { get; set; }

        public double Elevation { get; set; }

        /// <summary>Angle from project north to true north, radians.</summary>
        public double Angle { get; set; }

        public void Dispose()
        {
        }
    }

    /// <summary>A level: a named elevation (feet) that elements and plan views refer to.</summary>
    public partial class Level : Element
    {
        internal Level(Document document) : base(document)
        {
            SetCategory(BuiltInCategory.OST_Levels);
        }

        public double Elevation
        {
            get => (double?)Data["elevation"] ?? 0.0;
            set
            {
                Document?.EnsureModifiable();
                Data["elevation"] = value;
                Touch(ChangeKind.Geometry | ChangeKind.Parameter);
            }
        }

        /// <summary>Elevation relative to the project base point (which the stand-in keeps at 0).</summary>
        public double ProjectElevation => Elevation;

        public static Level Create(Document document, double elevation)
        {
            if (document == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("document");
            }
            document.EnsureModifiable();
            var level = new Level(document);
            level.Data["elevation"] = elevation;
            var n = document.AllElements().OfType<Level>().Count() + 1;
            var name = "Level " + n;
            while (document.AllElements().OfType<Level>().Any(l => l.Name == name))
            {
                name = "Level " + ++n;
            }
            level.name = name;
            var type = document.AllElements().OfType<ElementType>().FirstOrDefault(t => t.GetType().Name == "LevelType");
            if (type != null)
            {
                level.SetTypeIdRaw(type.Id);
            }
            return document.AddElement(level);
        }

        internal override Parameter ComputeParameter(BuiltInParameter bip)
        {
            switch (bip)
            {
                case BuiltInParameter.LEVEL_ELEV:
                    return Parameter.CreateComputed(this, bip, StorageType.Double, Elevation, false, SpecTypeId.Length);
                default:
                    return null;
            }
        }

        internal override bool SetComputedParameter(BuiltInParameter bip, object value)
        {
            switch (bip)
            {
                case BuiltInParameter.LEVEL_ELEV:
                    Elevation = (double)value;
                    return true;
                default:
                    return base.SetComputedParameter(bip, value);
            }
        }

        internal override IEnumerable<BuiltInParameter> ComputedParameterIds() =>
            new[] { BuiltInParameter.LEVEL_ELEV };
    }
}
