/*
 * Imports property-set data onto a Revit element by making sure each property exists as a
 * GUID-identified parameter and then writing its text value, and maps integer unit codes to Revit
 * ForgeTypeId units. ImportPsetProperties opens one transaction and walks every property. When the
 * element lacks a parameter, it asks the lazily created ParameterImporter to add a definition,
 * then hands the value to SetParamValue, which converts the text according to the parameter's
 * storage type. GetForgeUnits is the lookup SetParamValue uses for doubles; the import path passes
 * -2, so imported doubles are stored without unit conversion. The class owns the ParameterImporter
 * it creates and releases it in Dispose, so an instance should be disposed after use.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using MelroBex;
using MelroBex.UserData;
using WinForms = System.Windows.Forms;

namespace Solveria.Common
{
	/// <summary>
	/// Holds the UI application and an optional ParameterImporter; disposable only because of that
	/// importer.
	/// </summary>
	public class ImportCommon : IDisposable
	{
		/// <summary>
		/// Maps a numeric unit code to a Revit unit. Any negative code yields Custom. Codes 0
		/// through 251 map one-to-one in the order listed, except 16, 108 and 144, which have no
		/// branch. Those codes, like any code above 251, throw ArgumentException. For example, 2
		/// returns Millimeters and 57 returns Celsius.
		/// </summary>
		public static ForgeTypeId GetForgeUnits(int unittype)
		{
			// The negative check comes first, so -1, -2 and every other negative code end here.
			// SetParamValue depends on this returning instead of throwing for its negative units
			// argument.
			if (unittype < 0)
				return UnitTypeId.Custom;
			if (unittype == 0)
				return UnitTypeId.Meters;
			if (unittype == 1)
				return UnitTypeId.Centimeters;
			if (unittype == 2)
				return UnitTypeId.Millimeters;
			if(unittype == 3)
				return UnitTypeId.Feet;
			if(unittype == 4)
				return UnitTypeId.FeetFractionalInches;
			if(unittype == 5)
				return UnitTypeId.FractionalInches;
			if(unittype == 6)
				return UnitTypeId.Inches;
			if(unittype == 7)
				return UnitTypeId.Acres;
			if(unittype == 8)
				return UnitTypeId.Hectares;
			if(unittype == 9)
				return UnitTypeId.MetersCentimeters;
			if(unittype == 10)
				return UnitTypeId.CubicYards;
			if(unittype == 11)
				return UnitTypeId.SquareFeet;
			if(unittype == 12)
				return UnitTypeId.SquareMeters;
			if(unittype == 13)
				return UnitTypeId.CubicFeet;
			if(unittype == 14)
				return UnitTypeId.CubicMeters;
			if(unittype == 15)
				return UnitTypeId.Degrees;
			// There is no branch for 16, so that code falls through to the exception at the end.
			if(unittype == 17)
				return UnitTypeId.General;
			if(unittype == 18)
				return UnitTypeId.Fixed;
			if(unittype == 19)
				return UnitTypeId.Percentage;
			if(unittype == 20)
				return UnitTypeId.SquareInches;
			if(unittype == 21)
				return UnitTypeId.SquareCentimeters;
			if(unittype == 22)
				return UnitTypeId.SquareMillimeters;
			if(unittype == 23)
				return UnitTypeId.CubicInches;
			if(unittype == 24)
				return UnitTypeId.CubicCentimeters;
			if(unittype == 25)
				return UnitTypeId.CubicMillimeters;
			if(unittype == 26)
				return UnitTypeId.Liters;
			if(unittype == 27)
				return UnitTypeId.UsGallons;
			if(unittype == 28)
				return UnitTypeId.KilogramsPerCubicMeter;
			if(unittype == 29)
				return UnitTypeId.PoundsMassPerCubicFoot;
			if(unittype == 30)
				return UnitTypeId.PoundsMassPerCubicInch;
			if(unittype == 31)
				return UnitTypeId.BritishThermalUnits;
			if(unittype == 32)
				return UnitTypeId.Calories;
			if(unittype == 33)
				return UnitTypeId.Kilocalories;
			if(unittype == 34)
				return UnitTypeId.Joules;
			if(unittype == 35)
				return UnitTypeId.KilowattHours;
			if(unittype == 36)
				return UnitTypeId.Therms;
			if(unittype == 37)
				return UnitTypeId.InchesOfWater60DegreesFahrenheitPer100Feet;
			if(unittype == 38)
				return UnitTypeId.PascalsPerMeter;
			if(unittype == 39)
				return UnitTypeId.Watts;
			if(unittype == 40)
				return UnitTypeId.Kilowatts;
			if(unittype == 41)
				return UnitTypeId.BritishThermalUnitsPerSecond;
			if(unittype == 42)
				return UnitTypeId.BritishThermalUnitsPerHour;
			if(unittype == 43)
				return UnitTypeId.CaloriesPerSecond;
			if(unittype == 44)
				return UnitTypeId.KilocaloriesPerSecond;
			if(unittype == 45)
				return UnitTypeId.WattsPerSquareFoot;
			if(unittype == 46)
				return UnitTypeId.WattsPerSquareMeter;
			if(unittype == 47)
				return UnitTypeId.InchesOfWater60DegreesFahrenheit;
			if(unittype == 48)
				return UnitTypeId.Pascals;
			if(unittype == 49)
				return UnitTypeId.Kilopascals;
			if(unittype == 50)
				return UnitTypeId.Megapascals;
			if(unittype == 51)
				return UnitTypeId.PoundsForcePerSquareInch;
			if(unittype == 52)
				return UnitTypeId.InchesOfMercury32DegreesFahrenheit;
			if(unittype == 53)
				return UnitTypeId.MillimetersOfMercury;
			if(unittype == 54)
				return UnitTypeId.Atmospheres;
			if(unittype == 55)
				return UnitTypeId.Bars;
			if(unittype == 56)
				return UnitTypeId.Fahrenheit;
			if(unittype == 57)
				return UnitTypeId.Celsius;
			if(unittype == 58)
				return UnitTypeId.Kelvin;
			if(unittype == 59)
				return UnitTypeId.Rankine;
			if(unittype == 60)
				return UnitTypeId.FeetPerMinute;
			if(unittype == 61)
				return UnitTypeId.MetersPerSecond;
			if(unittype == 62)
				return UnitTypeId.CentimetersPerMinute;
			if(unittype == 63)
				return UnitTypeId.CubicFeetPerMinute;
			if(unittype == 64)
				return UnitTypeId.LitersPerSecond;
			if(unittype == 65)
				return UnitTypeId.CubicMetersPerSecond;
			if(unittype == 66)
				return UnitTypeId.CubicMetersPerHour;
			if(unittype == 67)
				return UnitTypeId.UsGallonsPerMinute;
			if(unittype == 68)
				return UnitTypeId.UsGallonsPerHour;
			if(unittype == 69)
				return UnitTypeId.Amperes;
			if(unittype == 70)
				return UnitTypeId.Kiloamperes;
			if(unittype == 71)
				return UnitTypeId.Milliamperes;
			if(unittype == 72)
				return UnitTypeId.Volts;
			if(unittype == 73)
				return UnitTypeId.Kilovolts;
			if(unittype == 74)
				return UnitTypeId.Millivolts;
			if(unittype == 75)
				return UnitTypeId.Hertz;
			if(unittype == 76)
				return UnitTypeId.CyclesPerSecond;
			if(unittype == 77)
				return UnitTypeId.Lux;
			if(unittype == 78)
				return UnitTypeId.Footcandles;
			if(unittype == 79)
				return UnitTypeId.Footlamberts;
			if(unittype == 80)
				return UnitTypeId.CandelasPerSquareFoot;
			if(unittype == 81)
				return UnitTypeId.Candelas;
			if(unittype == 82)
				return UnitTypeId.CandelasPerSquareMeter;
			if(unittype == 83)
				return UnitTypeId.Lumens;
			if(unittype == 84)
				return UnitTypeId.VoltAmperes;
			if(unittype == 85)
				return UnitTypeId.KilovoltAmperes;
			if(unittype == 86)
				return UnitTypeId.Horsepower;
			if(unittype == 87)
				return UnitTypeId.Newtons;
			if(unittype == 88)
				return UnitTypeId.DekanewtonMeters;
			if(unittype == 89)
				return UnitTypeId.KilonewtonMeters;
			if(unittype == 90)
				return UnitTypeId.MeganewtonMeters;
			if(unittype == 91)
				return UnitTypeId.Kips;
			if(unittype == 92)
				return UnitTypeId.KilogramForceMeters;
			if(unittype == 93)
				return UnitTypeId.TonnesForce;
			if(unittype == 94)
				return UnitTypeId.PoundsForce;
			if(unittype == 95)
				return UnitTypeId.NewtonsPerMeter;
			if(unittype == 96)
				return UnitTypeId.DekanewtonMetersPerMeter;
			if(unittype == 97)
				return UnitTypeId.KilonewtonMetersPerMeter;
			if(unittype == 98)
				return UnitTypeId.MeganewtonMetersPerMeter;
			if(unittype == 99)
				return UnitTypeId.KipsPerFoot;
			if(unittype == 100)
				return UnitTypeId.KilogramForceMetersPerMeter;
			if(unittype == 101)
				return UnitTypeId.TonnesForcePerMeter;
			if(unittype == 102)
				return UnitTypeId.PoundsForcePerFoot;
			if(unittype == 103)
				return UnitTypeId.NewtonsPerSquareMeter;
			if(unittype == 104)
				return UnitTypeId.Dekanewtons;
			if(unittype == 105)
				return UnitTypeId.KilonewtonsPerSquareMeter;
			if(unittype == 106)
				return UnitTypeId.Meganewtons;
			if(unittype == 107)
				return UnitTypeId.KipsPerSquareFoot;
			// There is no branch for 108, so that code falls through to the exception.
			if(unittype == 109)
				return UnitTypeId.TonneForceMetersPerMeter;
			if(unittype == 110)
				return UnitTypeId.PoundsForcePerSquareFoot;
			if(unittype == 111)
				return UnitTypeId.NewtonMeters;
			if(unittype == 112)
				return UnitTypeId.DekanewtonsPerMeter;
			if(unittype == 113)
				return UnitTypeId.Kilonewtons;
			if(unittype == 114)
				return UnitTypeId.MeganewtonsPerMeter;
			if(unittype == 115)
				return UnitTypeId.KipFeet;
			if(unittype == 116)
				return UnitTypeId.KilogramsForcePerMeter;
			if(unittype == 117)
				return UnitTypeId.TonneForceMeters;
			if(unittype == 118)
				return UnitTypeId.PoundForceFeet;
			if(unittype == 119)
				return UnitTypeId.MetersPerKilonewton;
			if(unittype == 120)
				return UnitTypeId.FeetPerKip;
			if(unittype == 121)
				return UnitTypeId.SquareMetersPerKilonewton;
			if(unittype == 122)
				return UnitTypeId.SquareFeetPerKip;
			if(unittype == 123)
				return UnitTypeId.CubicMetersPerKilonewton;
			if(unittype == 124)
				return UnitTypeId.CubicFeetPerKip;
			if(unittype == 125)
				return UnitTypeId.InverseKilonewtons;
			if(unittype == 126)
				return UnitTypeId.InverseKips;
			if(unittype == 127)
				return UnitTypeId.FeetOfWater39_2DegreesFahrenheitPer100Feet;
			if(unittype == 128)
				return UnitTypeId.FeetOfWater39_2DegreesFahrenheit;
			if(unittype == 129)
				return UnitTypeId.PascalSeconds;
			if(unittype == 130)
				return UnitTypeId.PoundsMassPerFootSecond;
			if(unittype == 131)
				return UnitTypeId.Centipoises;
			if(unittype == 132)
				return UnitTypeId.FeetPerSecond;
			if(unittype == 133)
				return UnitTypeId.KipsPerSquareInch;
			if(unittype == 134)
				return UnitTypeId.KilonewtonsPerCubicMeter;
			if(unittype == 135)
				return UnitTypeId.PoundsForcePerCubicFoot;
			if(unittype == 136)
				return UnitTypeId.KipsPerCubicInch;
			if(unittype == 137)
				return UnitTypeId.InverseDegreesFahrenheit;
			if(unittype == 138)
				return UnitTypeId.InverseDegreesCelsius;
			if(unittype == 139)
				return UnitTypeId.NewtonMetersPerMeter;
			if(unittype == 140)
				return UnitTypeId.DekanewtonsPerSquareMeter;
			if(unittype == 141)
				return UnitTypeId.KilonewtonsPerMeter;
			if(unittype == 142)
				return UnitTypeId.MeganewtonsPerSquareMeter;
			if(unittype == 143)
				return UnitTypeId.KipFeetPerFoot;
			// There is no branch for 144, so that code falls through to the exception.
			if(unittype == 145)
				return UnitTypeId.TonnesForcePerSquareMeter;
			if(unittype == 146)
				return UnitTypeId.PoundForceFeetPerFoot;
			if(unittype == 147)
				return UnitTypeId.PoundsMassPerFootHour;
			if(unittype == 148)
				return UnitTypeId.KipsPerInch;
			if(unittype == 149)
				return UnitTypeId.KipsPerCubicFoot;
			if(unittype == 150)
				return UnitTypeId.KipFeetPerDegree;
			if(unittype == 151)
				return UnitTypeId.KilonewtonMetersPerDegree;
			if(unittype == 152)
				return UnitTypeId.KipFeetPerDegreePerFoot;
			if(unittype == 153)
				return UnitTypeId.KilonewtonMetersPerDegreePerMeter;
			if(unittype == 154)
				return UnitTypeId.WattsPerSquareMeterKelvin;
			if(unittype == 155)
				return UnitTypeId.BritishThermalUnitsPerHourSquareFootDegreeFahrenheit;
			if(unittype == 156)
				return UnitTypeId.CubicFeetPerMinuteSquareFoot;
			if(unittype == 157)
				return UnitTypeId.LitersPerSecondSquareMeter;
			if(unittype == 158)
				return UnitTypeId.RatioTo10;
			if(unittype == 159)
				return UnitTypeId.RatioTo12;
			if(unittype == 160)
				return UnitTypeId.SlopeDegrees;
			if(unittype == 161)
				return UnitTypeId.RiseDividedBy12Inches;
			if(unittype == 162)
				return UnitTypeId.RiseDividedBy1Foot;
			if(unittype == 163)
				return UnitTypeId.RiseDividedBy1000Millimeters;
			if(unittype == 164)
				return UnitTypeId.WattsPerCubicFoot;
			if(unittype == 165)
				return UnitTypeId.WattsPerCubicMeter;
			if(unittype == 166)
				return UnitTypeId.BritishThermalUnitsPerHourSquareFoot;
			if(unittype == 167)
				return UnitTypeId.BritishThermalUnitsPerHourCubicFoot;
			if(unittype == 168)
				return UnitTypeId.TonsOfRefrigeration;
			if(unittype == 169)
				return UnitTypeId.CubicFeetPerMinuteCubicFoot;
			if(unittype == 170)
				return UnitTypeId.LitersPerSecondCubicMeter;
			if(unittype == 171)
				return UnitTypeId.CubicFeetPerMinuteTonOfRefrigeration;
			if(unittype == 172)
				return UnitTypeId.LitersPerSecondKilowatt;
			if(unittype == 173)
				return UnitTypeId.SquareFeetPerTonOfRefrigeration;
			if(unittype == 174)
				return UnitTypeId.SquareMetersPerKilowatt;
			if(unittype == 175)
				return UnitTypeId.Currency;
			if(unittype == 176)
				return UnitTypeId.LumensPerWatt;
			if(unittype == 177)
				return UnitTypeId.SquareFeetPer1000BritishThermalUnitsPerHour;
			if(unittype == 178)
				return UnitTypeId.KilonewtonsPerSquareCentimeter;
			if(unittype == 179)
				return UnitTypeId.NewtonsPerSquareMillimeter;
			if(unittype == 180)
				return UnitTypeId.KilonewtonsPerSquareMillimeter;
			if(unittype == 181)
				return UnitTypeId.RiseDividedBy120Inches;
			if(unittype == 182)
				return UnitTypeId.OneToRatio;
			if(unittype == 183)
				return UnitTypeId.RiseDividedBy10Feet;
			if(unittype == 184)
				return UnitTypeId.HourSquareFootDegreesFahrenheitPerBritishThermalUnit;
			if(unittype == 185)
				return UnitTypeId.SquareMeterKelvinsPerWatt;
			if(unittype == 186)
				return UnitTypeId.BritishThermalUnitsPerSquareFootDegreeFahrenheit;
			if(unittype == 187)
				return UnitTypeId.JoulesPerKelvin;
			if(unittype == 188)
				return UnitTypeId.KilojoulesPerKelvin;
			if(unittype == 189)
				return UnitTypeId.Kilograms;
			if(unittype == 190)
				return UnitTypeId.Tonnes;
			if(unittype == 191)
				return UnitTypeId.PoundsMass;
			if(unittype == 192)
				return UnitTypeId.MetersPerSecondSquared;
			if(unittype == 193)
				return UnitTypeId.KilometersPerSecondSquared;
			if(unittype == 194)
				return UnitTypeId.InchesPerSecondSquared;
			if(unittype == 195)
				return UnitTypeId.FeetPerSecondSquared;
			if(unittype == 196)
				return UnitTypeId.MilesPerSecondSquared;
			if(unittype == 197)
				return UnitTypeId.FeetToTheFourthPower;
			if(unittype == 198)
				return UnitTypeId.InchesToTheFourthPower;
			if(unittype == 199)
				return UnitTypeId.MillimetersToTheFourthPower;
			if(unittype == 200)
				return UnitTypeId.CentimetersToTheFourthPower;
			if(unittype == 201)
				return UnitTypeId.MetersToTheFourthPower;
			if(unittype == 202)
				return UnitTypeId.FeetToTheSixthPower;
			if(unittype == 203)
				return UnitTypeId.InchesToTheSixthPower;
			if(unittype == 204)
				return UnitTypeId.MillimetersToTheSixthPower;
			if(unittype == 205)
				return UnitTypeId.CentimetersToTheSixthPower;
			if(unittype == 206)
				return UnitTypeId.MetersToTheSixthPower;
			if(unittype == 207)
				return UnitTypeId.SquareFeetPerFoot;
			if(unittype == 208)
				return UnitTypeId.SquareInchesPerFoot;
			if(unittype == 209)
				return UnitTypeId.SquareMillimetersPerMeter;
			if(unittype == 210)
				return UnitTypeId.SquareCentimetersPerMeter;
			if(unittype == 211)
				return UnitTypeId.SquareMetersPerMeter;
			if(unittype == 212)
				return UnitTypeId.KilogramsPerMeter;
			if(unittype == 213)
				return UnitTypeId.PoundsMassPerFoot;
			if(unittype == 214)
				return UnitTypeId.Radians;
			if(unittype == 215)
				return UnitTypeId.Gradians;
			if(unittype == 216)
				return UnitTypeId.RadiansPerSecond;
			if(unittype == 217)
				return UnitTypeId.Milliseconds;
			if(unittype == 218)
				return UnitTypeId.Seconds;
			if(unittype == 219)
				return UnitTypeId.Minutes;
			if(unittype == 220)
				return UnitTypeId.Hours;
			if(unittype == 221)
				return UnitTypeId.KilometersPerHour;
			if(unittype == 222)
				return UnitTypeId.MilesPerHour;
			if(unittype == 223)
				return UnitTypeId.Kilojoules;
			if(unittype == 224)
				return UnitTypeId.KilogramsPerSquareMeter;
			if(unittype == 225)
				return UnitTypeId.PoundsMassPerSquareFoot;
			if(unittype == 226)
				return UnitTypeId.WattsPerMeterKelvin;
			if(unittype == 227)
				return UnitTypeId.JoulesPerGramDegreeCelsius;
			if(unittype == 228)
				return UnitTypeId.JoulesPerGram;
			if(unittype == 229)
				return UnitTypeId.NanogramsPerPascalSecondSquareMeter;
			if(unittype == 230)
				return UnitTypeId.OhmMeters;
			if(unittype == 231)
				return UnitTypeId.BritishThermalUnitsPerHourFootDegreeFahrenheit;
			if(unittype == 232)
				return UnitTypeId.BritishThermalUnitsPerPoundDegreeFahrenheit;
			if(unittype == 233)
				return UnitTypeId.BritishThermalUnitsPerPound;
			if(unittype == 234)
				return UnitTypeId.GrainsPerHourSquareFootInchMercury;
			if(unittype == 235)
				return UnitTypeId.PerMille;
			if(unittype == 236)
				return UnitTypeId.Decimeters;
			if(unittype == 237)
				return UnitTypeId.JoulesPerKilogramDegreeCelsius;
			if(unittype == 238)
				return UnitTypeId.MicrometersPerMeterDegreeCelsius;
			if(unittype == 239)
				return UnitTypeId.MicroinchesPerInchDegreeFahrenheit;
			if(unittype == 240)
				return UnitTypeId.UsTonnesMass;
			if(unittype == 241)
				return UnitTypeId.UsTonnesForce;
			if(unittype == 242)
				return UnitTypeId.LitersPerMinute;
			if(unittype == 243)
				return UnitTypeId.FahrenheitInterval;
			if(unittype == 244)
				return UnitTypeId.CelsiusInterval;
			if(unittype == 245)
				return UnitTypeId.KelvinInterval;
			if(unittype == 246)
				return UnitTypeId.RankineInterval;
			if(unittype == 247)
				return UnitTypeId.StationingMeters;
			if(unittype == 248)
				return UnitTypeId.StationingFeet;
			if(unittype == 249)
				return UnitTypeId.CubicFeetPerHour;
			if(unittype == 250)
				return UnitTypeId.LitersPerHour;
			if(unittype == 251)
				return UnitTypeId.RatioTo1;

			// Reached for 16, 108, 144 and anything above 251; the message carries the code, for
			// example "Unknown unit:300".
			throw new ArgumentException("Unknown unit:" + unittype);
		}

		/// <summary>
		/// Backing field for the lazy property below; it stays null until a definition actually has
		/// to be added, which is how Dispose knows whether anything needs releasing.
		/// </summary>
		private ParameterImporter paramImporter = null;
		private ParameterImporter ParameterImporter
		{
			get
			{
				if (paramImporter == null)
				{
					// The importer is created on first access from the application passed to the
					// constructor. An ImportCommon that never adds a definition therefore never
					// constructs one.
					paramImporter = new ParameterImporter(uiApp, null);
				}
				return paramImporter;
			}
		}

		/// <summary>
		/// Set once in the constructor and only read when the importer is created; this class does
		/// not dispose it.
		/// </summary>
		private UIApplication uiApp;

		public ImportCommon(UIApplication uiApp)
		{
			this.uiApp = uiApp;
		}

		/// <summary>
		/// For every property in every set, finds the element's parameter by the property's GUID,
		/// adding a definition when it is missing. It then writes the property value if the
		/// parameter is writable. All changes happen inside one transaction on targetDoc.
		/// </summary>
		public void ImportPsetProperties(Autodesk.Revit.DB.Document targetDoc, Element importedElement, SolveriaPropertySets psets, bool isInstance)
		{
			// Passed unchanged to AddDefinitionToProject for every definition this method creates.
			int paramType = 1;
			// Every definition created here is placed in the PG_DATA parameter group.
			BuiltInParameterGroup paramGroup = BuiltInParameterGroup.PG_DATA;
			// Revit only allows document changes inside an open transaction. A single transaction
			// covers all property sets, so the whole import commits or fails as one unit.
			using(Transaction t = new Transaction(targetDoc))
			{
				t.Start("SolveRia - Adding Pset Properties");
				foreach(SolveriaPropertySet pset in psets)
				{
					foreach(SolveriaXMLProperty p in pset)
					{
						// Matching is by GUID only, not by name. If p.Guid is not a valid GUID
						// string, the Guid constructor throws FormatException and the transaction
						// is never committed.
						Parameter param = importedElement.get_Parameter(new Guid(p.Guid));
						if(param == null)
						{
							string paramName = p.Name;
							if(!p.Name.StartsWith(" "))
								paramName = ' ' + paramName;
							// A null description is replaced by an empty string before it is
							// handed to AddDefinitionToProject.
							string description = p.Description;
							if(p.Description == null)
								description = string.Empty;
							
							// Passes the element's category, the property's name, GUID and
							// description, and isInstance, together with the fixed type and group
							// chosen above. How the definition is bound is decided inside
							// ParameterImporter.
							ParameterImporter.AddDefinitionToProject(targetDoc, importedElement.Category, p.Name, p.Guid, description, paramType, isInstance, paramGroup, false);
							// The parameter is read again after the definition is added. If it is
							// still null, the property is skipped without an error and the loop
							// moves on.
							param = importedElement.get_Parameter(new Guid(p.Guid));
						}
						if(param != null)
						{
							// Read-only parameters keep their current value; only writable ones
							// are set.
							if(param != null && !param.IsReadOnly)
							{
								// The value gets a leading space unless it already has one.
								// p.Value must not be null, because StartsWith is called on it
								// directly.
								string value = p.Value;
								if(!p.Value.StartsWith(" "))
									value = ' ' + value;
								// The -2 is negative, so for double parameters SetParamValue
								// stores the parsed number as is, with no unit conversion.
								SetParamValue(param, value, -2);
							}
						}

					}
				}
				// Commit runs only after every property has been processed. An exception from any
				// property leaves it unreached, so none of this call's additions or values are
				// committed.
				t.Commit();
			}
		}
		
		/// <summary>
		/// Converts the text value to whatever the parameter stores and sets it. For doubles, units
		/// selects the source unit: a negative code means the number is written raw. Conversion
		/// failures surface as exceptions from the Convert calls.
		/// </summary>
		private void SetParamValue(Autodesk.Revit.DB.Parameter rvtParam, string value, int units)
		{
			StorageType stype = rvtParam.StorageType;
			switch(stype)
			{
				case StorageType.Double:
					// GetForgeUnits runs for every double before the sign is checked. A
					// non-negative code with no mapping, such as 16, therefore throws even though
					// the raw branch would not use the unit.
					ForgeTypeId tUnits = GetForgeUnits(units);
					// With a negative code, " 3,5" becomes " 3.5" and parses as 3.5 in the
					// invariant culture, ignoring the leading space. That is stored directly. With
					// code 2 (millimetres), "1000" is converted to Revit's internal length unit,
					// feet, giving about 3.2808. Because every comma becomes a point, "1,234.5"
					// turns into "1.234.5" and fails with FormatException.
					if(units < 0)
						rvtParam.Set(System.Convert.ToDouble(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture));
					else
						rvtParam.Set(UnitUtils.ConvertToInternalUnits(System.Convert.ToDouble(value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture), tUnits));
					break;
				// The text is stored exactly as passed, including the leading space that
				// ImportPsetProperties adds.
				case StorageType.String:
					rvtParam.Set(value);
					break;
				case StorageType.Integer:
					// This parse uses the current culture. A leading space is accepted, but a
					// fractional value such as "2.5" throws FormatException.
					rvtParam.Set(System.Convert.ToInt32(value));
					break;
				case StorageType.ElementId:
					// The text is read as an integer and wrapped as an element id; no check is
					// made that an element with that id exists.
					rvtParam.Set(new ElementId(System.Convert.ToInt32(value)));
					break;
				// Parameters without a typed storage fall back to a string set.
				case StorageType.None:
					rvtParam.Set(value);
					break;
				// Any storage type not listed above also receives the raw string.
				default:
					rvtParam.Set(value);
					break;
			}
			
		}

		
		/// <summary>
		/// Releases the importer only if the lazy property ever created it; the UI application is
		/// left untouched.
		/// </summary>
		public void Dispose()
		{
			if(paramImporter != null) {
				paramImporter.Dispose(); 
			}
		}
	}
}
