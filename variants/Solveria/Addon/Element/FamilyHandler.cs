/*
 * Creates, reads, lists and deletes Revit family instances for an external object model.
 * SetObjectInfo runs once per object in a batch: the first call resets the per-batch state, and
 * the last call closes the cached family documents and the progress form. Objects named
 * "ETICS_anchor" are built on the fly. A template family document is drawn with a labelled
 * extrusion, loaded into the project under a unique name and placed. Any other object places a
 * type of a family already in the project, on a host element when one can be resolved.
 * GetObjectInfo reads placement, attributes and quantities back out of an instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Solveria.Common;
using MelroBex.SolveriaGeometry;
using MelroBex.Handlers;
using MelroBex.Handlers.Element;
using MelroBex.Handlers.Element.Definitions;
using CurveArray = Autodesk.Revit.DB.CurveArray;
using CurveArrArray = Autodesk.Revit.DB.CurveArrArray;
using DetailsType = MelroBex.Handlers.DetailsType;
using FamilyInstance = Autodesk.Revit.DB.FamilyInstance;
using Plane = Autodesk.Revit.DB.Plane;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace Solveria.Addon.Element
{
	internal class FamilyHandler : BaseTypeHandler, IObjectHandler
	{
		private const double EXTRUSION = 2.6246719160105E-03;
		private const int    MAX_LOAD_COLOURS = 11;
		private const string RFT_EXT = ".rft";
		private const int    WIND_LOAD_DIGITS = 3;
		private const string ETICS_CATEGORY = "ETICS_kotveni";
		private const string ETICS_CATEGORY_TAG = "ETICS_kotveni_popiska";

		/// <summary>
		/// Template family documents keyed by template path, opened once per batch and reused for
		/// every object that uses that template; closed without saving on the last call of the
		/// batch.
		/// </summary>
		private readonly Dictionary<string, OpenedDocument> workingFamilies = new Dictionary<string, OpenedDocument>();

		public FamilyHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler)
		{
		}

		/// <summary>
		/// Ids that match no family instance are ignored. No transaction is started here, so the
		/// deletion relies on one already being open.
		/// </summary>
		public void DeleteObjects(IEnumerable<string> ids)
		{
			ICollection<ElementId> toDelete = new List<ElementId>();
			using (var col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
			{
				var families = col.OfClass(typeof(FamilyInstance)).Where(
					x => ids.Contains(x.Id.ToString()));

				foreach (var elem in families)
				{
					toDelete.Add(elem.Id);
				}
			}

			baseHandler.App.ActiveUIDocument.Document.Delete(toDelete);
		}

		public void GetObjectInfo(DetailsType details, ref TObjectInfo info)
		{
			// Placement position comes from a point location, else from the curve's start point,
			// else from the origin. Both ratios take the single uniform scale of the instance
			// transform.
			var instance = baseHandler.App.ActiveUIDocument.Document.GetElement(info.Header.Id.ElementId()) as FamilyInstance;

			DumpElementsCommon(details, instance, info);

			if (details.HasFlag(DetailsType.METHOD))
			{
				info.Placement.FixedAngle = false;
				info.Placement.Offset = new Point3D();
				info.Placement.Reflected = instance.FacingFlipped;
				info.Placement.XRatio = instance.GetTransform().Scale;
				info.Placement.YRatio = instance.GetTransform().Scale;
				info.Placement.Angle = instance.FacingOrientation.AngleOnPlaneTo(XYZ.BasisZ, XYZ.BasisX);
				if (instance.Location is LocationPoint location)
				{
					info.Placement.Position = location.Point.ToMetricPoint3D();
				}
				else if (instance.Location is LocationCurve curve)
				{
					info.Placement.Position = curve.Curve.GetEndPoint(0).ToMetricPoint3D();
				}
				else
				{
					info.Placement.Position = new Point3D();
				}
			}

			if (details.HasFlag(DetailsType.ATTR))
			{
				info.Attributes.LineType = 0;
				info.Attributes.Pen = 0;
				info.Attributes.MaterialId = instance.StructuralMaterialId.ToString();
				info.Attributes.ObjectDocument = instance.Symbol.FamilyName;
				info.Attributes.ObjectTypeId = instance.Symbol.Name;
				info.Attributes.ObjectId = instance.Symbol.Id.ToString();
				info.Attributes.Placeable = true;
				info.Attributes.Template = false;
				info.Attributes.MissingDef = false;

				DumpParameters(instance.Parameters, info.Attributes.ObjectParameters);
			}

			if (details.HasFlag(DetailsType.MEASURE))
			{
				info.Quantities.Volume = instance.BT_NetVolume();
				info.Quantities.Surface = instance.BT_NetArea();
			}
		}

		/// <summary>
		/// The collector is disposed only when the caller finishes or abandons the enumeration,
		/// since the ids are yielded lazily.
		/// </summary>
		public IEnumerable<string> ListObjects()
		{
			using (var col = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
			{
				var collectorIds = col.OfClass(typeof(FamilyInstance)).ToElementIds();

				foreach (var id in collectorIds)
				{
					yield return id.ToString();
				}
			}
		}

		/// <summary>
		/// The first request for a template creates a new family document from it; later requests
		/// in the same batch return the cached one. Its earlier geometry is then cleared by
		/// DeleteCreatedElements.
		/// </summary>
		private OpenedDocument GetFamilyDocument(string family)
		{
			if (workingFamilies.TryGetValue(family, out var doc))
			{
				return doc;
			}

			var app = baseHandler.App.Application;
			var newDoc = new OpenedDocument();

			newDoc.Document = app.NewFamilyDocument(family);
			workingFamilies.Add(family, newDoc);
			return newDoc;
		}

		/// <summary>
		/// Returns the new instance id as a string, or "" when no instance was created or an error
		/// was shown in a message box. Must be called with a first-in-batch detail before any other
		/// call, because listOfLoads and progress are only created there.
		/// </summary>
		public string SetObjectInfo(DetailsType details, TObjectInfo info)
		{
			var ret = "";
			var param = info.Attributes.ObjectParameters.GetParameterDictionary();
			var lang = GetLang(param);
			var docPath = GetFamilyPath(info.Attributes.ObjectDocument, param, lang);

			if (details.IsFirstInBatch())
			{
				listOfLoads = new List<double>();
				workingFamilies.Clear();
				progress = new ProgressForm(" {0}%", details.GetBatchCount(), "SolveRia Tools", true);
				progress.Show();
			}

			if (!info.Header.Id)
			{
				var doc = baseHandler.App.ActiveUIDocument.Document;

				try
				{
					if (docPath != null)
					{
						var target = GetFamilyDocument(docPath);

						var d = target.Document;

						FamilyItemFactory familyCreator = d.FamilyCreate;
						using (var trans = new Transaction(d))
						{
							trans.Start("Create element");
							var failOpt = trans.GetFailureHandlingOptions();
							failOpt.SetFailuresPreprocessor(new MyFailureHandler());
							trans.SetFailureHandlingOptions(failOpt);

							target.DeleteCreatedElements();

							var objCurves = GetObjectCurves(param);
							var normal = GetNormal(param);

							// The normal is turned by minus the placement angle about Z, then by
							// -90° about X. Example: the default (0,0,1) stays (0,0,1) after the Z
							// turn and becomes (0,1,0) after the X turn. The plane then has X and
							// Y as its basis, i.e. the XY plane.
							var rotTrans = Transform.CreateRotation(XYZ.BasisZ, -info.Placement.Angle);
							normal = rotTrans.OfVector(normal);
							rotTrans = Transform.CreateRotation(XYZ.BasisX, -90.0 / 180.0 * Math.PI);
							normal = rotTrans.OfVector(normal);
							var plane = Plane.CreateByOriginAndBasis(new XYZ(), new XYZ(1, 0, 0), normal);

							var sketchPlane = SketchPlane.Create(d, plane);
							ElementId matId = null;
							// Anchor variant: the text shows the anchor count and name, and the
							// material is looked up as ETICS_<count>. The count goes through
							// int.Parse, so a missing nAnchorAmount (empty digits) throws and the
							// outer catch reports it.
							if (param.TryGetValue("stAnchor", out var name))
							{
								var digits = "";
								if (param.TryGetValue("nAnchorAmount", out var val))
								{
									digits = val.ToString();
								}

								target.CreatedElementsIds.Add(CreateModelText(string.Format(GetAnchorText(lang), digits, name.StringValue), familyCreator, sketchPlane, d));
								matId = Utils.FindElementIdByName<Material>(d, $"ETICS_{digits}");
								var param1 = d.FamilyManager.get_Parameter(GetAnchorPcsParamName(lang));
								d.FamilyManager.Set(param1, int.Parse(digits));
								param1 = d.FamilyManager.get_Parameter(GetAnchorParamName(lang));
								d.FamilyManager.Set(param1, name.ToString());
							}
							else
							{
								var pushLoad = 0.0;
								if (param.TryGetValue("iWindLoadPush", out var load))
								{
									pushLoad = load.RealValue;
								}

								var pullLoad = 0.0;
								if (param.TryGetValue("iWindLoadPull", out var loadPull))
								{
									pullLoad = loadPull.RealValue;
								}

								// Wind-load variant: each distinct pull load in the batch, rounded
								// to three digits, gets the next colour slot. Example: pull loads
								// 0.5, 0.7, 0.5 give LOAD_01, LOAD_02, LOAD_01. The twelfth and
								// later distinct values all share LOAD_11.
								var rRound = Math.Round(pullLoad, WIND_LOAD_DIGITS);
								if (!listOfLoads.Contains(rRound))
									listOfLoads.Add(rRound);

								target.CreatedElementsIds.Add(CreateModelText(string.Format(" {0} kN/m²\n-{1} kN/m²", Math.Round(pullLoad, WIND_LOAD_DIGITS), Math.Round(pushLoad, WIND_LOAD_DIGITS)), familyCreator, sketchPlane, d));
								var idx = Math.Min(MAX_LOAD_COLOURS, listOfLoads.IndexOf(rRound) + 1);
								matId = Utils.FindElementIdByName<Material>(d, $"LOAD_{idx:00}");
							}

							// The start and end offsets are equal and opposite, so the solid
							// straddles the sketch plane symmetrically.
							var ext = familyCreator.NewExtrusion(true, objCurves, sketchPlane, EXTRUSION);
							ext.StartOffset = -0.00131233595800525;
							ext.EndOffset = 0.00131233595800525;
							ext.Subcategory = d.Settings.Categories[BuiltInCategory.OST_GenericModel].SubCategories[ETICS_CATEGORY];
							target.CreatedElementsIds.Add(ext.Id);
							if (matId != null)
								ext.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).Set(matId);
							else
							{
								// Throwing before Commit leaves the transaction uncommitted, so
								// the family document edits of this object are rolled back when it
								// is disposed.
								throw new Exception("Material not found");
							}
							trans.Commit();
						}

						// Each object loads the edited template as a separate family, so the next
						// line gives it a unique name.
						var fam = d.LoadFamily(doc);

						try
						{
							using (var trans = new Transaction(doc))
							{
								trans.Start("Place family instance");
								// Example: a path ending in "\BT_LOAD.rft" becomes
								// "BT_LOAD_<guid>" once the extension is replaced and the folder
								// part is cut off.
								var name = docPath.Replace(RFT_EXT, $"_{Guid.NewGuid()}");
								name = name.Substring(name.LastIndexOf('\\') + 1);
								fam.Name = name;
								var firstId = fam.GetFamilySymbolIds().FirstOrDefault();
								var symbols = fam.GetFamilySymbolIds();
								if (firstId != null && firstId != ElementId.InvalidElementId)
								{
									var firstType = doc.GetElement(firstId) as FamilySymbol;

									if (!firstType.IsActive)
										firstType.Activate();

									firstType.Name = name;

									var fam_data = new FamilyInstanceCreationData(info.Placement.Position.ToInternalXYZ(),
										firstType, StructuralType.NonStructural);
									fam_data.Axis = Line.CreateBound(info.Placement.Position.ToInternalXYZ(),
										info.Placement.Position.ToInternalXYZ() + new XYZ(0, 0, 1));
									fam_data.RotateAngle = info.Placement.Angle;

									var famList = new List<FamilyInstanceCreationData>();
									famList.Add(fam_data);

									var newInstances = doc.Create.NewFamilyInstances2(famList);

									var fInstance = doc.GetElement(newInstances.First()) as FamilyInstance;
									var area = fInstance.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();
									// The computed host area is copied to the type's localized
									// area parameter only when positive; a type without that
									// parameter is skipped.
									if (area > 0)
									{
										var parameter = fInstance.Symbol.LookupParameter(GetAreaParamName(lang));
										parameter?.Set(area);
									}

									ret = fInstance.Id.ToString();
								}

								trans.Commit();
							}
						}
						catch (Exception ex2)
						{
							// On failure the just-loaded family is removed if possible, so a
							// failed placement leaves no orphan family. The original exception is
							// passed on to the outer handler.
							try
							{
								doc.Delete(fam.Id);
							}
							catch (Exception)
							{
							}

							throw ex2;
						}
					}
					else
					{
						var id = info.Header.Id ? info.Header.Id.ToInt() : 0;
						// Matches by id or by the family name in ObjectDocument, taking the first
						// family that satisfies either.
						var fam = new FilteredElementCollector(doc)
							.OfClass(typeof(Family))
							.OfType<Family>()
							.FirstOrDefault(f => f.Id.IntegerValue == id || f.Name.Equals(info.Attributes.ObjectDocument));
						if (fam == null)
						{
							throw new ArgumentException("Family \"" + info.Attributes.ObjectDocument + "\" not found");
						}

						// With no type id given, the first symbol of the family is used; otherwise
						// the symbol name must match exactly.
						var type = fam.GetFamilySymbolIds()
							.Select(symId => doc.GetElement(symId)).OfType<FamilySymbol>()
							.FirstOrDefault(symbol => !info.Attributes.ObjectTypeId || symbol.Name.Equals((string)info.Attributes.ObjectTypeId));
						if (type == null)
						{
							throw new ArgumentException("Family symbol \"" + (string)info.Attributes.ObjectTypeId + "\" not found");
						}

						using (var trans = new Transaction(doc))
						{
							trans.Start("Place family instance");
							if (!type.IsActive)
								type.Activate();
							var level = doc.GetElement(new ElementId(info.Header.FloorIndex)) as Level;

							FamilyInstanceCreationData fam_data;
							try
							{
								// Walks from the given element up through instance and opening
								// hosts until a HostObject is reached. A missing host_element
								// parameter, an unparsable id, a null host or any other element
								// type throws. The catch then places the instance on the level
								// alone.
								var hostId = new ElementId(int.Parse(param["host_element"].ToString()));

								//find correct host
								var host = doc.GetElement(hostId);
								while (!(host is HostObject))
								{
									if (host is FamilyInstance inst)
									{
										host = inst.Host;
									}
									else if (host is Opening opening)
									{
										host = opening.Host;
									}
									else
									{
										throw new Exception("Could not find the host element");
									}
								}

								fam_data = new FamilyInstanceCreationData(info.Placement.Position.ToInternalXYZ(), type,
									host, level,
									StructuralType.NonStructural);
							}
							catch (Exception)
							{
								fam_data = new FamilyInstanceCreationData(info.Placement.Position.ToInternalXYZ(), type,
									level,
									StructuralType.NonStructural);
							}

							fam_data.Axis = Line.CreateBound(info.Placement.Position.ToInternalXYZ(),
								info.Placement.Position.ToInternalXYZ() + new XYZ(0, 0, 1));
							fam_data.RotateAngle = info.Placement.Angle;

							var famList = new List<FamilyInstanceCreationData>{fam_data};

							var newInstances = doc.Create.NewFamilyInstances2(famList);

							var fInstance = doc.GetElement(newInstances.First()) as FamilyInstance;
							if (info.Placement.Reflected)
							{
								fInstance.flipFacing();
							}

							if (info.Placement.XRatio != 1 || info.Placement.YRatio != 1)
							{
								fInstance.GetTransform().ScaleBasis((info.Placement.XRatio + info.Placement.YRatio) / 2);
							}

							// Parameters the instance doesn't have, or that fail to accept the
							// value, are skipped silently. A string value takes precedence over
							// the real value.
							foreach (var p in info.Attributes.ObjectParameters)
							{
								if (p.Name == "host_element")
								{
									continue;
								}

								try
								{
									var param1 = fInstance.ParametersMap[p.Name];
									if (param1 != null)
									{
										if (p.StringValue != null)
											param1.BT_FromString(p.StringValue);
										else
											param1.BT_FromDouble(p.RealValue);
									}
								}
								catch (Exception)
								{
								}
							}

							if (details.HasFlag(DetailsType.HEADER))
							{
								fInstance.BT_SetUserData(info.UserData);
							}

							ret = fInstance.Id.ToString();
							trans.Commit();
						}
					}
				}
				catch (Exception ex)
				{
					System.Windows.Forms.MessageBox.Show(ex.Message);
				}

				// The progress form only advances for objects handled here; BatchCounter below
				// counts every call, including those with a set header id.
				progress.SetValue(baseHandler.BatchCounter, details.GetBatchCount());
			}

			baseHandler.BatchCounter++;

			// Family documents are closed unsaved; the families already loaded into the project
			// keep their geometry.
			if (details.IsLastInBatch())
			{
				foreach (var doc in workingFamilies.Values)
				{
					doc.Document.Close(false);
				}

				workingFamilies.Clear();
				progress.Close();
			}

			return ret;
		}
		

		/// <summary>
		/// Only the first row of the aVector array is read as the vector; without the parameter the
		/// Z axis is returned.
		/// </summary>
		private XYZ GetNormal(Dictionary<string, TObjectParameter> parameters)
		{
			if (!parameters.TryGetValue("aVector", out var vect))
			{
				return new XYZ(0, 0, 1);
			}

			return new XYZ(vect.Real2DArray[0, 0], vect.Real2DArray[0, 1], vect.Real2DArray[0, 2]);
		}

		/// <summary>
		/// A missing stLang falls back to the add-in's current language.
		/// </summary>
		private string GetLang(Dictionary<string, TObjectParameter> parameters)
		{
			if (!parameters.TryGetValue("stLang", out var _lang))
			{
				return RevitAddon.Instance.Lang;
			}

			return _lang.StringValue;
		}

		/// <summary>
		/// The text is centred on the sketch-plane origin and put in the tag subcategory of Generic
		/// Model, separate from the extrusion's subcategory.
		/// </summary>
		private ElementId CreateModelText(string text, FamilyItemFactory factory, SketchPlane sketchPlane, Document familyDoc)
		{
			var modelText = factory.NewModelText(text, null, sketchPlane, new XYZ(0, 0, 0),
				HorizontalAlign.Center, 0.005249343832021);
			modelText.Subcategory = familyDoc.Settings.Categories[BuiltInCategory.OST_GenericModel].SubCategories[ETICS_CATEGORY_TAG];
			return modelText.Id;
		}

		/// <summary>
		/// Each row of polygonsarray is (polygon id, x, y, z). Consecutive rows with the same id
		/// form one closed loop, and a zero id ends the data. Example: rows 1:A, 1:B, 1:C, 2:D give
		/// segments A-B, B-C and a closing C-A. D then starts a new loop that is closed after the
		/// loop.
		/// </summary>
		private CurveArrArray GetObjectCurves(Dictionary<string, TObjectParameter> parameters)
		{
			if (!parameters.TryGetValue("polygonsarray", out var poly))
			{
				return null;
			}

			var lastStart = new Point3D();
			var lastPoint = new Point3D();
			var lastPol = -1;
			var curveArray = new CurveArrArray();
			CurveArray curveArr = null;
			for (int i = 0; i < poly.Real2DArray.GetLength(0); i++)
			{
				var polyId = (int)poly.Real2DArray[i, 0];
				if (polyId == 0)
				{
					break;
				}

				var newPoint = new Point3D(poly.Real2DArray[i, 1], poly.Real2DArray[i, 2], poly.Real2DArray[i, 3]);

				if (lastPol != polyId)
				{
					if (curveArr != null)
					{
						try
						{
							// Closes the previous loop back to its first point before it is
							// stored; a closing segment too short to create is dropped.
							curveArr.Append(Line.CreateBound(lastPoint.ToInternalXYZ(), lastStart.ToInternalXYZ()));
						}
						catch (Exception)
						{
						}

						curveArray.Append(curveArr);
					}

					lastStart = newPoint;
					lastPol = polyId;
					curveArr = null;
				}

				if (curveArr != null)
				{
					try
					{
						curveArr.Append(Line.CreateBound(lastPoint.ToInternalXYZ(), newPoint.ToInternalXYZ()));
					}
					catch (Exception)
					{
						// When a segment can't be created, for example if the points are too
						// close, the point is skipped and the next segment starts from the
						// previous point.
						continue;
					}
				}
				else
				{
					curveArr = new CurveArray();
				}

				lastPoint = newPoint;
			}

			try
			{
				var curve = Line.CreateBound(lastPoint.ToInternalXYZ(), lastStart.ToInternalXYZ());
				curveArr.Append(curve);
			}
			catch (Exception)
			{
			}

			curveArray.Append(curveArr);

			return curveArray;
		}

		/// <summary>
		/// Only ETICS_anchor objects get a template path: the anchor template when stAnchor is
		/// present, otherwise the wind-load template. A null result sends SetObjectInfo to the
		/// existing-family branch.
		/// </summary>
		private string GetFamilyPath(string objectDocument, Dictionary<string, TObjectParameter> parameters, string lang)
		{
			if (objectDocument == "ETICS_anchor")
			{
				if (parameters.TryGetValue("stAnchor", out var anchor))
				{
					return GetAnchorTemplateFamily(lang);
				}
				else
				{
					return GetWindloadTemplateFamily();
				}
			}

			return null;
		}

		/// <summary>
		/// Tries the language-specific template, then the English one, and throws
		/// FileNotFoundException with the last path tried. Example: "de" checks BT_ETICS_de.rft,
		/// then BT_ETICS_en.rft.
		/// </summary>
		protected static string GetAnchorTemplateFamily(string lang)
		{
			var path = $"{Settings.AssemblyResourcesDir}{Settings.Version}\\BT_ETICS_{lang}{RFT_EXT}";
			if (!File.Exists(path))
				path = $"{Settings.AssemblyResourcesDir}{Settings.Version}\\BT_ETICS_en{RFT_EXT}";
			if (!File.Exists(path))
				throw new FileNotFoundException(path);
			return path;
		}

		protected static string GetWindloadTemplateFamily()
		{
			var path = $"{Settings.AssemblyResourcesDir}{Settings.Version}\\BT_LOAD{RFT_EXT}";
			if (!File.Exists(path))
				throw new FileNotFoundException(path);
			return path;
		}

		/// <summary>
		/// Format string for the model text: {0} is the anchor count per m², {1} the anchor name.
		/// Unknown languages get the English text, as in the other localized lookups below.
		/// </summary>
		protected string GetAnchorText(string lang)
		{
			switch (lang)
			{
				case "cs":
					return "{0} ks/m²\n{1}";
				case "de":
					return "{0} stk/m²\n{1}";
				case "es":
					return "{0} pzas/m²\n{1}";
				default:
					return "{0} pcs./m²\n{1}";
			}
		}

		/// <summary>
		/// Name of the type parameter that receives the computed host area, matched to the
		/// template's language.
		/// </summary>
		protected string GetAreaParamName(string lang)
		{
			switch (lang)
			{
				case "cs":
					return "Plocha";
				case "de":
					return "Oberfläche";
				case "es":
					return "Área";
				default:
					return "Area";
			}
		}

		/// <summary>
		/// Name of the family parameter that receives the anchor count.
		/// </summary>
		protected string GetAnchorPcsParamName(string lang)
		{
			switch (lang)
			{
				case "cs":
					return "Počet hmoždinek na m2";
				case "de":
					return "Dübel pro m2";
				case "es":
					return "Número anclajes por m2";
				default:
					return "Number of anchors per m2";
			}
		}

		protected string GetAnchorParamName(string lang)
		{
			switch (lang)
			{
				case "cs":
					return "Hmoždinka";
				case "de":
					return "Dübel";
				case "es":
					return "Anclaje";
				default:
					return "Anchor";
			}
		}

		public TElementOperation GetFeatures(TElementType aType)
		{
			return TElementOperation.ATTRIBUTES_PROCESSING | TElementOperation.BATCH_PROCESSING;
		}

		private class OpenedDocument
		{
			public Document Document;

			/// <summary>
			/// Removes every extrusion in the family document, not only recorded ones, and then
			/// each recorded id. Ids already gone make Delete throw, which is ignored. Must run
			/// inside an open transaction on Document.
			/// </summary>
			public void DeleteCreatedElements()
			{
				var col = new FilteredElementCollector(Document);
				ICollection<ElementId> colIds = col.OfClass(typeof(Extrusion)).ToElementIds();
				Document.Delete(colIds);
				foreach (var cr in CreatedElementsIds)
					try
					{
						Document.Delete(cr);
					}
					catch (Exception)
					{
						// ignored
					}

				CreatedElementsIds.Clear();
			}

			/// <summary>
			/// Ids of the text and extrusion added for the current object, so the next object can
			/// remove them.
			/// </summary>
			public List<ElementId> CreatedElementsIds = new List<ElementId>();
		}
		/// <summary>
		/// Distinct rounded pull loads seen in the current batch; a value's position in this list
		/// decides its colour material.
		/// </summary>
		private List<double> listOfLoads;

		public class MyFailureHandler : IFailuresPreprocessor
		{
			/// <summary>
			/// Each failure message is passed to DeleteWarning and processing continues, so
			/// warnings raised while editing the family do not stop the transaction.
			/// </summary>
			public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
			{
				IList<FailureMessageAccessor> fma_list = failuresAccessor.GetFailureMessages();

				foreach (var failureMessageAccessor in fma_list)
				{
					failuresAccessor.DeleteWarning(failureMessageAccessor);
				}

				return FailureProcessingResult.Continue;
			}
		}

		/// <summary>
		/// Created and shown on the first call of a batch and closed on the last.
		/// </summary>
		private ProgressForm progress;
	}
}
