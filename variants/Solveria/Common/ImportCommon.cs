/*
 * Maps integer codes to Revit spec and unit identifiers, and copies property-set values onto an
 * element inside one Revit transaction. GetForgeParameter and GetForgeUnits are static lookups
 * that throw ArgumentException for codes with no case. GetForgeUnits also backs SetParamValue,
 * which parses a text value according to how the target parameter stores its data.
 * ImportPsetProperties walks every property of every set and looks the parameter up on the element
 * by its GUID. When that lookup fails, it asks a lazily created ParameterImporter to add a
 * definition, looks again and then writes the value. The importer is shared by all calls on the
 * same instance and is released by Dispose.
 */
namespace Solveria.Common
{
    using System;
    using System.Globalization;

    using MelroBex.UserData;

    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;

    /// <summary>
    /// Keeps the UIApplication given at construction and, once first needed, one ParameterImporter
    /// built from it. The importer is only released when Dispose is called, so instances are meant
    /// to be disposed after use.
    /// </summary>
    public class ImportCommon : IDisposable
    {
        /// <summary>
        /// Returns the spec type for an integer code through a fixed switch: 4 gives
        /// SpecTypeId.Length and 137 gives SpecTypeId.Flow. The codes are not contiguous. Among
        /// others, 16, 17, 21 to 106, 126 to 133, 149, 151, 153 and 176 have no case and reach the
        /// default. Some spec types are reached from two codes (3 and 15, 5 and 201), so a result
        /// cannot be turned back into one unique code.
        /// </summary>
        public static ForgeTypeId GetForgeParameter(int parameter)
        {
            switch (parameter)
            {
                // Codes 1 to 20, without 16 and 17, cover general kinds such as text, integer,
                // number, length, URL, material and yes/no. The next case after 20 is 107.
                case 1:
                    return SpecTypeId.String.Text;
                case 2:
                    return SpecTypeId.Int.Integer;
                // Codes 3 and 15 both resolve to SpecTypeId.Number, so callers cannot tell them
                // apart from the result.
                case 3:
                    return SpecTypeId.Number;
                case 4:
                    return SpecTypeId.Length;
                // Code 201 further down returns this same SpecTypeId.Area.
                case 5:
                    return SpecTypeId.Area;
                case 6:
                    return SpecTypeId.Volume;
                case 7:
                    return SpecTypeId.Angle;
                case 8:
                    return SpecTypeId.String.Url;
                case 9:
                    return SpecTypeId.Reference.Material;
                case 10:
                    return SpecTypeId.Boolean.YesNo;
                case 11:
                    return SpecTypeId.Force;
                case 12:
                    return SpecTypeId.LinearForce;
                case 13:
                    return SpecTypeId.AreaForce;
                case 14:
                    return SpecTypeId.Moment;
                case 15:
                    return SpecTypeId.Number;
                case 18:
                    return SpecTypeId.Reference.LoadClassification;
                case 19:
                    return SpecTypeId.Reference.Image;
                case 20:
                    return SpecTypeId.String.MultilineText;
                // Every code from 21 to 106 is absent from the switch, so such a value goes
                // straight to the ArgumentException in the default.
                case 107:
                    return SpecTypeId.HvacDensity;
                case 108:
                    return SpecTypeId.HvacEnergy;
                case 109:
                    return SpecTypeId.HvacFriction;
                case 110:
                    return SpecTypeId.HvacPower;
                case 111:
                    return SpecTypeId.HvacPowerDensity;
                case 112:
                    return SpecTypeId.HvacPressure;
                case 113:
                    return SpecTypeId.HvacTemperature;
                case 114:
                    return SpecTypeId.HvacVelocity;
                case 115:
                    return SpecTypeId.AirFlow;
                case 116:
                    return SpecTypeId.DuctSize;
                case 117:
                    return SpecTypeId.CrossSection;
                case 118:
                    return SpecTypeId.HeatGain;
                case 119:
                    return SpecTypeId.Current;
                case 120:
                    return SpecTypeId.ElectricalPotential;
                case 121:
                    return SpecTypeId.ElectricalFrequency;
                case 122:
                    return SpecTypeId.Illuminance;
                case 123:
                    return SpecTypeId.LuminousFlux;
                case 124:
                    return SpecTypeId.ElectricalPower;
                case 125:
                    return SpecTypeId.HvacRoughness;
                case 134:
                    return SpecTypeId.ApparentPower;
                case 135:
                    return SpecTypeId.ElectricalPowerDensity;
                case 136:
                    return SpecTypeId.PipingDensity;
                case 137:
                    return SpecTypeId.Flow;
                case 138:
                    return SpecTypeId.PipingFriction;
                case 139:
                    return SpecTypeId.PipingPressure;
                case 140:
                    return SpecTypeId.PipingTemperature;
                case 141:
                    return SpecTypeId.PipingVelocity;
                case 142:
                    return SpecTypeId.PipingViscosity;
                case 143:
                    return SpecTypeId.PipeSize;
                case 144:
                    return SpecTypeId.PipingRoughness;
                case 145:
                    return SpecTypeId.Stress;
                case 146:
                    return SpecTypeId.UnitWeight;
                case 147:
                    return SpecTypeId.ThermalExpansionCoefficient;
                case 148:
                    return SpecTypeId.LinearMoment;

                // Only the even codes 150, 152 and 154 map to the scale specs. 149, 151 and 153
                // have no case and throw.
                case 150:
                    return SpecTypeId.ForceScale;
                case 152:
                    return SpecTypeId.LinearForceScale;
                case 154:
                    return SpecTypeId.AreaForceScale;
                case 155:
                    return SpecTypeId.PipingVolume;
                case 156:
                    return SpecTypeId.HvacViscosity;
                case 157:
                    return SpecTypeId.HeatTransferCoefficient;
                case 158:
                    return SpecTypeId.AirFlowDensity;
                case 159:
                    return SpecTypeId.Slope;
                case 160:
                    return SpecTypeId.CoolingLoad;
                case 161:
                    return SpecTypeId.CoolingLoadDividedByArea;
                case 162:
                    return SpecTypeId.CoolingLoadDividedByVolume;
                case 163:
                    return SpecTypeId.HeatingLoad;
                case 164:
                    return SpecTypeId.HeatingLoadDividedByArea;
                case 165:
                    return SpecTypeId.HeatingLoadDividedByVolume;
                case 166:
                    return SpecTypeId.AirFlowDividedByVolume;
                case 167:
                    return SpecTypeId.AirFlowDividedByCoolingLoad;
                case 168:
                    return SpecTypeId.AreaDividedByCoolingLoad;
                case 169:
                    return SpecTypeId.WireDiameter;
                case 170:
                    return SpecTypeId.HvacSlope;
                case 171:
                    return SpecTypeId.PipingSlope;
                case 172:
                    return SpecTypeId.Currency;
                case 173:
                    return SpecTypeId.Efficacy;
                case 174:
                    return SpecTypeId.Wattage;
                case 175:
                    return SpecTypeId.ColorTemperature;
                // Code 176 is skipped between 175 and 177 and therefore throws.
                case 177:
                    return SpecTypeId.LuminousIntensity;
                case 178:
                    return SpecTypeId.Luminance;
                case 179:
                    return SpecTypeId.AreaDividedByHeatingLoad;
                case 180:
                    return SpecTypeId.Factor;
                case 181:
                    return SpecTypeId.ElectricalTemperature;
                case 182:
                    return SpecTypeId.CableTraySize;
                case 183:
                    return SpecTypeId.ConduitSize;
                case 184:
                    return SpecTypeId.ReinforcementVolume;
                case 185:
                    return SpecTypeId.ReinforcementLength;
                case 186:
                    return SpecTypeId.DemandFactor;
                case 187:
                    return SpecTypeId.DuctInsulationThickness;
                case 188:
                    return SpecTypeId.DuctLiningThickness;
                case 189:
                    return SpecTypeId.PipeInsulationThickness;

                case 190:
                    return SpecTypeId.ThermalResistance;
                case 191:
                    return SpecTypeId.ThermalMass;
                case 192:
                    return SpecTypeId.Acceleration;
                case 193:
                    return SpecTypeId.BarDiameter;
                case 194:
                    return SpecTypeId.CrackWidth;
                case 195:
                    return SpecTypeId.Displacement;
                case 196:
                    return SpecTypeId.Energy;
                case 197:
                    return SpecTypeId.StructuralFrequency;
                case 198:
                    return SpecTypeId.Mass;
                case 199:
                    return SpecTypeId.MassPerUnitLength;
                case 200:
                    return SpecTypeId.MomentOfInertia;
                // Duplicate of code 5: both give SpecTypeId.Area.
                case 201:
                    return SpecTypeId.Area;
                case 202:
                    return SpecTypeId.Period;
                case 203:
                    return SpecTypeId.Pulsation;
                case 204:
                    return SpecTypeId.ReinforcementArea;
                case 205:
                    return SpecTypeId.ReinforcementAreaPerUnitLength;
                case 206:
                    return SpecTypeId.ReinforcementCover;
                case 207:
                    return SpecTypeId.ReinforcementSpacing;
                case 208:
                    return SpecTypeId.Rotation;

                case 209:
                    return SpecTypeId.SectionArea;
                case 210:
                    return SpecTypeId.SectionDimension;
                case 211:
                    return SpecTypeId.SectionModulus;
                case 212:
                    return SpecTypeId.SectionProperty;
                case 213:
                    return SpecTypeId.StructuralVelocity;
                case 214:
                    return SpecTypeId.WarpingConstant;
                case 215:
                    return SpecTypeId.Weight;
                case 216:
                    return SpecTypeId.WeightPerUnitLength;
                case 217:
                    return SpecTypeId.ThermalConductivity;
                case 218:
                    return SpecTypeId.SpecificHeat;
                case 219:
                    return SpecTypeId.SpecificHeatOfVaporization;
                case 220:
                    return SpecTypeId.Permeability;
                case 221:
                    return SpecTypeId.ElectricalResistivity;
                case 222:
                    return SpecTypeId.MassDensity;
                case 223:
                    return SpecTypeId.MassPerUnitArea;
                case 224:
                    return SpecTypeId.PipeDimension;
                case 225:
                    return SpecTypeId.PipingMass;
                case 226:
                    return SpecTypeId.PipeMassPerUnitLength;
                case 227:
                    return SpecTypeId.HvacTemperatureDifference;
                case 228:
                    return SpecTypeId.PipingTemperatureDifference;
                case 229:
                    return SpecTypeId.ElectricalTemperatureDifference;
                case 230:
                    return SpecTypeId.Time;
                case 231:
                    return SpecTypeId.Speed;
                case 232:
                    return SpecTypeId.Stationing;

                // Any code without a case, including every negative number and gap values such as
                // 16 or 149, throws ArgumentException. The message ends with the code, e.g.
                // "Unknown parameter:16".
                default:
                    throw new ArgumentException("Unknown parameter:" + parameter);
            }
        }

        /// <summary>
        /// Returns the unit identifier for an integer code. Unlike GetForgeParameter, a negative
        /// input does not throw: every negative code yields UnitTypeId.Custom, and SetParamValue
        /// relies on this when it is given -2. Every code from 0 to 251 has a case, so only values
        /// above 251 reach the default and throw.
        /// </summary>
        public static ForgeTypeId GetForgeUnits(int unittype)
        {
            // This check runs before the switch, so codes such as -1 or -2 never reach the default
            // case.
            if (unittype < 0)
                return UnitTypeId.Custom;

            switch (unittype)
            {
                // Codes 0, 1 and 2 give meters, centimeters and millimeters. Code 2 is the one
                // used in the conversion example in SetParamValue.
                case 0:
                    return UnitTypeId.Meters;
                case 1:
                    return UnitTypeId.Centimeters;
                case 2:
                    return UnitTypeId.Millimeters;
                // Codes 3 and 4 share FeetFractionalInches, one of four pairs of adjacent codes
                // that give the same unit.
                case 3:
                case 4:
                    return UnitTypeId.FeetFractionalInches;
                case 5:
                    return UnitTypeId.FractionalInches;
                case 6:
                    return UnitTypeId.Inches;
                case 7:
                    return UnitTypeId.Acres;
                case 8:
                    return UnitTypeId.Hectares;
                case 9:
                    return UnitTypeId.MetersCentimeters;
                case 10:
                    return UnitTypeId.CubicYards;
                case 11:
                    return UnitTypeId.SquareFeet;
                case 12:
                    return UnitTypeId.SquareMeters;
                case 13:
                    return UnitTypeId.CubicFeet;
                case 14:
                    return UnitTypeId.CubicMeters;
                case 15:
                    return UnitTypeId.Degrees;
                // Codes 16 and 17 both give General.
                case 16:
                case 17:
                    return UnitTypeId.General;
                case 18:
                    return UnitTypeId.Fixed;
                case 19:
                    return UnitTypeId.Percentage;
                case 20:
                    return UnitTypeId.SquareInches;
                case 21:
                    return UnitTypeId.SquareCentimeters;
                case 22:
                    return UnitTypeId.SquareMillimeters;
                case 23:
                    return UnitTypeId.CubicInches;
                case 24:
                    return UnitTypeId.CubicCentimeters;
                case 25:
                    return UnitTypeId.CubicMillimeters;
                case 26:
                    return UnitTypeId.Liters;
                case 27:
                    return UnitTypeId.UsGallons;
                case 28:
                    return UnitTypeId.KilogramsPerCubicMeter;
                case 29:
                    return UnitTypeId.PoundsMassPerCubicFoot;
                case 30:
                    return UnitTypeId.PoundsMassPerCubicInch;
                case 31:
                    return UnitTypeId.BritishThermalUnits;
                case 32:
                    return UnitTypeId.Calories;
                case 33:
                    return UnitTypeId.Kilocalories;
                case 34:
                    return UnitTypeId.Joules;
                case 35:
                    return UnitTypeId.KilowattHours;
                case 36:
                    return UnitTypeId.Therms;
                case 37:
                    return UnitTypeId.InchesOfWater60DegreesFahrenheitPer100Feet;
                case 38:
                    return UnitTypeId.PascalsPerMeter;
                case 39:
                    return UnitTypeId.Watts;
                case 40:
                    return UnitTypeId.Kilowatts;
                case 41:
                    return UnitTypeId.BritishThermalUnitsPerSecond;
                case 42:
                    return UnitTypeId.BritishThermalUnitsPerHour;
                case 43:
                    return UnitTypeId.CaloriesPerSecond;
                case 44:
                    return UnitTypeId.KilocaloriesPerSecond;
                case 45:
                    return UnitTypeId.WattsPerSquareFoot;
                case 46:
                    return UnitTypeId.WattsPerSquareMeter;
                case 47:
                    return UnitTypeId.InchesOfWater60DegreesFahrenheit;
                case 48:
                    return UnitTypeId.Pascals;
                case 49:
                    return UnitTypeId.Kilopascals;
                case 50:
                    return UnitTypeId.Megapascals;
                case 51:
                    return UnitTypeId.PoundsForcePerSquareInch;
                case 52:
                    return UnitTypeId.InchesOfMercury32DegreesFahrenheit;
                case 53:
                    return UnitTypeId.MillimetersOfMercury;
                case 54:
                    return UnitTypeId.Atmospheres;
                case 55:
                    return UnitTypeId.Bars;
                case 56:
                    return UnitTypeId.Fahrenheit;
                case 57:
                    return UnitTypeId.Celsius;
                case 58:
                    return UnitTypeId.Kelvin;
                case 59:
                    return UnitTypeId.Rankine;
                case 60:
                    return UnitTypeId.FeetPerMinute;
                case 61:
                    return UnitTypeId.MetersPerSecond;
                case 62:
                    return UnitTypeId.CentimetersPerMinute;
                case 63:
                    return UnitTypeId.CubicFeetPerMinute;
                case 64:
                    return UnitTypeId.LitersPerSecond;
                case 65:
                    return UnitTypeId.CubicMetersPerSecond;
                case 66:
                    return UnitTypeId.CubicMetersPerHour;
                case 67:
                    return UnitTypeId.UsGallonsPerMinute;
                case 68:
                    return UnitTypeId.UsGallonsPerHour;
                case 69:
                    return UnitTypeId.Amperes;
                case 70:
                    return UnitTypeId.Kiloamperes;
                case 71:
                    return UnitTypeId.Milliamperes;
                case 72:
                    return UnitTypeId.Volts;
                case 73:
                    return UnitTypeId.Kilovolts;
                case 74:
                    return UnitTypeId.Millivolts;
                case 75:
                    return UnitTypeId.Hertz;
                case 76:
                    return UnitTypeId.CyclesPerSecond;
                case 77:
                    return UnitTypeId.Lux;
                case 78:
                    return UnitTypeId.Footcandles;
                case 79:
                    return UnitTypeId.Footlamberts;
                case 80:
                    return UnitTypeId.CandelasPerSquareFoot;
                case 81:
                    return UnitTypeId.Candelas;
                case 82:
                    return UnitTypeId.CandelasPerSquareMeter;
                case 83:
                    return UnitTypeId.Lumens;
                case 84:
                    return UnitTypeId.VoltAmperes;
                case 85:
                    return UnitTypeId.KilovoltAmperes;
                case 86:
                    return UnitTypeId.Horsepower;
                case 87:
                    return UnitTypeId.Newtons;
                case 88:
                    return UnitTypeId.DekanewtonMeters;
                case 89:
                    return UnitTypeId.KilonewtonMeters;
                case 90:
                    return UnitTypeId.MeganewtonMeters;
                case 91:
                    return UnitTypeId.Kips;
                case 92:
                    return UnitTypeId.KilogramForceMeters;
                case 93:
                    return UnitTypeId.TonnesForce;
                case 94:
                    return UnitTypeId.PoundsForce;
                case 95:
                    return UnitTypeId.NewtonsPerMeter;
                case 96:
                    return UnitTypeId.DekanewtonMetersPerMeter;
                case 97:
                    return UnitTypeId.KilonewtonMetersPerMeter;
                case 98:
                    return UnitTypeId.MeganewtonMetersPerMeter;
                case 99:
                    return UnitTypeId.KipsPerFoot;
                case 100:
                    return UnitTypeId.KilogramForceMetersPerMeter;
                case 101:
                    return UnitTypeId.TonnesForcePerMeter;
                case 102:
                    return UnitTypeId.PoundsForcePerFoot;
                case 103:
                    return UnitTypeId.NewtonsPerSquareMeter;
                case 104:
                    return UnitTypeId.Dekanewtons;
                case 105:
                    return UnitTypeId.KilonewtonsPerSquareMeter;
                case 106:
                    return UnitTypeId.Meganewtons;
                case 107:
                    return UnitTypeId.KipsPerSquareFoot;
                // Codes 108 and 109 both give TonneForceMetersPerMeter.
                case 108:
                case 109:
                    return UnitTypeId.TonneForceMetersPerMeter;
                case 110:
                    return UnitTypeId.PoundsForcePerSquareFoot;
                case 111:
                    return UnitTypeId.NewtonMeters;
                case 112:
                    return UnitTypeId.DekanewtonsPerMeter;
                case 113:
                    return UnitTypeId.Kilonewtons;
                case 114:
                    return UnitTypeId.MeganewtonsPerMeter;
                case 115:
                    return UnitTypeId.KipFeet;
                case 116:
                    return UnitTypeId.KilogramsForcePerMeter;
                case 117:
                    return UnitTypeId.TonneForceMeters;
                case 118:
                    return UnitTypeId.PoundForceFeet;
                case 119:
                    return UnitTypeId.MetersPerKilonewton;
                case 120:
                    return UnitTypeId.FeetPerKip;
                case 121:
                    return UnitTypeId.SquareMetersPerKilonewton;
                case 122:
                    return UnitTypeId.SquareFeetPerKip;
                case 123:
                    return UnitTypeId.CubicMetersPerKilonewton;
                case 124:
                    return UnitTypeId.CubicFeetPerKip;
                case 125:
                    return UnitTypeId.InverseKilonewtons;
                case 126:
                    return UnitTypeId.InverseKips;
                case 127:
                    return UnitTypeId.FeetOfWater39_2DegreesFahrenheitPer100Feet;
                case 128:
                    return UnitTypeId.FeetOfWater39_2DegreesFahrenheit;
                case 129:
                    return UnitTypeId.PascalSeconds;
                case 130:
                    return UnitTypeId.PoundsMassPerFootSecond;
                case 131:
                    return UnitTypeId.Centipoises;
                case 132:
                    return UnitTypeId.FeetPerSecond;
                case 133:
                    return UnitTypeId.KipsPerSquareInch;
                case 134:
                    return UnitTypeId.KilonewtonsPerCubicMeter;
                case 135:
                    return UnitTypeId.PoundsForcePerCubicFoot;
                case 136:
                    return UnitTypeId.KipsPerCubicInch;
                case 137:
                    return UnitTypeId.InverseDegreesFahrenheit;
                case 138:
                    return UnitTypeId.InverseDegreesCelsius;
                case 139:
                    return UnitTypeId.NewtonMetersPerMeter;
                case 140:
                    return UnitTypeId.DekanewtonsPerSquareMeter;
                case 141:
                    return UnitTypeId.KilonewtonsPerMeter;
                case 142:
                    return UnitTypeId.MeganewtonsPerSquareMeter;
                case 143:
                    return UnitTypeId.KipFeetPerFoot;
                // Codes 144 and 145 both give TonnesForcePerSquareMeter.
                case 144:
                case 145:
                    return UnitTypeId.TonnesForcePerSquareMeter;
                case 146:
                    return UnitTypeId.PoundForceFeetPerFoot;
                case 147:
                    return UnitTypeId.PoundsMassPerFootHour;
                case 148:
                    return UnitTypeId.KipsPerInch;
                case 149:
                    return UnitTypeId.KipsPerCubicFoot;
                case 150:
                    return UnitTypeId.KipFeetPerDegree;
                case 151:
                    return UnitTypeId.KilonewtonMetersPerDegree;
                case 152:
                    return UnitTypeId.KipFeetPerDegreePerFoot;
                case 153:
                    return UnitTypeId.KilonewtonMetersPerDegreePerMeter;
                case 154:
                    return UnitTypeId.WattsPerSquareMeterKelvin;
                case 155:
                    return UnitTypeId.BritishThermalUnitsPerHourSquareFootDegreeFahrenheit;
                case 156:
                    return UnitTypeId.CubicFeetPerMinuteSquareFoot;
                case 157:
                    return UnitTypeId.LitersPerSecondSquareMeter;
                case 158:
                    return UnitTypeId.RatioTo10;
                case 159:
                    return UnitTypeId.RatioTo12;
                case 160:
                    return UnitTypeId.SlopeDegrees;
                case 161:
                    return UnitTypeId.RiseDividedBy12Inches;
                case 162:
                    return UnitTypeId.RiseDividedBy1Foot;
                case 163:
                    return UnitTypeId.RiseDividedBy1000Millimeters;
                case 164:
                    return UnitTypeId.WattsPerCubicFoot;
                case 165:
                    return UnitTypeId.WattsPerCubicMeter;
                case 166:
                    return UnitTypeId.BritishThermalUnitsPerHourSquareFoot;
                case 167:
                    return UnitTypeId.BritishThermalUnitsPerHourCubicFoot;
                case 168:
                    return UnitTypeId.TonsOfRefrigeration;
                case 169:
                    return UnitTypeId.CubicFeetPerMinuteCubicFoot;
                case 170:
                    return UnitTypeId.LitersPerSecondCubicMeter;
                case 171:
                    return UnitTypeId.CubicFeetPerMinuteTonOfRefrigeration;
                case 172:
                    return UnitTypeId.LitersPerSecondKilowatt;
                case 173:
                    return UnitTypeId.SquareFeetPerTonOfRefrigeration;
                case 174:
                    return UnitTypeId.SquareMetersPerKilowatt;
                case 175:
                    return UnitTypeId.Currency;
                case 176:
                    return UnitTypeId.LumensPerWatt;
                case 177:
                    return UnitTypeId.SquareFeetPer1000BritishThermalUnitsPerHour;
                case 178:
                    return UnitTypeId.KilonewtonsPerSquareCentimeter;
                case 179:
                    return UnitTypeId.NewtonsPerSquareMillimeter;
                case 180:
                    return UnitTypeId.KilonewtonsPerSquareMillimeter;
                case 181:
                    return UnitTypeId.RiseDividedBy120Inches;
                case 182:
                    return UnitTypeId.OneToRatio;
                case 183:
                    return UnitTypeId.RiseDividedBy10Feet;
                case 184:
                    return UnitTypeId.HourSquareFootDegreesFahrenheitPerBritishThermalUnit;
                case 185:
                    return UnitTypeId.SquareMeterKelvinsPerWatt;
                case 186:
                    return UnitTypeId.BritishThermalUnitsPerSquareFootDegreeFahrenheit;
                case 187:
                    return UnitTypeId.JoulesPerKelvin;
                case 188:
                    return UnitTypeId.KilojoulesPerKelvin;
                case 189:
                    return UnitTypeId.Kilograms;
                case 190:
                    return UnitTypeId.Tonnes;
                case 191:
                    return UnitTypeId.PoundsMass;
                case 192:
                    return UnitTypeId.MetersPerSecondSquared;
                case 193:
                    return UnitTypeId.KilometersPerSecondSquared;
                case 194:
                    return UnitTypeId.InchesPerSecondSquared;
                case 195:
                    return UnitTypeId.FeetPerSecondSquared;
                case 196:
                    return UnitTypeId.MilesPerSecondSquared;
                case 197:
                    return UnitTypeId.FeetToTheFourthPower;
                case 198:
                    return UnitTypeId.InchesToTheFourthPower;
                case 199:
                    return UnitTypeId.MillimetersToTheFourthPower;
                case 200:
                    return UnitTypeId.CentimetersToTheFourthPower;
                case 201:
                    return UnitTypeId.MetersToTheFourthPower;
                case 202:
                    return UnitTypeId.FeetToTheSixthPower;
                case 203:
                    return UnitTypeId.InchesToTheSixthPower;
                case 204:
                    return UnitTypeId.MillimetersToTheSixthPower;
                case 205:
                    return UnitTypeId.CentimetersToTheSixthPower;
                case 206:
                    return UnitTypeId.MetersToTheSixthPower;
                case 207:
                    return UnitTypeId.SquareFeetPerFoot;
                case 208:
                    return UnitTypeId.SquareInchesPerFoot;
                case 209:
                    return UnitTypeId.SquareMillimetersPerMeter;
                case 210:
                    return UnitTypeId.SquareCentimetersPerMeter;
                case 211:
                    return UnitTypeId.SquareMetersPerMeter;
                case 212:
                    return UnitTypeId.KilogramsPerMeter;
                case 213:
                    return UnitTypeId.PoundsMassPerFoot;
                case 214:
                    return UnitTypeId.Radians;
                case 215:
                    return UnitTypeId.Gradians;
                case 216:
                    return UnitTypeId.RadiansPerSecond;
                case 217:
                    return UnitTypeId.Milliseconds;
                case 218:
                    return UnitTypeId.Seconds;
                case 219:
                    return UnitTypeId.Minutes;
                case 220:
                    return UnitTypeId.Hours;
                case 221:
                    return UnitTypeId.KilometersPerHour;
                case 222:
                    return UnitTypeId.MilesPerHour;
                case 223:
                    return UnitTypeId.Kilojoules;
                case 224:
                    return UnitTypeId.KilogramsPerSquareMeter;
                case 225:
                    return UnitTypeId.PoundsMassPerSquareFoot;
                case 226:
                    return UnitTypeId.WattsPerMeterKelvin;
                case 227:
                    return UnitTypeId.JoulesPerGramDegreeCelsius;
                case 228:
                    return UnitTypeId.JoulesPerGram;
                case 229:
                    return UnitTypeId.NanogramsPerPascalSecondSquareMeter;
                case 230:
                    return UnitTypeId.OhmMeters;
                case 231:
                    return UnitTypeId.BritishThermalUnitsPerHourFootDegreeFahrenheit;
                case 232:
                    return UnitTypeId.BritishThermalUnitsPerPoundDegreeFahrenheit;
                case 233:
                    return UnitTypeId.BritishThermalUnitsPerPound;
                case 234:
                    return UnitTypeId.GrainsPerHourSquareFootInchMercury;
                case 235:
                    return UnitTypeId.PerMille;
                case 236:
                    return UnitTypeId.Decimeters;
                case 237:
                    return UnitTypeId.JoulesPerKilogramDegreeCelsius;
                case 238:
                    return UnitTypeId.MicrometersPerMeterDegreeCelsius;
                case 239:
                    return UnitTypeId.MicroinchesPerInchDegreeFahrenheit;
                case 240:
                    return UnitTypeId.UsTonnesMass;
                case 241:
                    return UnitTypeId.UsTonnesForce;
                case 242:
                    return UnitTypeId.LitersPerMinute;
                case 243:
                    return UnitTypeId.FahrenheitInterval;
                case 244:
                    return UnitTypeId.CelsiusInterval;
                case 245:
                    return UnitTypeId.KelvinInterval;
                case 246:
                    return UnitTypeId.RankineInterval;
                case 247:
                    return UnitTypeId.StationingMeters;
                case 248:
                    return UnitTypeId.StationingFeet;
                case 249:
                    return UnitTypeId.CubicFeetPerHour;
                case 250:
                    return UnitTypeId.LitersPerHour;
                // 251 is the highest code with a case.
                case 251:
                    return UnitTypeId.RatioTo1;
                // Only codes above 251 land here, e.g. 252 throws ArgumentException with the
                // message "Unknown unit:252".
                default:
                    throw new ArgumentException("Unknown unit:" + unittype);
            }
        }

        /// <summary>
        /// Backing field for the lazily created importer. It stays null until the property below is
        /// first read. Dispose tests this field rather than the property, so disposing never builds
        /// an importer just to release it.
        /// </summary>
        private ParameterImporter paramImporter;
        /// <summary>
        /// On first access, builds the importer from the stored UIApplication with null as its
        /// second argument. Every later access on the same ImportCommon returns that same instance.
        /// </summary>
        private ParameterImporter ParameterImporter
        {
            get
            {
                if (paramImporter == null) 
                    paramImporter = new ParameterImporter(uiApp, null);

                
                return paramImporter;
            }
        }

        /// <summary>
        /// Application handle supplied by the constructor. Within the shown code it is only used to
        /// construct the ParameterImporter.
        /// </summary>
        private UIApplication uiApp;
        /// <summary>
        /// Only stores the handle. No importer is built and no Revit call is made here, so
        /// construction is cheap until an import actually needs a definition.
        /// </summary>
        public ImportCommon (UIApplication uiApp)
        {
            this.uiApp = uiApp;

        }

        /// <summary>
        /// Writes the values of all properties in psets onto importedElement in targetDoc. Each
        /// property is matched to a parameter by its Guid string. If the element has no such
        /// parameter, a definition is requested for the element's category using the property's
        /// name, Guid and description, and the lookup is retried. isInstance is passed through to
        /// that request unchanged. Values are then handed to SetParamValue as text with unit code
        /// -2.
        /// </summary>
        public void ImportPsetProperties(Document targetDoc, Element importedElement, SolveriaPropertySets psets, bool isInstance)
        {
            // Every definition this method adds gets this same parameter type and the PG_TEXT
            // group below, regardless of what the property's value contains.
            ForgeTypeId selectedParamType = ParameterTypeId.TextText;
            BuiltInParameterGroup builtInParamGroup = BuiltInParameterGroup.PG_TEXT;

            // One transaction wraps all sets, so nothing is committed until every property has
            // been processed. If any step throws, the using block disposes the transaction without
            // reaching Commit.
            using (Transaction t = new Transaction(targetDoc))
            {
                // Adding definitions and setting parameter values both need an open transaction.
                // The string is the name Revit shows for this change, e.g. in its undo list.
                t.Start("SolveRia - Adding Pset Properties");

                // Sets are enumerated in order, and enumerating a set yields its properties.
                // Writes therefore follow set order, then property order within each set.
                foreach (SolveriaPropertySet pset in psets)
                {
                    foreach (SolveriaXMLProperty psetProperty in pset)
                    {

                        // new Guid throws FormatException if the property's Guid text is not a
                        // valid GUID, and ArgumentNullException if it is null. Either ends the
                        // whole import before Commit.
                        Parameter rvtParam = importedElement.get_Parameter(new Guid(psetProperty.Guid));
                        // A null result means the element has no parameter with this GUID yet, so
                        // a definition is requested before any value is written.
                        if (rvtParam == null)
                        {

                            string psetPropertyName = psetProperty.Name;
                            if (!psetPropertyName.StartsWith(" "))
                                psetPropertyName = " " + psetProperty.Name;

                            // A null description is replaced with an empty string before being
                            // passed on. A non-null description, even an empty one, is passed
                            // unchanged.
                            string psetPropertyDescription = psetProperty.Description;
                            if (psetProperty.Description == null)
                                psetPropertyDescription = string.Empty;


                            // Passes the property's Name as given, with its Guid string. That same
                            // Guid is what the lookup right after this call searches for. The
                            // final false argument is passed through to the importer.
                            ParameterImporter.AddDefinitionToProject(
                                targetDoc, importedElement.Category,
                                psetProperty.Name, psetProperty.Guid,
                                psetPropertyDescription,
                                selectedParamType, isInstance, 
                                builtInParamGroup, false);

                            // Repeats the GUID lookup after the definition call. If it is still
                            // null, the check below skips the property instead of raising an
                            // error.
                            rvtParam = importedElement.get_Parameter(new Guid(psetProperty.Guid));
                        }

                        // Read-only parameters are left untouched, so their current values survive
                        // the import. Missing parameters are skipped here too.
                        if (rvtParam != null && !rvtParam.IsReadOnly)
                        {
                            // A single leading space is added unless the value already starts with
                            // one: "12" becomes " 12", while " 12" stays as is. psetProperty.Value
                            // must be non-null here because StartsWith is called on it.
                            string importValue = psetProperty.Value;
                            if (!psetProperty.Value.StartsWith(" "))
                                importValue = " " + importValue;
                          
                            // Unit code -2 makes SetParamValue store a double as parsed, without
                            // converting from any unit. For text, integer and ElementId parameters
                            // the code plays no part.
                            SetParamValue(rvtParam, importValue, -2);
                        }

                    }
                }

                // Commits all definitions and values from every set together, as one change in the
                // document.
                t.Commit();
            }
        }

        /// <summary>
        /// Parses value according to the parameter's storage type and writes it. units matters only
        /// for Double parameters: a negative code stores the number as parsed, and any other code
        /// reads the number in that unit and converts it to Revit's internal units. Parse failures
        /// from Convert, such as FormatException or OverflowException, are not caught here and
        /// propagate to the caller.
        /// </summary>
        private void SetParamValue(Parameter rvtParam, string value, Int32 units)
        {

            // Dispatches on how the parameter stores its value, not on its spec type. The same
            // text can therefore land as a number, a string or an id depending on the parameter
            // found.
            switch (rvtParam.StorageType)
            {
                // Worked case: with code 2 (Millimeters), "1000" is converted from millimeters to
                // Revit's internal length unit, feet, giving about 3.2808. With a negative code,
                // the same text is stored as 1000 directly.
                case StorageType.Double:

                    // Resolved before the sign test. A non-negative code with no case (above 251)
                    // therefore throws ArgumentException here, and the parameter is left
                    // unchanged.
                    ForgeTypeId rvtUnits = GetForgeUnits(units);
                    // Commas become dots and parsing uses the invariant culture, so "2,5" and
                    // "2.5" both give 2.5. Leading spaces, like the one ImportPsetProperties adds,
                    // are accepted by the parse. A value containing both separators, such as
                    // "1.234,5", becomes "1.234.5" and throws FormatException.
                    if (units < 0)
                        rvtParam.Set(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture));

                    else
                        rvtParam.Set(UnitUtils.ConvertToInternalUnits(Convert.ToDouble(value.Replace(',', '.'), CultureInfo.InvariantCulture), rvtUnits));
                    break;

                // Text parameters receive the string exactly as passed, including any leading
                // space added by the caller.
                case StorageType.String:
                    rvtParam.Set(value);
                    break;

                // Convert.ToInt32 parses with the current culture and accepts surrounding spaces,
                // so " 1" gives 1. A decimal such as "1.5" or an empty string throws
                // FormatException.
                case StorageType.Integer:
                    rvtParam.Set(Convert.ToInt32(value));
                    break;

                // The text is read as an integer in the same way as the Integer case, then wrapped
                // in an ElementId before being set.
                case StorageType.ElementId:
                    rvtParam.Set(new ElementId(Convert.ToInt32(value)));
                    break;

                // Parameters reporting no storage type are given the raw string, the same call as
                // the String case.
                case StorageType.None:
                    rvtParam.Set(value);
                    break;

                // Any other storage type also falls back to setting the raw string.
                default:
                    rvtParam.Set(value);
                    break;
            }
        }

        /// <summary>
        /// Releases the importer only if some import actually created it. An instance that never
        /// needed a definition has nothing to release.
        /// </summary>
        public void Dispose()
        {
            if (paramImporter != null)
            {
                paramImporter.Dispose();
            }
        }
    }
}
