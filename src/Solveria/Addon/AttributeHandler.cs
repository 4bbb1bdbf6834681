/*
 * Answers attribute reads and writes against the active Revit document by wrapping each base-class
 * entry point in a RevitEvent callback. Each callback first stores the supplied UIApplication in
 * App and then lets the base implementation run. The same instance is returned as its material,
 * object, sandwich and story handler, so the Get, Set and List members below all reach the
 * document through that App value. Listing methods turn element ids into strings. The info methods
 * look up one element and copy its name, manufacturer, description and kind-specific data into the
 * passed structure, reading or writing user data through UserDataStorage.
 */
using Autodesk.Revit.DB;

using MelroBex;
using MelroBex.Handlers;
using MelroBex.Handlers.Attribute;
using MelroBex.UserData;
using System;
using System.Collections.Generic;
using System.Linq;
using Solveria.Common;

namespace Solveria.Addon
{
	public class AttributeHandler : MelroBex.Handlers.Attribute.AttributeHandler, IBuildingMaterialHandler, IObjectHandler, ISandwichHandler, IStoryHandler
	{
		/// <summary>
		/// Assigned at the start of every wrapped callback; the handler members below dereference
		/// it directly, so calling them before any wrapper has run throws a NullReferenceException.
		/// </summary>
		public Autodesk.Revit.UI.UIApplication App { get; set; }

		public AttributeHandler() : base()
		{
		}

		/// <summary>
		/// A lambda cannot write to the method's out parameter, so the base result is returned from
		/// the callback and reaches aTarget through Raise's own out parameter.
		/// </summary>
		public override void HandleAttribute(AttributeType attributeType, string attributeId, AttributeProperty properties, out Newtonsoft.Json.Linq.JObject aTarget)
			=> Common.RevitEvent.Raise((app) =>
			{
				this.App = app;
				Newtonsoft.Json.Linq.JObject target;
				base.HandleAttribute(attributeType, attributeId, properties, out target);

				return target;
			}, out aTarget);

		public override void HandleAttributes(AttributeType attributeType, AttributeProperty properties, out Newtonsoft.Json.Linq.JObject aTarget)
			=> Common.RevitEvent.Raise((app) =>
			{
				this.App = app;
				Newtonsoft.Json.Linq.JObject target;
				base.HandleAttributes(attributeType, properties, out target);

				return target;
			}, out aTarget);

		public override void HandleSetAttribute(AttributeType type, string attributeId, Newtonsoft.Json.Linq.JObject aData)
			=> Common.RevitEvent.RaiseSync((app) =>
			{
				this.App = app;
				base.HandleSetAttribute(type, attributeId, aData);
			});

		public override void GetAttributeUserData(AttributeType type, string attributeId, ref SolveriaUserData userData)
		{
			// A lambda cannot capture a ref parameter, so the value is copied into a local, passed
			// by ref inside the callback and copied back afterwards; userData sees only the
			// changes made by the time RaiseSync returns.
			var input = userData;
			Common.RevitEvent.RaiseSync((app) =>
			{
				this.App = app;
				base.GetAttributeUserData(type, attributeId, ref input);
			});
			userData = input;
		}

		public override void SetAttributeUserData(AttributeType type, string attributeId, SolveriaUserData userData)
			=> Common.RevitEvent.RaiseSync((app) =>
			{
				this.App = app;
				base.SetAttributeUserData(type, attributeId, userData);
			});

		public override IBuildingMaterialHandler GetBuildingMaterialHandler() => this;
		public override IObjectHandler GetObjectHandler() => this;
		public override ISandwichHandler GetSandwichHandler() => this;
		public override IStoryHandler GetStoryHandler() => this;

		public void GetBuildingMaterialInfo(ref BuildingMaterialInfo info)
		{
			// GetElement gives null when no element has that id, and the as-cast gives null when
			// the element is not a Material; both cases raise a plain Exception.
			using (var material = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Material)
			{
				if (material is null)
					throw new Exception(); //element not found

				info.Name = material.Name;
				// attributes and userData are each optional; when one is null, that part is
				// skipped and stays null.
				if (info.attributes != null)
				{
					info.attributes.Manufacturer = material.BT_GetManufacturer();
					info.attributes.Description = material.BT_GetDescription();
				}

				if (info.userData != null)
				{
					var handler = new UserDataStorage(this.App.ActiveUIDocument.Document);
					info.userData.Set(handler.ReadData(material));
				}
			}
		}

		public IEnumerable<string> ListBuildingMaterials()
		{
			// Because this is an iterator, App is read and the collector is built only when
			// enumeration starts, and the collector is disposed when enumeration ends or the
			// enumerator is disposed.
			using (var col = new FilteredElementCollector(this.App.ActiveUIDocument.Document))
			{
				var collectorIds = col.WhereElementIsNotElementType()
					.OfClass(typeof(Material))
					.ToElementIds()
					.Where(x => x != ElementId.InvalidElementId);

				foreach (var id in collectorIds)
				{
					yield return id.ToString();
				}
			}
		}

		public void GetObjectInfo(ref ObjectInfo info)
		{
			using (var family = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Family)
			{
				if (family is null)
					throw new Exception(); //element not found

				info.Name = family.Name;
				if (info.attributes != null)
				{
					info.attributes.Manufacturer = family.BT_GetManufacturer();
					info.attributes.Description = family.BT_GetDescription();

					// The family's category id is compared with built-in category values: doors,
					// windows and structural framing each get their own ObjectType, and any other
					// category falls back to Generic.
					var objectType = family.FamilyCategory.Id.IntegerValue;
					if (objectType == (int)BuiltInCategory.OST_Doors)
					{
						info.attributes.ObjectType = MelroBex.Handlers.Attribute.ObjectType.Door;
					}
					else if (objectType == (int)BuiltInCategory.OST_Windows)
					{
						info.attributes.ObjectType = MelroBex.Handlers.Attribute.ObjectType.Window;
					}
					else if (objectType == (int)BuiltInCategory.OST_StructuralFraming)
					{
						info.attributes.ObjectType = MelroBex.Handlers.Attribute.ObjectType.StructuralFraming;
					}
					else
					{
						info.attributes.ObjectType = MelroBex.Handlers.Attribute.ObjectType.Generic;
					}

					// One name per type in the family is appended, so any entries already in
					// Symbols stay in front.
					foreach (var typeId in family.GetFamilySymbolIds())
					{
						var type = this.App.ActiveUIDocument.Document.GetElement(typeId) as FamilySymbol;
						info.attributes.Symbols.Add(type.Name);
					}
				}

				if (info.userData != null)
				{
					var handler = new UserDataStorage(this.App.ActiveUIDocument.Document);
					info.userData.Set(handler.ReadData(family));
				}
			}
		}

		public IEnumerable<string> ListObjects()
		{
			using (var col = new FilteredElementCollector(this.App.ActiveUIDocument.Document))
			{
				var collectorIds = col.WhereElementIsNotElementType()
					.OfClass(typeof(Family))
					.ToElementIds()
					.Where(x => x != ElementId.InvalidElementId);

				foreach (var id in collectorIds)
				{
					yield return id.ToString();
				}
			}
		}

		public void GetSandwichInfo(ref SandwichInfo info)
		{
			using (var skladba = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as HostObjAttributes)
			{
				if (skladba is null)
					throw new Exception(); //element not found

				info.Name = skladba.Name;
				if (info.attributes != null)
				{
					info.attributes.Manufacturer = skladba.BT_GetManufacturer();
					info.attributes.Description = skladba.BT_GetDescription();

					if (info.attributes.Layers == null)
						info.attributes.Layers = new List<SandwichLayer>();

					using (var structure = skladba.GetCompoundStructure())
					{
						// Existing Layers are kept and new ones are appended after them; a type
						// whose GetCompoundStructure returns null adds nothing.
						if (structure != null)
						{
							var layers = structure.GetLayers();
							var firstCore = structure.GetFirstCoreLayerIndex();
							var lastCore = structure.GetLastCoreLayerIndex();

							// layerIndex follows the order of GetLayers so it can be tested
							// against the core index range. For example, with five layers and core
							// indices 1 to 3, layers 1 to 3 get IsLoadBearing and layers 0 and 4
							// do not, while an insulation layer at index 2 gets IsLoadBearing |
							// IsInsulation.
							var layerIndex = 0;
							foreach (var layer in layers)
							{
								info.attributes.Layers.Add(new SandwichLayer
								{
									BuildingMaterial = layer.MaterialId.ToString(),
									Thickness = layer.BT_WidthInMeters(),
									Flags = (layerIndex >= firstCore && layerIndex <= lastCore ? LayerFlags.IsLoadBearing : LayerFlags.None)
																							  | (layer.Function == MaterialFunctionAssignment.Insulation ? LayerFlags.IsInsulation : LayerFlags.None)
								});

								layerIndex++;
							}
						}
					}
				}

				if (info.userData != null)
				{
					var handler = new UserDataStorage(this.App.ActiveUIDocument.Document);
					info.userData.Set(handler.ReadData(skladba));
				}
			}
		}

		public IEnumerable<string> ListSandwiches()
		{
			using (var col = new FilteredElementCollector(this.App.ActiveUIDocument.Document))
			{
				var typeList = new List<Type>();
				typeList.Add(typeof(WallType));
				typeList.Add(typeof(RoofType));
				typeList.Add(typeof(CeilingType));
				typeList.Add(typeof(FloorType));

				using (var filter = new ElementMulticlassFilter(typeList))
				{
					// Unlike materials and families, sandwiches are listed as type elements: only
					// types that are a WallType, RoofType, CeilingType or FloorType are kept.
					var collectorIds = col.WhereElementIsElementType()
						.WherePasses(filter)
						.ToElementIds()
						.Where(x => x != ElementId.InvalidElementId);

					foreach (var id in collectorIds)
					{
						yield return id.ToString();
					}
				}
			}
		}

		public void SetBuildingMaterialInfo(BuildingMaterialInfo info)
		{
			using (var material = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Material)
			{
				if (material is null)
					throw new Exception(); //element not found

				if (info.userData != null)
				{
					var doc = this.App.ActiveUIDocument.Document;
					var handler = new UserDataStorage(doc);
					// The whole user data string is written first. Property sets are imported only
					// when GetPropertySets returns at least one, and this call passes true as the
					// last argument, where the sandwich version passes false.
					handler.WriteData(material, info.userData.ToString());

					var psets = info.userData.GetPropertySets();
					if (psets != null && psets.Count() > 0)
					{
						using (var importCommon = new ImportCommon(this.App))
						{
							importCommon.ImportPsetProperties(doc, material, psets, true);
						}
					}
				}
			}
		}

		public void SetObjectInfo(ObjectInfo info)
		{
			using (var family = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Family)
			{
				if (family is null)
					throw new Exception(); //element not found

				if (info.userData != null)
				{
					var doc = this.App.ActiveUIDocument.Document;
					var handler = new UserDataStorage(doc);
					handler.WriteData(family, info.userData.ToString());
				}
			}
		}

		public void SetSandwichInfo(SandwichInfo info)
		{
			using (var skladba = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as HostObjAttributes)
			{
				if (skladba is null)
					throw new Exception(); //element not found

				if (info.userData != null)
				{
					var doc = this.App.ActiveUIDocument.Document;
					var handler = new UserDataStorage(doc);
					handler.WriteData(skladba, info.userData.ToString());

					var psets = info.userData.GetPropertySets();
					if (psets != null && psets.Count() > 0)
					{
						using (var importCommon = new ImportCommon(this.App))
						{
							importCommon.ImportPsetProperties(doc, skladba, psets, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Explicit implementation, so it is reachable only through an IStoryHandler reference,
		/// such as the one GetStoryHandler returns.
		/// </summary>
		void IStoryHandler.GetStoryInfo(ref StoryInfo info)
		{
			using (var level = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Level)
			{
				if (level is null)
					throw new Exception(); //element not found

				info.Name = level.Name;
				info.Height = level.BT_LevelHeight();
				// Level is the elevation relative to the project origin, converted to metres.
				info.Level = Utils.ConvertToMeters(level.ProjectElevation);
			}
		}

		IEnumerable<string> IStoryHandler.ListStories()
		{
			using (var col = new FilteredElementCollector(this.App.ActiveUIDocument.Document))
			{
				// Levels are listed without the InvalidElementId filter and the element-type
				// restriction used by the other listings.
				var collectorIds = col.OfClass(typeof(Level))
					.ToElementIds();

				foreach (var id in collectorIds)
				{
					yield return id.ToString();
				}
			}
		}

		public void SetStoryInfo(StoryInfo info)
		{
			// Stories are read-only through this handler; any write request throws.
			throw new NotSupportedException();
		}
	}
}
