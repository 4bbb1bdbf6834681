// Managed MelroBex bridge: namespace MelroBex.UserData (SolveRia user data) and MelroBex.XMLParser. Managed only.
//
// The user-data XML is the serialised form of Solveria.Common.UserData.SolveRiaUserData (src/Solveria/Common, WriteToXml),
// extended by property sets and the element-synchronisation record. Root "SolveRiaUserData", no namespace:
//
//   <SolveRiaUserData version="1">
//     <CustomProperties>...</CustomProperties>        (the model's Etics / Composition / Condensation, kept as they are)
//     <Properties>
//       <Unique><guid>6f1c...</guid></Unique>         (unique properties: one child element per name, text = value)
//     </Properties>
//     <PropertySets>
//       <PropertySet name="Pset_WallCommon">
//         <Property guid="..." name="..." description="..." value="..." RvtParam="ALL_MODEL_MARK"
//                   RvtParamGroup="PG_DATA" RvtParameterType="1" RvtCreateParam="true" IsInstance="false"/>
//       </PropertySet>
//     </PropertySets>
//     <ElementSynchronization Enabled="true" ParentElement="12345" SyncExistence="true" SyncHeading="false"
//         SyncInclination="false" SyncLength="false" SyncHeight="false" SyncFloorIndex="false" SyncMirror="false"
//         FlippedMirror="false" SyncPosition="None|LCS|OCS|Elevation" PositionOrigin="0.5" PositionOriginZ="0"
//         PositionReference="-9999" HeadingOffset="0" InclinationOffset="0" PositionOffsetX="0" PositionOffsetY="0"
//         PositionOffsetZ="0" SyncLengthParameter="" SyncHeigthParameter=""/>
//   </SolveRiaUserData>
//
// Absent attributes take the defaults: false, 0, "", SyncPosition None, PositionReference -9999 (Wire = the parent's
// axis; else 0..100 % across it), Enabled true. Numbers use the invariant culture; angles in radians, offsets in metres.
// The default (empty) user data is <SolveRiaUserData version="1"/>.
// In a catalogue XML file (XMLParser) an element's user data is its child element <SolveRiaUserData>.
namespace MelroBex.UserData
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;
    using MelroBex.Handlers.Element.Definitions;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public enum TPositionSynchronisation
    {
        None,
        LCS,
        OCS,
        Elevation
    }

    public enum TPositionReference
    {
        Wire = -9999
    }

    // SolveRia user data of an element or catalogue item (JSON: its XML text).
    [JsonConverter(typeof(UserDataJson))]
    public class SolveriaUserData : IDisposable
    {
        internal const string RootName = "SolveRiaUserData";
        internal XElement Root;

        public SolveriaUserData()
        {
            this.MakeDefault();
        }

        internal SolveriaUserData(XElement root)
        {
            // This deep copy means edits to this user data never touch the catalogue document, and
            // the copy has no parent.
            this.Root = new XElement(root);
        }

        // Reads the user-data XML; null or blank gives the default user data.
        public void Set(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                this.MakeDefault();
                return;
            }
            // Malformed text throws XmlException. Root is replaced only after both checks pass, so
            // a failed Set leaves the previous data.
            XElement root = XElement.Parse(xml);
            // Only the local name is compared, so a namespaced root is accepted too.
            if (root.Name.LocalName != RootName)
            {
                throw new FormatException("Not SolveRia user data: <" + root.Name.LocalName + ">");
            }
            this.Root = root;
        }

        public override string ToString()
        {
            return this.Root.ToString(SaveOptions.DisableFormatting);
        }

        public void MakeDefault()
        {
            this.Root = new XElement(RootName, new XAttribute("version", "1"));
        }

        public bool IsDefault()
        {
            // Only child elements count and attributes are ignored, so <SolveRiaUserData
            // version="2"/> is default too.
            return !this.Root.HasElements;
        }

        // The unique properties; changes write through to this user data.
        public SolveriaXMLProperties GetProperties()
        {
            // The view keeps the owner, not its root, so after Set or MakeDefault it works on the
            // new root.
            return new SolveriaXMLProperties(this);
        }

        // A copy of the property sets.
        public SolveriaPropertySets GetPropertySets()
        {
            XElement sets = this.Root.Element("PropertySets");
            // The sets and their properties are read now, and later changes to this user data
            // don't show in them.
            return new SolveriaPropertySets(sets == null ? new SolveriaPropertySet[0] : sets.Elements("PropertySet").Select(s => new SolveriaPropertySet(s)));
        }

        public bool HasElementSynchronization()
        {
            // This checks presence only, so a record with Enabled="false" still counts.
            return this.Root.Element("ElementSynchronization") != null;
        }

        // A detached copy of the synchronisation record of the element targetId carrying this user data.
        public ElementSynchronisationInfo GetElementSynchronization(string targetId)
        {
            XElement e = this.Root.Element("ElementSynchronization");
            return e == null ? null : new ElementSynchronisationInfo(e, targetId);
        }

        public void Dispose()
        {
        }
    }

    // The unique properties of a user data (Properties/Unique/NAME).
    public class SolveriaXMLProperties : IDisposable
    {
        readonly SolveriaUserData owner;

        internal SolveriaXMLProperties(SolveriaUserData owner)
        {
            this.owner = owner;
        }

        public bool HasUniquePropertyValue(string name)
        {
            return this.Find(name) != null;
        }

        public void SetUniquePropertyValue(string name, string value)
        {
            XElement property = this.Find(name);
            if (property == null)
            {
                XElement properties = this.owner.Root.Element("Properties");
                if (properties == null)
                {
                    this.owner.Root.Add(properties = new XElement("Properties"));
                }
                XElement unique = properties.Element("Unique");
                if (unique == null)
                {
                    properties.Add(unique = new XElement("Unique"));
                }
                // The name becomes an XML element name; one that is not a valid XML name throws
                // XmlException.
                unique.Add(property = new XElement(name));
            }
            // Null is stored as empty text, so the property still counts as present afterwards.
            property.Value = value ?? "";
        }

        XElement Find(string name)
        {
            XElement properties = this.owner.Root.Element("Properties");
            // Only the first Properties element is searched; with duplicate names the first match
            // is read and written.
            return properties?.Elements("Unique").Elements(name).FirstOrDefault();
        }

        public void Dispose()
        {
        }
    }

    public class SolveriaPropertySets : IEnumerable<SolveriaPropertySet>, IDisposable
    {
        readonly List<SolveriaPropertySet> sets;

        internal SolveriaPropertySets(IEnumerable<SolveriaPropertySet> sets)
        {
            // ToList takes the snapshot, so the source query runs once here.
            this.sets = sets.ToList();
        }

        public IEnumerator<SolveriaPropertySet> GetEnumerator() => this.sets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class SolveriaPropertySet : IEnumerable<SolveriaXMLProperty>
    {
        readonly List<SolveriaXMLProperty> properties;

        internal SolveriaPropertySet(XElement set)
        {
            // A set without a name attribute gets an empty name.
            this.Name = (string)set.Attribute("name") ?? "";
            this.properties = set.Elements("Property").Select(p => new SolveriaXMLProperty(p)).ToList();
        }

        public string Name { get; }

        public IEnumerator<SolveriaXMLProperty> GetEnumerator() => this.properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    // One property of a property set (a missing text attribute is null).
    public class SolveriaXMLProperty
    {
        internal SolveriaXMLProperty(XElement p)
        {
            this.Guid = (string)p.Attribute("guid");
            this.Name = (string)p.Attribute("name");
            this.Description = (string)p.Attribute("description");
            this.Value = (string)p.Attribute("value") ?? "";
            this.RvtParam = (string)p.Attribute("RvtParam");
            this.RvtParamGroup = (string)p.Attribute("RvtParamGroup");
            this.RvtParameterType = (string)p.Attribute("RvtParameterType");
            // A present attribute must be xs:boolean text ("true", "false", "1" or "0"); anything
            // else throws FormatException.
            this.RvtCreateParam = (bool?)p.Attribute("RvtCreateParam") ?? false;
            this.IsInstance = (bool?)p.Attribute("IsInstance") ?? false;
        }

        public string Guid { get; }
        public string Name { get; }
        public string Description { get; }
        public string Value { get; }
        public string RvtParam { get; }
        public string RvtParamGroup { get; }
        public string RvtParameterType { get; }
        public bool RvtCreateParam { get; }
        public bool IsInstance { get; }
    }

    // How a child element follows its parent (the ElementSynchronization record, detached).
    public class ElementSynchronisationInfo
    {
        public TStringId ParentElement;
        public TStringId TargetElement;
        public bool Enabled;
        public bool SyncExistence, SyncHeading, SyncInclination, SyncLength, SyncHeight, SyncFloorIndex, SyncMirror, FlippedMirror;
        public double PositionOrigin, PositionOriginZ, HeadingOffset, InclinationOffset, PositionOffsetX, PositionOffsetY, PositionOffsetZ;
        public int PositionReference;
        public string SyncLengthParameter, SyncHeigthParameter;
        public TPositionSynchronisation SyncPosition;

        internal ElementSynchronisationInfo(XElement e, string targetId)
        {
            // The target comes from the caller, never from the XML.
            this.TargetElement = targetId;
            this.ParentElement = (string)e.Attribute("ParentElement");
            this.Enabled = (bool?)e.Attribute("Enabled") ?? true;
            this.SyncExistence = (bool?)e.Attribute("SyncExistence") ?? false;
            this.SyncHeading = (bool?)e.Attribute("SyncHeading") ?? false;
            this.SyncInclination = (bool?)e.Attribute("SyncInclination") ?? false;
            this.SyncLength = (bool?)e.Attribute("SyncLength") ?? false;
            this.SyncHeight = (bool?)e.Attribute("SyncHeight") ?? false;
            this.SyncFloorIndex = (bool?)e.Attribute("SyncFloorIndex") ?? false;
            this.SyncMirror = (bool?)e.Attribute("SyncMirror") ?? false;
            this.FlippedMirror = (bool?)e.Attribute("FlippedMirror") ?? false;
            // Doubles are read with XmlConvert, so "0,5" throws FormatException rather than
            // reading as 0.5.
            this.PositionOrigin = (double?)e.Attribute("PositionOrigin") ?? 0;
            this.PositionOriginZ = (double?)e.Attribute("PositionOriginZ") ?? 0;
            this.HeadingOffset = (double?)e.Attribute("HeadingOffset") ?? 0;
            this.InclinationOffset = (double?)e.Attribute("InclinationOffset") ?? 0;
            this.PositionOffsetX = (double?)e.Attribute("PositionOffsetX") ?? 0;
            this.PositionOffsetY = (double?)e.Attribute("PositionOffsetY") ?? 0;
            this.PositionOffsetZ = (double?)e.Attribute("PositionOffsetZ") ?? 0;
            // A missing reference means Wire (-9999), the parent's axis.
            this.PositionReference = (int?)e.Attribute("PositionReference") ?? (int)TPositionReference.Wire;
            this.SyncLengthParameter = (string)e.Attribute("SyncLengthParameter") ?? "";
            this.SyncHeigthParameter = (string)e.Attribute("SyncHeigthParameter") ?? "";
            string position = (string)e.Attribute("SyncPosition");
            // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name;
            // numeric text is accepted too.
            this.SyncPosition = position == null ? TPositionSynchronisation.None : (TPositionSynchronisation)Enum.Parse(typeof(TPositionSynchronisation), position);
        }

        // Synchronised: enabled and with a parent.
        public bool IsEnabled()
        {
            // A disabled record, or a missing or empty ParentElement, gives false.
            return this.Enabled && !string.IsNullOrEmpty((string)this.ParentElement);
        }
    }

    internal class UserDataJson : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(SolveriaUserData);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The compact XML goes out as one JSON string.
            writer.WriteValue(value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
            {
                // JSON null keeps whatever object was already there, which may itself be null.
                return existing;
            }
            SolveriaUserData data = (SolveriaUserData)existing ?? new SolveriaUserData();
            // For a JSON string this is its raw text, and Set replaces the existing object's root
            // in place. A non-string token gives JSON text, which fails XML parsing.
            data.Set(token.ToString());
            return data;
        }
    }
}

namespace MelroBex
{
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Linq;
    using MelroBex.UserData;

    // Reads the user data out of a catalogue XML file (see UserData.cs).
    public class XMLParser
    {
        XDocument document;

        // 0 = read, 1 = no such file, 2 = not well-formed XML.
        public int Parse(string file)
        {
            // Only XmlException is caught, so other I/O errors such as a locked file propagate. A
            // failed call keeps the document from the last successful one.
            if (!File.Exists(file))
            {
                return 1;
            }
            try
            {
                this.document = XDocument.Load(file);
                return 0;
            }
            catch (XmlException)
            {
                return 2;
            }
        }

        // The user data of the element at path ("" = the root; "Layers/Layer[i]/Material": child elements by name,
        // [i] = the i-th of that name from 0), null when the element or its user data is missing.
        public SolveriaUserData GetUserData(string path)
        {
            // This is null until a Parse succeeds, which makes every lookup return null.
            XElement element = this.document?.Root;
            // Empty steps are dropped, so null, "" and "/" all mean the root, and "a//b" equals
            // "a/b".
            foreach (string step in (path ?? "").Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                // A step is a name with an optional [digits] index; "Layer[]" or "Layer[-1]" don't
                // match and give null.
                Match m = Regex.Match(step, @"^([^\[\]]+)(?:\[(\d+)\])?$");
                if (element == null || !m.Success)
                {
                    return null;
                }
                int index = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
                // An index past the last match gives null, which the next step or the check below
                // turns into a null result. For example, "Layers/Layer[1]" picks the second Layer
                // child of the first Layers.
                element = element.Elements(m.Groups[1].Value).ElementAtOrDefault(index);
            }
            // A path that ends on the user-data element itself is used as is; otherwise its first
            // SolveRiaUserData child is taken.
            if (element != null && element.Name.LocalName != SolveriaUserData.RootName)
            {
                element = element.Element(SolveriaUserData.RootName);
            }
            // The constructor copies, so changes to the result don't alter the loaded document.
            return element == null ? null : new SolveriaUserData(element);
        }
    }
}
