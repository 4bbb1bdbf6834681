// Managed MelroBex bridge: namespace MelroBex.Handlers.Element.Definitions, the element info records.
// They cross to the core as JSON (Newtonsoft, public fields by name, enums by name, see ElementHandler.cs):
// TStringId is a string (or null), TBool3 true/false/null, TOptional<T> its value or null,
// TObjectParameters an array of {"Name","StringValue","RealValue","Real2DArray"}, SolveriaUserData its XML text.
namespace MelroBex.Handlers.Element.Definitions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using MelroBex.SolveriaGeometry;
    using MelroBex.UserData;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    // Element kinds in the core's order (int from the core).
    public enum TElementType
    {
        /// <summary>
        /// Cast straight from the core's int, so position is the value: Wall is 0 and Opening is
        /// 11. Inserting a member would shift every later value.
        /// </summary>
        Wall,
        Slab,
        Roof,
        Shell,
        Door,
        Window,
        Skylight,
        Lamp,
        Beam,
        Column,
        Object,
        Opening
    }

    [Flags]
    public enum TElementOperation
    {
        /// <summary>
        /// Each operation is a distinct power of two so several can be combined, for example Create
        /// | Delete = 5.
        /// </summary>
        Create = 1,
        Insert = 2,
        Delete = 4,
        GetFromObject = 8,
        GetInfo = 16,
        SetInfo = 32,
        Get = 64,
        Add = 128
    }

    public enum TRenovationStatus
    {
        Undefined,
        RuntimeDestroyed
    }

    public enum TRelationType
    {
        Undefined,
        ConnectedToHost
    }

    public enum TStructureType
    {
        Single,
        WallType
    }

    public enum TWallType
    {
        TypeNormal
    }

    public enum TRoofType
    {
        Flat
    }

    public enum TFixPoint
    {
        CenterLine
    }

    public enum TOpeningShapeType
    {
        Box,
        Arbitrary
    }

    // An element id as text; empty = none.
    [JsonConverter(typeof(DefinitionsJson))]
    public struct TStringId
    {
        /// <summary>
        /// Null in a default-constructed id; ToString reports it as "" and the explicit string cast
        /// as null.
        /// </summary>
        readonly string value;

        TStringId(string value)
        {
            this.value = value;
        }

        public int ToInt()
        {
            // int.Parse with the invariant culture: "42" gives 42, while a null or non-numeric id
            // throws.
            return int.Parse(this.value, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return this.value ?? "";
        }

        public static implicit operator TStringId(string value) => new TStringId(value);
        /// <summary>
        /// An int becomes invariant-culture text, so 7 becomes "7" and comparing with string ids
        /// stays consistent.
        /// </summary>
        public static implicit operator TStringId(int value) => new TStringId(value.ToString(CultureInfo.InvariantCulture));
        public static explicit operator string(TStringId id) => id.value;
        public static explicit operator int(TStringId id) => id.ToInt();
        /// <summary>
        /// The true and false operators let an id be tested directly in a condition. A null and an
        /// empty id both count as none.
        /// </summary>
        public static bool operator true(TStringId id) => !string.IsNullOrEmpty(id.value);
        public static bool operator false(TStringId id) => string.IsNullOrEmpty(id.value);
        public static bool operator !(TStringId id) => string.IsNullOrEmpty(id.value);
    }

    // A three-state boolean.
    [JsonConverter(typeof(DefinitionsJson))]
    public struct TBool3
    {
        /// <summary>
        /// Null means Undefined, which is how the converter writes it as JSON null.
        /// </summary>
        internal readonly bool? Value;

        TBool3(bool? value)
        {
            this.Value = value;
        }

        public static readonly TBool3 True = new TBool3(true);
        public static readonly TBool3 False = new TBool3(false);
        public static readonly TBool3 Undefined = new TBool3(null);

        /// <summary>
        /// Undefined and False both convert to false.
        /// </summary>
        public static explicit operator bool(TBool3 b) => b.Value == true;

        public override string ToString() => this.Value == null ? "Undefined" : this.Value.ToString();
    }

    // A part of an info that is filled only when asked for: Value creates it.
    [JsonConverter(typeof(DefinitionsJson))]
    public class TOptional<T> : IOptional where T : class, new()
    {
        T value;

        public bool HasValue => this.value != null;

        /// <summary>
        /// Reading Value creates an empty T and stores it, so the part then counts as present and
        /// is serialized. Use HasValue to test without creating it.
        /// </summary>
        public T Value => this.value ?? (this.value = new T());

        /// <summary>
        /// The setter casts, so storing an object that is not a T throws. Null clears the value.
        /// </summary>
        object IOptional.Stored { get => this.value; set => this.value = (T)value; }

        Type IOptional.ValueType => typeof(T);
    }

    internal interface IOptional
    {
        object Stored { get; set; }

        Type ValueType { get; }
    }

    public struct TRelation
    {
        public TStringId SiblingId;
        public TRelationType Type;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TElementPlacement
    {
        /// <summary>
        /// With MemberSerialization.OptIn only marked members are written. The private list appears
        /// in the JSON as "Relations".
        /// </summary>
        [JsonProperty("Relations")]
        readonly List<TRelation> relations = new List<TRelation>();

        public void AppendRelation(TRelation relation)
        {
            this.relations.Add(relation);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class TGeometry
    {
        [JsonProperty("Shapes")]
        readonly List<Shape3D> shapes = new List<Shape3D>();

        /// <summary>
        /// Needs its own [JsonProperty] because OptIn skips unmarked public fields too.
        /// </summary>
        [JsonProperty]
        public Point3D OutlineNormal;

        public void AddShape(Shape3D shape)
        {
            this.shapes.Add(shape);
        }
    }

    public struct TLayerQuantity
    {
        public TStringId BuildingMaterialId;
        public double Volume;
        public double Surface;
    }

    // Quantities per layer material.
    [JsonObject(MemberSerialization.OptIn)]
    public class TCompositeQuantities
    {
        [JsonProperty("Layers")]
        readonly List<TLayerQuantity> layers = new List<TLayerQuantity>();

        public void AddLayer(TLayerQuantity layer)
        {
            this.layers.Add(layer);
        }
    }

    public class TObjectParameter
    {
        public string Name;
        public string StringValue;
        public double RealValue;
        public double[,] Real2DArray;

        // The value as text: the string value, else the real value.
        public override string ToString()
        {
            // A null StringValue falls back to the real value, so 2.5 gives "2.5". An empty
            // StringValue is returned as is.
            return this.StringValue ?? this.RealValue.ToString(CultureInfo.InvariantCulture);
        }
    }

    [JsonConverter(typeof(DefinitionsJson))]
    public class TObjectParameters : IEnumerable<TObjectParameter>
    {
        internal readonly List<TObjectParameter> Items = new List<TObjectParameter>();

        public void AddParameter(string name, string value)
        {
            // The string overload leaves RealValue 0, and the real overload leaves StringValue
            // null, which is what ToString relies on to pick the text.
            this.Items.Add(new TObjectParameter { Name = name, StringValue = value });
        }

        public void AddParameter(string name, double value)
        {
            this.Items.Add(new TObjectParameter { Name = name, RealValue = value });
        }

        // The parameters by name (the last one of a name wins).
        public Dictionary<string, TObjectParameter> GetParameterDictionary()
        {
            Dictionary<string, TObjectParameter> result = new Dictionary<string, TObjectParameter>();
            foreach (TObjectParameter p in this.Items)
            {
                // The indexer overwrites, so for two "Width" entries the later one is kept. A null
                // Name throws, as Dictionary keys cannot be null.
                result[p.Name] = p;
            }
            return result;
        }

        public IEnumerator<TObjectParameter> GetEnumerator() => this.Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public struct TUnitMetric4Quantity
    {
        public double Net;
        public double Gross;
    }

    public struct TMinMaxQuantity
    {
        public double Min;
        public double Max;
    }

    public struct TStructure
    {
        public TStringId StructureId;
        public TStructureType StructureType;
    }

    public class TElementHeader
    {
        public TStringId Id;
        public int FloorIndex;
        public TStringId GroupId;
        public TRenovationStatus RenovationStatus;
        public TStringId RenovationFilterId;
    }

    // What every element info has.
    public class TElementInfo
    {
        /// <summary>
        /// Every part is created up front, so a new info serializes all of them. ElementPlacement
        /// stays JSON null until its Value is read.
        /// </summary>
        public TElementHeader Header = new TElementHeader();
        public TGeometry Geometry = new TGeometry();
        public TOptional<TElementPlacement> ElementPlacement = new TOptional<TElementPlacement>();
        public SolveriaUserData UserData = new SolveriaUserData();
        public TCompositeQuantities CompositeQuantities = new TCompositeQuantities();
    }

    public class TWallAttributes
    {
        public TStructure Structure;
        public TWallType WallType;
        /// <summary>
        /// Both default to Undefined, so they are written as null unless set.
        /// </summary>
        public TBool3 HasWindow = TBool3.Undefined;
        public TBool3 HasDoor = TBool3.Undefined;
    }

    public class TWallPlacement
    {
        public double BegX, BegY, EndX, EndY, Height, OffsetFromOutside, Offset, BottomOffset, TopOffset, SlantAlpha, SlantBeta, Thickness, Thickness2;
        public bool Mirrored;
    }

    public class TWallQuantities
    {
        public TUnitMetric4Quantity ExteriorSurface, InteriorSurface, Volume;
        public double Area, Perimeter, EdgeSurface;
        public TMinMaxQuantity Thickness, Length, Height;
    }

    public class TWallInfo : TElementInfo
    {
        public TWallAttributes Attributes = new TWallAttributes();
        public TWallPlacement Placement = new TWallPlacement();
        public TWallQuantities Quantities = new TWallQuantities();
    }

    public class TSlabAttributes
    {
        public TStructure Structure;
    }

    public class TSlabQuantities
    {
        public TUnitMetric4Quantity TopSurface, BottomSurface, Volume, EdgeSurface;
        public double Thickness, Area, Perimeter;
    }

    public class TSlabInfo : TElementInfo
    {
        public TSlabAttributes Attributes = new TSlabAttributes();
        public TSlabQuantities Quantities = new TSlabQuantities();
    }

    public class TRoofAttributes
    {
        public TStructure Structure;
        public TRoofType RoofType;
    }

    public class TRoofInfo : TElementInfo
    {
        public TRoofAttributes Attributes = new TRoofAttributes();
        public TSlabQuantities Quantities = new TSlabQuantities();
    }

    public struct TOpeningAttributes
    {
        public TStringId ParentId;
        public string Name;
        public double Height, Width;
        public TObjectParameters ObjectParameters;
    }

    public struct TOpeningPlacement
    {
        public double ObjectLocation, DirectionX, DirectionY, Lower;
        public bool DirectionZFollowsWall, Vertical;
        public TFixPoint FixPoint;
        public TOpeningShapeType ShapeType;
    }

    public struct THeightQuantity
    {
        public double Nominal, Opposite, Reveal;
    }

    public struct TSizeQuantity
    {
        public double Height, Width;
    }

    public struct TOpeningQuantitiesBase
    {
        public THeightQuantity HeadHeight, SillHeight;
        public TUnitMetric4Quantity Volume, Surface;
        public TSizeQuantity RevealSize, OppositeSize, RevealNominalSize, OppositeNominalSize;
    }

    public class TOpeningInfo : TElementInfo
    {
        /// <summary>
        /// TOpeningAttributes is a struct. Assigning through info.Attributes changes the info, but
        /// changes to a local copy do not write back. ObjectParameters is set here so it is never
        /// null on a new info.
        /// </summary>
        public TOpeningAttributes Attributes = new TOpeningAttributes { ObjectParameters = new TObjectParameters() };
        public TOpeningPlacement Placement;
    }

    public class TDoorInfo : TElementInfo
    {
        public TOpeningAttributes Attributes = new TOpeningAttributes { ObjectParameters = new TObjectParameters() };
        public TOpeningPlacement Placement;
        public TOpeningQuantitiesBase Quantities;
    }

    public class TWindowInfo : TElementInfo
    {
        public TOpeningAttributes Attributes = new TOpeningAttributes { ObjectParameters = new TObjectParameters() };
        public TOpeningPlacement Placement;
        public TOpeningQuantitiesBase Quantities;
    }

    public class TObjectAttributes
    {
        public int LineType, Pen;
        public TStringId MaterialId, ObjectTypeId, ObjectId;
        public string ObjectDocument;
        public bool Placeable, Template, MissingDef;
        public TObjectParameters ObjectParameters = new TObjectParameters();
    }

    public class TObjectPlacement
    {
        public bool FixedAngle, Reflected;
        public Point3D Offset, Position;
        /// <summary>
        /// The scale ratios default to 1, so an unset placement is unscaled rather than 0.
        /// </summary>
        public double XRatio = 1, YRatio = 1, Angle;
    }

    public class TObjectQuantities
    {
        public double Volume, Surface;
    }

    public class TObjectInfo : TElementInfo
    {
        public TObjectAttributes Attributes = new TObjectAttributes();
        public TObjectPlacement Placement = new TObjectPlacement();
        public TObjectQuantities Quantities = new TObjectQuantities();
    }

    // JSON form of TStringId, TBool3, TOptional and TObjectParameters.
    internal class DefinitionsJson : JsonConverter
    {
        public override bool CanConvert(Type t)
        {
            // The IOptional check covers every TOptional<T> closed type with one converter.
            return t == typeof(TStringId) || t == typeof(TBool3) || t == typeof(TObjectParameters) || typeof(IOptional).IsAssignableFrom(t);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is TStringId id)
            {
                // The raw value is written, so a default id becomes JSON null, not "".
                writer.WriteValue((string)id);
            }
            else if (value is TBool3 b)
            {
                // A null bool? is written as JSON null, which ReadJson reads back as Undefined.
                writer.WriteValue(b.Value);
            }
            else if (value is IOptional optional)
            {
                serializer.Serialize(writer, optional.Stored);
            }
            else
            {
                // Only TObjectParameters can reach this branch, given CanConvert; it is written as
                // a plain array of its items.
                serializer.Serialize(writer, ((TObjectParameters)value).Items);
            }
        }

        public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer)
        {
            // The whole token is loaded first, so each branch can test for null and convert
            // without reading the reader itself.
            JToken token = JToken.Load(reader);
            bool isNull = token.Type == JTokenType.Null;
            if (t == typeof(TStringId))
            {
                // A non-string token keeps its text, so the number 12 becomes the id "12". A null
                // token gives a default id.
                return (TStringId)(isNull ? null : token.ToString());
            }
            if (t == typeof(TBool3))
            {
                return isNull ? TBool3.Undefined : (bool)token ? TBool3.True : TBool3.False;
            }
            if (t == typeof(TObjectParameters))
            {
                // A null token yields an empty collection, never a null TObjectParameters.
                TObjectParameters parameters = new TObjectParameters();
                if (!isNull)
                {
                    parameters.Items.AddRange(token.ToObject<List<TObjectParameter>>(serializer));
                }
                return parameters;
            }
            // The existing TOptional on the info is reused when given, so the instance the info
            // already holds is filled in place.
            IOptional result = (IOptional)(existing ?? Activator.CreateInstance(t));
            result.Stored = isNull ? null : token.ToObject(result.ValueType, serializer);
            return result;
        }
    }
}
