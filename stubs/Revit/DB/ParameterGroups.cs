// Part of the Revit API stand-in: parameter groups (BuiltInParameterGroup with Revit's values, GroupTypeId)
// and the data-type names of the shared-parameter file.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum BuiltInParameterGroup
    {
        INVALID = -1,
        PG_LIFE_SAFETY = -5000232,
        PG_ELECTRICAL_ANALYSIS = -5000231,
        PG_ALTERNATE_UNITS = -5000230,
        PG_PRIMARY_UNITS = -5000229,
        PG_WALL_CROSS_SECTION_DEFINITION = -5000228,
        PG_ROUTE_ANALYSIS = -5000227,
        PG_GEO_LOCATION = -5000226,
        PG_STRUCTURAL_SECTION_GEOMETRY = -5000225,
        PG_ENERGY_ANALYSIS_BLDG_CONS_MTL_THERMAL_PROPS = -5000221,
        PG_ENERGY_ANALYSIS_ROOM_SPACE_DATA = -5000220,
        PG_ENERGY_ANALYSIS_BUILDING_DATA = -5000219,
        PG_COUPLER_ARRAY = -5000218,
        PG_ENERGY_ANALYSIS_ADVANCED = -5000217,
        PG_RELEASES_MEMBER_FORCES = -5000216,
        PG_SECONDARY_END = -5000214,
        PG_PRIMARY_END = -5000213,
        PG_MOMENTS = -5000212,
        PG_FORCES = -5000211,
        PG_FABRICATION_PRODUCT_DATA = -5000210,
        PG_REFERENCE = -5000208,
        PG_GEOMETRY_POSITIONING = -5000207,
        PG_DIVISION_GEOMETRY = -5000206,
        PG_SEGMENTS_FITTINGS = -5000205,
        PG_CONTINUOUSRAIL_END_TOP_EXTENSION = -5000204,
        PG_CONTINUOUSRAIL_BEGIN_BOTTOM_EXTENSION = -5000203,
        PG_STAIRS_WINDERS = -5000202,
        PG_STAIRS_SUPPORTS = -5000201,
        PG_STAIRS_OPEN_END_CONNECTION = -5000200,
        PG_RAILING_SYSTEM_SECONDARY_FAMILY_HANDRAILS = -5000199,
        PG_TERMINTATION = -5000198,
        PG_STAIRS_TREADS_RISERS = -5000197,
        PG_STAIRS_CALCULATOR_RULES = -5000196,
        PG_SPLIT_PROFILE_DIMENSIONS = -5000195,
        PG_LENGTH = -5000194,
        PG_NODES = -5000193,
        PG_ANALYTICAL_PROPERTIES = -5000192,
        PG_ANALYTICAL_ALIGNMENT = -5000191,
        PG_SYSTEMTYPE_RISEDROP = -5000190,
        PG_LINING = -5000189,
        PG_INSULATION = -5000188,
        PG_OVERALL_LEGEND = -5000187,
        PG_VISIBILITY = -5000186,
        PG_SUPPORT = -5000185,
        PG_RAILING_SYSTEM_SEGMENT_V_GRID = -5000184,
        PG_RAILING_SYSTEM_SEGMENT_U_GRID = -5000183,
        PG_RAILING_SYSTEM_SEGMENT_POSTS = -5000182,
        PG_RAILING_SYSTEM_SEGMENT_PATTERN_REMAINDER = -5000181,
        PG_RAILING_SYSTEM_SEGMENT_PATTERN_REPEAT = -5000180,
        PG_RAILING_SYSTEM_FAMILY_SEGMENT_PATTERN = -5000179,
        PG_RAILING_SYSTEM_FAMILY_HANDRAILS = -5000178,
        PG_RAILING_SYSTEM_FAMILY_TOP_RAIL = -5000177,
        PG_CONCEPTUAL_ENERGY_DATA_BUILDING_SERVICES = -5000176,
        PG_DATA = -5000175,
        PG_ELECTRICAL_CIRCUITING = -5000174,
        PG_GENERAL = -5000173,
        PG_FLEXIBLE = -5000172,
        PG_ENERGY_ANALYSIS_CONCEPTUAL_MODEL = -5000171,
        PG_ENERGY_ANALYSIS_DETAILED_MODEL = -5000170,
        PG_ENERGY_ANALYSIS_DETAILED_AND_CONCEPTUAL_MODELS = -5000169,
        PG_FITTING = -5000168,
        PG_CONCEPTUAL_ENERGY_DATA = -5000167,
        PG_AREA = -5000166,
        PG_ADSK_MODEL_PROPERTIES = -5000165,
        PG_CURTAIN_GRID_V = -5000164,
        PG_CURTAIN_GRID_U = -5000163,
        PG_DISPLAY = -5000162,
        PG_ANALYSIS_RESULTS = -5000161,
        PG_SLAB_SHAPE_EDIT = -5000160,
        PG_LIGHT_PHOTOMETRICS = -5000159,
        PG_PATTERN_APPLICATION = -5000158,
        PG_GREEN_BUILDING = -5000157,
        PG_PROFILE_2 = -5000156,
        PG_PROFILE_1 = -5000155,
        PG_PROFILE = -5000154,
        PG_TRUSS_FAMILY_BOTTOM_CHORD = -5000153,
        PG_TRUSS_FAMILY_TOP_CHORD = -5000152,
        PG_TRUSS_FAMILY_DIAG_WEB = -5000151,
        PG_TRUSS_FAMILY_VERT_WEB = -5000150,
        PG_TITLE = -5000149,
        PG_FIRE_PROTECTION = -5000148,
        PG_ROTATION_ABOUT = -5000147,
        PG_TRANSLATION_IN = -5000146,
        PG_ANALYTICAL_MODEL = -5000145,
        PG_REBAR_ARRAY = -5000144,
        PG_REBAR_SYSTEM_LAYERS = -5000143,
        PG_CURTAIN_GRID = -5000141,
        PG_CURTAIN_MULLION_2 = -5000140,
        PG_CURTAIN_MULLION_HORIZ = -5000139,
        PG_CURTAIN_MULLION_1 = -5000138,
        PG_CURTAIN_MULLION_VERT = -5000137,
        PG_CURTAIN_GRID_2 = -5000136,
        PG_CURTAIN_GRID_HORIZ = -5000135,
        PG_CURTAIN_GRID_1 = -5000134,
        PG_CURTAIN_GRID_VERT = -5000133,
        PG_IFC = -5000131,
        PG_AELECTRICAL = -5000130,
        PG_ENERGY_ANALYSIS = -5000129,
        PG_STRUCTURAL_ANALYSIS = -5000128,
        PG_MECHANICAL_AIRFLOW = -5000127,
        PG_MECHANICAL_LOADS = -5000126,
        PG_ELECTRICAL_LOADS = -5000125,
        PG_ELECTRICAL_LIGHTING = -5000124,
        PG_TEXT = -5000123,
        PG_VIEW_CAMERA = -5000122,
        PG_VIEW_EXTENTS = -5000121,
        PG_PATTERN = -5000120,
        PG_CONSTRAINTS = -5000119,
        PG_PHASING = -5000114,
        PG_MECHANICAL = -5000113,
        PG_STRUCTURAL = -5000112,
        PG_PLUMBING = -5000111,
        PG_ELECTRICAL = -5000110,
        PG_STAIR_STRINGERS = -5000109,
        PG_STAIR_RISERS = -5000108,
        PG_STAIR_TREADS = -5000107,
        PG_UNDERLAY = -5000106,
        PG_MATERIALS = -5000105,
        PG_GRAPHICS = -5000104,
        PG_CONSTRUCTION = -5000103,
        PG_GEOMETRY = -5000101,
        PG_IDENTITY_DATA = -5000100,
    }

    public static partial class GroupTypeId
    {
        /// <summary>
        /// Only Data is defined here. Revit's GroupTypeId has a property for each parameter group.
        /// </summary>
        public static ForgeTypeId Data => ParameterGroupInfo.ToGroupTypeId(BuiltInParameterGroup.PG_DATA);
    }

    internal static class ParameterGroupInfo
    {
        private static readonly Dictionary<BuiltInParameterGroup, ForgeTypeId> ids = new Dictionary<BuiltInParameterGroup, ForgeTypeId>();
        private static readonly Dictionary<BuiltInParameterGroup, string> labels = new Dictionary<BuiltInParameterGroup, string>();

        private static void Add(BuiltInParameterGroup g, string typeId, string label)
        {
            ids[g] = new ForgeTypeId(typeId);
            labels[g] = label;
        }

        static ParameterGroupInfo()
        {
            Add(BuiltInParameterGroup.PG_LIFE_SAFETY, "autodesk.parameter.group:lifeSafety-1.0.0", "Life Safety");
            Add(BuiltInParameterGroup.PG_ELECTRICAL_ANALYSIS, "autodesk.parameter.group:electricalAnalysis-1.0.0", "Electrical Analysis");
            Add(BuiltInParameterGroup.PG_ALTERNATE_UNITS, "autodesk.parameter.group:alternateUnits-1.0.0", "Alternate Units");
            Add(BuiltInParameterGroup.PG_PRIMARY_UNITS, "autodesk.parameter.group:primaryUnits-1.0.0", "Primary Units");
            Add(BuiltInParameterGroup.PG_WALL_CROSS_SECTION_DEFINITION, "autodesk.parameter.group:wallCrossSectionDefinition-1.0.0", "Cross-Section Definition");
            Add(BuiltInParameterGroup.PG_ROUTE_ANALYSIS, "autodesk.parameter.group:routeAnalysis-1.0.0", "Route Analysis");
            Add(BuiltInParameterGroup.PG_GEO_LOCATION, "autodesk.parameter.group:geoLocation-1.0.0", "Geolocation");
            Add(BuiltInParameterGroup.PG_STRUCTURAL_SECTION_GEOMETRY, "autodesk.parameter.group:structuralSectionGeometry-1.0.0", "Structural Section Geometry");
            Add(BuiltInParameterGroup.PG_ENERGY_ANALYSIS_BLDG_CONS_MTL_THERMAL_PROPS, "autodesk.parameter.group:energyAnalysisBldgConsMtlThermalProps-1.0.0", "Material Thermal Properties");
            Add(BuiltInParameterGroup.PG_ENERGY_ANALYSIS_ROOM_SPACE_DATA, "autodesk.parameter.group:energyAnalysisRoomSpaceData-1.0.0", "Room/Space Data");
            Add(BuiltInParameterGroup.PG_ENERGY_ANALYSIS_BUILDING_DATA, "autodesk.parameter.group:energyAnalysisBuildingData-1.0.0", "Building Data");
            Add(BuiltInParameterGroup.PG_COUPLER_ARRAY, "autodesk.parameter.group:couplerArray-1.0.0", "Set");
            Add(BuiltInParameterGroup.PG_ENERGY_ANALYSIS_ADVANCED, "autodesk.parameter.group:energyAnalysisAdvanced-1.0.0", "Advanced");
            Add(BuiltInParameterGroup.PG_RELEASES_MEMBER_FORCES, "autodesk.parameter.group:releasesMemberForces-1.0.0", "Releases / Member Forces");
            Add(BuiltInParameterGroup.PG_SECONDARY_END, "autodesk.parameter.group:secondaryEnd-1.0.0", "Secondary End");
            Add(BuiltInParameterGroup.PG_PRIMARY_END, "autodesk.parameter.group:primaryEnd-1.0.0", "Primary End");
            Add(BuiltInParameterGroup.PG_MOMENTS, "autodesk.parameter.group:moments-1.0.0", "Moments");
            Add(BuiltInParameterGroup.PG_FORCES, "autodesk.parameter.group:forces-1.0.0", "Forces");
            Add(BuiltInParameterGroup.PG_FABRICATION_PRODUCT_DATA, "autodesk.parameter.group:fabricationProductData-1.0.0", "Fabrication Product Data");
            Add(BuiltInParameterGroup.PG_REFERENCE, "autodesk.parameter.group:reference-1.0.0", "Reference");
            Add(BuiltInParameterGroup.PG_GEOMETRY_POSITIONING, "autodesk.parameter.group:geometryPositioning-1.0.0", "Geometric Position");
            Add(BuiltInParameterGroup.PG_DIVISION_GEOMETRY, "autodesk.parameter.group:divisionGeometry-1.0.0", "Division Geometry");
            Add(BuiltInParameterGroup.PG_SEGMENTS_FITTINGS, "autodesk.parameter.group:segmentsFittings-1.0.0", "Segments and Fittings");
            Add(BuiltInParameterGroup.PG_CONTINUOUSRAIL_END_TOP_EXTENSION, "autodesk.parameter.group:continuousrailEndTopExtension-1.0.0", "Extension (End/Top)");
            Add(BuiltInParameterGroup.PG_CONTINUOUSRAIL_BEGIN_BOTTOM_EXTENSION, "autodesk.parameter.group:continuousrailBeginBottomExtension-1.0.0", "Extension (Beginning/Bottom)");
            Add(BuiltInParameterGroup.PG_STAIRS_WINDERS, "autodesk.parameter.group:stairsWinders-1.0.0", "Winders");
            Add(BuiltInParameterGroup.PG_STAIRS_SUPPORTS, "autodesk.parameter.group:stairsSupports-1.0.0", "Supports");
            Add(BuiltInParameterGroup.PG_STAIRS_OPEN_END_CONNECTION, "autodesk.parameter.group:stairsOpenEndConnection-1.0.0", "End Connection");
            Add(BuiltInParameterGroup.PG_RAILING_SYSTEM_SECONDARY_FAMILY_HANDRAILS, "autodesk.parameter.group:railingSystemSecondaryFamilyHandrails-1.0.0", "Handrail 2");
            Add(BuiltInParameterGroup.PG_TERMINTATION, "autodesk.parameter.group:termintation-1.0.0", "Terminations");
            Add(BuiltInParameterGroup.PG_STAIRS_TREADS_RISERS, "autodesk.parameter.group:stairsTreadsRisers-1.0.0", "Threads/Risers");
            Add(BuiltInParameterGroup.PG_STAIRS_CALCULATOR_RULES, "autodesk.parameter.group:stairsCalculatorRules-1.0.0", "Calculation Rules");
            Add(BuiltInParameterGroup.PG_SPLIT_PROFILE_DIMENSIONS, "autodesk.parameter.group:splitProfileDimensions-1.0.0", "Dimensions (linear units or % of thickness)");
            Add(BuiltInParameterGroup.PG_LENGTH, "autodesk.parameter.group:length-1.0.0", "Length");
            Add(BuiltInParameterGroup.PG_NODES, "autodesk.parameter.group:nodes-1.0.0", "Nodes");
            Add(BuiltInParameterGroup.PG_ANALYTICAL_PROPERTIES, "autodesk.parameter.group:analyticalProperties-1.0.0", "Analytical Properties");
            Add(BuiltInParameterGroup.PG_ANALYTICAL_ALIGNMENT, "autodesk.parameter.group:analyticalAlignment-1.0.0", "Analytical Alignment");
            Add(BuiltInParameterGroup.PG_SYSTEMTYPE_RISEDROP, "autodesk.parameter.group:systemtypeRisedrop-1.0.0", "Rise / Drop");
            Add(BuiltInParameterGroup.PG_LINING, "autodesk.parameter.group:lining-1.0.0", "Lining");
            Add(BuiltInParameterGroup.PG_INSULATION, "autodesk.parameter.group:insulation-1.0.0", "Insulation");
            Add(BuiltInParameterGroup.PG_OVERALL_LEGEND, "autodesk.parameter.group:overallLegend-1.0.0", "Overall Legend");
            Add(BuiltInParameterGroup.PG_VISIBILITY, "autodesk.parameter.group:visibility-1.0.0", "Visibility");
            Add(BuiltInParameterGroup.PG_SUPPORT, "autodesk.parameter.group:support-1.0.0", "Supports");
            Add(BuiltInParameterGroup.PG_RAILING_SYSTEM_SEGMENT_V_GRID, "autodesk.parameter.group:railingSystemSegmentVGrid-1.0.0", "V Grid");
            Add(BuiltInParameterGroup.PG_RAILING_SYSTEM_SEGMENT_U_GRID, "autodesk.parameter.group:railingSystemSegmentUGrid-1.0.0", "U Grid");
            Add(BuiltInParameterGroup.PG_RAILING_SYSTEM_SEGMENT_POSTS, "autodesk.parameter.group:railingSystemSegmentPosts-1.0.0", "Posts");
            Add(BuiltInParameterGroup.PG_RAILING_SYSTEM_SEGMENT_PATTERN_REMAINDER, "autodesk.parameter.group:railingSystemSegmentPatternRemainder-1.0.0", "Pattern Remainder");
            Add(BuiltInParameterGroup.PG_RAILING_SYSTEM_SEGMENT_PATTERN_REPEAT, "autodesk.parameter.group:railingSystemSegmentPatternRepeat-1.0.0", "Pattern Repeat");
            Add(BuiltInParameterGroup.PG_RAILING_SYSTEM_FAMILY_SEGMENT_PATTERN, "autodesk.parameter.group:railingSystemFamilySegmentPattern-1.0.0", "Segment Pattern (default)");
            Add(BuiltInParameterGroup.PG_RAILING_SYSTEM_FAMILY_HANDRAILS, "autodesk.parameter.group:railingSystemFamilyHandrails-1.0.0", "Handrail 1");
            Add(BuiltInParameterGroup.PG_RAILING_SYSTEM_FAMILY_TOP_RAIL, "autodesk.parameter.group:railingSystemFamilyTopRail-1.0.0", "Top Rail");
            Add(BuiltInParameterGroup.PG_CONCEPTUAL_ENERGY_DATA_BUILDING_SERVICES, "autodesk.parameter.group:conceptualEnergyDataBuildingServices-1.0.0", "Energy Model - Building Services");
            Add(BuiltInParameterGroup.PG_DATA, "autodesk.parameter.group:data-1.0.0", "Data");
            Add(BuiltInParameterGroup.PG_ELECTRICAL_CIRCUITING, "autodesk.parameter.group:electricalCircuiting-1.0.0", "Electrical - Circuiting");
            Add(BuiltInParameterGroup.PG_GENERAL, "autodesk.parameter.group:general-1.0.0", "General");
            Add(BuiltInParameterGroup.PG_FLEXIBLE, "autodesk.parameter.group:flexible-1.0.0", "Adaptive Component");
            Add(BuiltInParameterGroup.PG_ENERGY_ANALYSIS_CONCEPTUAL_MODEL, "autodesk.parameter.group:energyAnalysisConceptualModel-1.0.0", "Energy Analytical Model");
            Add(BuiltInParameterGroup.PG_ENERGY_ANALYSIS_DETAILED_MODEL, "autodesk.parameter.group:energyAnalysisDetailedModel-1.0.0", "Detailed Model");
            Add(BuiltInParameterGroup.PG_ENERGY_ANALYSIS_DETAILED_AND_CONCEPTUAL_MODELS, "autodesk.parameter.group:energyAnalysisDetailedAndConceptualModels-1.0.0", "Essential");
            Add(BuiltInParameterGroup.PG_FITTING, "autodesk.parameter.group:fitting-1.0.0", "Fittings");
            Add(BuiltInParameterGroup.PG_CONCEPTUAL_ENERGY_DATA, "autodesk.parameter.group:conceptualEnergyData-1.0.0", "Conceptual Energy Data");
            Add(BuiltInParameterGroup.PG_AREA, "autodesk.parameter.group:area-1.0.0", "Area");
            Add(BuiltInParameterGroup.PG_ADSK_MODEL_PROPERTIES, "autodesk.parameter.group:adskModelProperties-1.0.0", "Model Properties");
            Add(BuiltInParameterGroup.PG_CURTAIN_GRID_V, "autodesk.parameter.group:curtainGridV-1.0.0", "V Grid");
            Add(BuiltInParameterGroup.PG_CURTAIN_GRID_U, "autodesk.parameter.group:curtainGridU-1.0.0", "U Grid");
            Add(BuiltInParameterGroup.PG_DISPLAY, "autodesk.parameter.group:display-1.0.0", "Display");
            Add(BuiltInParameterGroup.PG_ANALYSIS_RESULTS, "autodesk.parameter.group:analysisResults-1.0.0", "Analysis Results");
            Add(BuiltInParameterGroup.PG_SLAB_SHAPE_EDIT, "autodesk.parameter.group:slabShapeEdit-1.0.0", "Slab Shape Edit");
            Add(BuiltInParameterGroup.PG_LIGHT_PHOTOMETRICS, "autodesk.parameter.group:lightPhotometrics-1.0.0", "Photometrics");
            Add(BuiltInParameterGroup.PG_PATTERN_APPLICATION, "autodesk.parameter.group:patternApplication-1.0.0", "Pattern Application");
            Add(BuiltInParameterGroup.PG_GREEN_BUILDING, "autodesk.parameter.group:greenBuilding-1.0.0", "Green Building Properties");
            Add(BuiltInParameterGroup.PG_PROFILE_2, "autodesk.parameter.group:profile2-1.0.0", "Profile 2");
            Add(BuiltInParameterGroup.PG_PROFILE_1, "autodesk.parameter.group:profile1-1.0.0", "Profile 1");
            Add(BuiltInParameterGroup.PG_PROFILE, "autodesk.parameter.group:profile-1.0.0", "Profile");
            Add(BuiltInParameterGroup.PG_TRUSS_FAMILY_BOTTOM_CHORD, "autodesk.parameter.group:trussFamilyBottomChord-1.0.0", "Bottom Chords");
            Add(BuiltInParameterGroup.PG_TRUSS_FAMILY_TOP_CHORD, "autodesk.parameter.group:trussFamilyTopChord-1.0.0", "Top Chords");
            Add(BuiltInParameterGroup.PG_TRUSS_FAMILY_DIAG_WEB, "autodesk.parameter.group:trussFamilyDiagWeb-1.0.0", "Diagonal Webs");
            Add(BuiltInParameterGroup.PG_TRUSS_FAMILY_VERT_WEB, "autodesk.parameter.group:trussFamilyVertWeb-1.0.0", "Vertical Webs");
            Add(BuiltInParameterGroup.PG_TITLE, "autodesk.parameter.group:title-1.0.0", "Title Text");
            Add(BuiltInParameterGroup.PG_FIRE_PROTECTION, "autodesk.parameter.group:fireProtection-1.0.0", "Fire Protection");
            Add(BuiltInParameterGroup.PG_ROTATION_ABOUT, "autodesk.parameter.group:rotationAbout-1.0.0", "Rotation about");
            Add(BuiltInParameterGroup.PG_TRANSLATION_IN, "autodesk.parameter.group:translationIn-1.0.0", "Translation in");
            Add(BuiltInParameterGroup.PG_ANALYTICAL_MODEL, "autodesk.parameter.group:analyticalModel-1.0.0", "Analytical Model");
            Add(BuiltInParameterGroup.PG_REBAR_ARRAY, "autodesk.parameter.group:rebarArray-1.0.0", "Rebar Set");
            Add(BuiltInParameterGroup.PG_REBAR_SYSTEM_LAYERS, "autodesk.parameter.group:rebarSystemLayers-1.0.0", "Layers");
            Add(BuiltInParameterGroup.PG_CURTAIN_GRID, "autodesk.parameter.group:curtainGrid-1.0.0", "Grid");
            Add(BuiltInParameterGroup.PG_CURTAIN_MULLION_2, "autodesk.parameter.group:curtainMullion2-1.0.0", "Grid 2 Mullions");
            Add(BuiltInParameterGroup.PG_CURTAIN_MULLION_HORIZ, "autodesk.parameter.group:curtainMullionHoriz-1.0.0", "Horizontal Mullions");
            Add(BuiltInParameterGroup.PG_CURTAIN_MULLION_1, "autodesk.parameter.group:curtainMullion1-1.0.0", "Grid 1 Mullions");
            Add(BuiltInParameterGroup.PG_CURTAIN_MULLION_VERT, "autodesk.parameter.group:curtainMullionVert-1.0.0", "Vertical Mullions");
            Add(BuiltInParameterGroup.PG_CURTAIN_GRID_2, "autodesk.parameter.group:curtainGrid2-1.0.0", "Grid 2");
            Add(BuiltInParameterGroup.PG_CURTAIN_GRID_HORIZ, "autodesk.parameter.group:curtainGridHoriz-1.0.0", "Horizontal Grid");
            Add(BuiltInParameterGroup.PG_CURTAIN_GRID_1, "autodesk.parameter.group:curtainGrid1-1.0.0", "Grid 1");
            Add(BuiltInParameterGroup.PG_CURTAIN_GRID_VERT, "autodesk.parameter.group:curtainGridVert-1.0.0", "Vertical Grid");
            Add(BuiltInParameterGroup.PG_IFC, "autodesk.parameter.group:ifc-1.0.0", "IFC Parameters");
            Add(BuiltInParameterGroup.PG_AELECTRICAL, "autodesk.parameter.group:aelectrical-1.0.0", "Electrical");
            Add(BuiltInParameterGroup.PG_ENERGY_ANALYSIS, "autodesk.parameter.group:energyAnalysis-1.0.0", "Energy Analysis");
            Add(BuiltInParameterGroup.PG_STRUCTURAL_ANALYSIS, "autodesk.parameter.group:structuralAnalysis-1.0.0", "Structural Analysis");
            Add(BuiltInParameterGroup.PG_MECHANICAL_AIRFLOW, "autodesk.parameter.group:mechanicalAirflow-1.0.0", "Mechanical - Flow");
            Add(BuiltInParameterGroup.PG_MECHANICAL_LOADS, "autodesk.parameter.group:mechanicalLoads-1.0.0", "Mechanical - Loads");
            Add(BuiltInParameterGroup.PG_ELECTRICAL_LOADS, "autodesk.parameter.group:electricalLoads-1.0.0", "Electrical - Loads");
            Add(BuiltInParameterGroup.PG_ELECTRICAL_LIGHTING, "autodesk.parameter.group:electricalLighting-1.0.0", "Electrical - Lighting");
            Add(BuiltInParameterGroup.PG_TEXT, "autodesk.parameter.group:text-1.0.0", "Text");
            Add(BuiltInParameterGroup.PG_VIEW_CAMERA, "autodesk.parameter.group:viewCamera-1.0.0", "Camera");
            Add(BuiltInParameterGroup.PG_VIEW_EXTENTS, "autodesk.parameter.group:viewExtents-1.0.0", "Extents");
            Add(BuiltInParameterGroup.PG_PATTERN, "autodesk.parameter.group:pattern-1.0.0", "Pattern");
            Add(BuiltInParameterGroup.PG_CONSTRAINTS, "autodesk.parameter.group:constraints-1.0.0", "Constraints");
            Add(BuiltInParameterGroup.PG_PHASING, "autodesk.parameter.group:phasing-1.0.0", "Phasing");
            Add(BuiltInParameterGroup.PG_MECHANICAL, "autodesk.parameter.group:mechanical-1.0.0", "Mechanical");
            Add(BuiltInParameterGroup.PG_STRUCTURAL, "autodesk.parameter.group:structural-1.0.0", "Structural");
            Add(BuiltInParameterGroup.PG_PLUMBING, "autodesk.parameter.group:plumbing-1.0.0", "Plumbing");
            Add(BuiltInParameterGroup.PG_ELECTRICAL, "autodesk.parameter.group:electrical-1.0.0", "Electrical Engineering");
            Add(BuiltInParameterGroup.PG_STAIR_STRINGERS, "autodesk.parameter.group:stairStringers-1.0.0", "Stringers");
            Add(BuiltInParameterGroup.PG_STAIR_RISERS, "autodesk.parameter.group:stairRisers-1.0.0", "Risers");
            Add(BuiltInParameterGroup.PG_STAIR_TREADS, "autodesk.parameter.group:stairTreads-1.0.0", "Treads");
            Add(BuiltInParameterGroup.PG_UNDERLAY, "autodesk.parameter.group:underlay-1.0.0", "Underlay");
            Add(BuiltInParameterGroup.PG_MATERIALS, "autodesk.parameter.group:materials-1.0.0", "Materials and Finishes");
            Add(BuiltInParameterGroup.PG_GRAPHICS, "autodesk.parameter.group:graphics-1.0.0", "Graphics");
            Add(BuiltInParameterGroup.PG_CONSTRUCTION, "autodesk.parameter.group:construction-1.0.0", "Construction");
            Add(BuiltInParameterGroup.PG_GEOMETRY, "autodesk.parameter.group:geometry-1.0.0", "Dimensions");
            Add(BuiltInParameterGroup.PG_IDENTITY_DATA, "autodesk.parameter.group:identityData-1.0.0", "Identity Data");
        }

        internal static ForgeTypeId ToGroupTypeId(BuiltInParameterGroup group) =>
            ids.TryGetValue(group, out var id) ? id : new ForgeTypeId();
    }

    /// <summary>The DATATYPE column of the shared-parameter file: Revit's classic names, else the spec's type id.</summary>
    internal static class SharedParameterTypes
    {
        private static readonly List<KeyValuePair<string, Func<ForgeTypeId>>> names = new List<KeyValuePair<string, Func<ForgeTypeId>>>
        {
            new KeyValuePair<string, Func<ForgeTypeId>>("TEXT", () => SpecTypeId.String.Text),
            new KeyValuePair<string, Func<ForgeTypeId>>("MULTILINETEXT", () => SpecTypeId.String.MultilineText),
            new KeyValuePair<string, Func<ForgeTypeId>>("URL", () => SpecTypeId.String.Url),
            new KeyValuePair<string, Func<ForgeTypeId>>("INTEGER", () => SpecTypeId.Int.Integer),
            new KeyValuePair<string, Func<ForgeTypeId>>("YESNO", () => SpecTypeId.Boolean.YesNo),
            new KeyValuePair<string, Func<ForgeTypeId>>("MATERIAL", () => SpecTypeId.Reference.Material),
            new KeyValuePair<string, Func<ForgeTypeId>>("IMAGE", () => SpecTypeId.Reference.Image),
            new KeyValuePair<string, Func<ForgeTypeId>>("LOADCLASSIFICATION", () => SpecTypeId.Reference.LoadClassification),
            new KeyValuePair<string, Func<ForgeTypeId>>("FAMILYTYPE", () => SpecTypeId.Reference.FamilyType),
            new KeyValuePair<string, Func<ForgeTypeId>>("NUMBER", () => SpecTypeId.Number),
            new KeyValuePair<string, Func<ForgeTypeId>>("LENGTH", () => SpecTypeId.Length),
            new KeyValuePair<string, Func<ForgeTypeId>>("AREA", () => SpecTypeId.Area),
            new KeyValuePair<string, Func<ForgeTypeId>>("VOLUME", () => SpecTypeId.Volume),
            new KeyValuePair<string, Func<ForgeTypeId>>("ANGLE", () => SpecTypeId.Angle),
            new KeyValuePair<string, Func<ForgeTypeId>>("SLOPE", () => SpecTypeId.Slope),
            new KeyValuePair<string, Func<ForgeTypeId>>("CURRENCY", () => SpecTypeId.Currency),
            new KeyValuePair<string, Func<ForgeTypeId>>("MASS_DENSITY", () => SpecTypeId.MassDensity),
            new KeyValuePair<string, Func<ForgeTypeId>>("FORCE", () => SpecTypeId.Force),
            new KeyValuePair<string, Func<ForgeTypeId>>("MASS", () => SpecTypeId.Mass),
            new KeyValuePair<string, Func<ForgeTypeId>>("SPEED", () => SpecTypeId.Speed),
            new KeyValuePair<string, Func<ForgeTypeId>>("TIME", () => SpecTypeId.Time),
        };

        internal static ForgeTypeId FromFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return SpecTypeId.String.Text;
            }
            foreach (var kv in names)
            {
                if (kv.Key == name)
                {
                    return kv.Value();
                }
            }
            return new ForgeTypeId(name);
        }

        internal static string ToFileName(ForgeTypeId spec)
        {
            if (spec == null)
            {
                return "TEXT";
            }
            foreach (var kv in names)
            {
                if (kv.Value() == spec)
                {
                    return kv.Key;
                }
            }
            return spec.TypeId;
        }
    }
}
