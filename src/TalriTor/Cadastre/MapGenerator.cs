/*
 * Builds drawing elements in the active Revit document from a parsed cadastral SVG file. CreateMap
 * drives everything inside one transaction. A first pass over the SVG groups creates or reuses
 * line styles and text note types, and counts paths and labels for the progress bar. A second pass
 * places images, line segments, text notes and family symbol instances on a plan view named after
 * the layout. Point coordinates are shifted by an origin, scaled and rotated by the negative
 * project angle before placement. The resulting elements, except images, are wrapped into one
 * Revit group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TalriTor.Cadastre.Objects;
using TalriTor.Catalogues.Commands.Cadastre;
using TalriTor.Catalogues.Commands.Cadastre.Objects;
using TalriTor.Common;
using Solveria;
using Solveria.Common;
using Group = TalriTor.Cadastre.Objects.Group;

namespace TalriTor.Cadastre
{
    /// <summary>
    /// Keeps the target document and the progress form between calls; Dispose closes the form if
    /// CreateMap left it open, for example after an exception.
    /// </summary>
    public class MapGenerator
        : IDisposable
    {
        private Document doc;
        /// <summary>
        /// Set by CreateMap before any Generate method runs; those methods call Increment on it
        /// without a null check, so they can only run from within CreateMap.
        /// </summary>
        private ProgressForm progressForm;
        private const double minLineLength=1e-9;

        public MapGenerator(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// Closes the progress form and disposes it unless Close already did so; these are the same
        /// steps as Dispose.
        /// </summary>
        public void DestroyProgressForm()
        {
            if (progressForm != null)
            {
                progressForm.Close();

                if (!progressForm.IsDisposed)
                    progressForm.Dispose();
            }
        }
        /// <summary>
        /// Builds a string that serves both as the dictionary key and as the new TextNoteType name,
        /// by joining style, size, font, color and the bold and italic flags. Groups with equal
        /// values share one text type. An empty key means the group has no text style, so its
        /// labels use the document default type.
        /// </summary>
        private string GetTextStyleKey(Group group)
        {
            return (group.TextStyle==null)? "": group.TextStyle + group.FontSize.ToString() + group.FontName + group.Color.ToString()+ group.IsBold.ToString()+ group.IsItalic.ToString();
        }
        /// <summary>
        /// Returns false only when the file cannot be deserialized, before any transaction starts;
        /// otherwise it returns true after committing and switching the active view to the
        /// generated plan.
        /// </summary>
        public bool CreateMap(string downloadedFile, UIApplication app, MelroBex.Point2D transformPoint)
        {
            Svg parsed = XmlParser.DeserializeElement<Svg>(downloadedFile);
            if (parsed == null)
                return false;

            int itemCount = 0;
            //Get true north angle
            ProjectPosition pp = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);

            double trueNorthAngle=pp.Angle;

            // Every generated point is rotated about the Z axis by the negative project position
            // angle, so SVG coordinates are turned by that angle before placement.
            Transform trans = Transform.CreateRotation(XYZ.BasisZ,-trueNorthAngle);

            View view = doc.ActiveView;
            // The using block disposes the transaction on any exception, which rolls back
            // uncommitted changes; style, view and instance creation below run in subtransactions
            // inside it.
            using (Transaction tr = new Transaction(doc))
            {
                tr.Start("SolveRia - cadastre generator");
                var failuresOptions = tr.GetFailureHandlingOptions();
                // The InaccurateLine preprocessor is attached here so it handles the failures
                // raised by the created elements during commit.
                failuresOptions.SetFailuresPreprocessor(new Catalogues.Commands.Cadastre.InaccurateLine());
                tr.SetFailureHandlingOptions(failuresOptions);

                

                // Text style keys and line style names share this one dictionary, so each distinct
                // value is created once even when many groups use it.
                Dictionary<string, ElementId> styleIds = new Dictionary<string, ElementId>(); 
                foreach (var group in parsed.Groups)
                {
                    string key = GetTextStyleKey(group);
                    if(!string.IsNullOrEmpty(key) && !styleIds.ContainsKey(key))
                    {
                        var styleElementId = CreateTextStyle(doc, key, group.FontSize, group.FontName, group.Color, group.IsBold, group.IsItalic);
                        styleIds.Add(key, styleElementId);
                    }
                    
                    if (!String.IsNullOrEmpty(group.LineStyle)&&!styleIds.ContainsKey(group.LineStyle))
                    {
                        var lineStyleId = CreateLineStyle(doc,group.LineStyle,group.Color,group.Pen);
                        styleIds.Add(group.LineStyle, lineStyleId);
                    }
                    
                    // Only paths and labels count toward the progress total, matching the
                    // Increment calls in GeneratePaths and GenerateLabels; images and symbol uses
                    // are not counted.
                    itemCount += group.Paths.Count + group.Labels.Count;
                }

                Objects.Point origin = parsed.GetOrigin();
                // The origin is moved by the transform point only when neither coordinate already
                // equals the negated transform coordinate; for example, origin (10, 20) with
                // transformPoint (3, 4) becomes (7, 16).
                if (origin.X != -transformPoint.X && origin.Y != -transformPoint.Y)
                {
                    origin.X -= transformPoint.X;
                    origin.Y -= transformPoint.Y;
                }

                progressForm = App.mainApp.GetProgress(LocalizedStrings.MsgMapZoneCreating + "...", itemCount);
                // Reuses or creates the plan view on a level at elevation 0; that level's
                // elevation becomes the Z value of every placed element.
                view = CreateViewLevel("BT_" + LocalizedStrings.Layout, 0, ViewFamily.FloorPlan, 200);
                double elevation = view.GenLevel.ProjectElevation;

                ICollection<ElementId> createdList = new List<ElementId>();
                foreach (Group group in parsed.Groups)
                {
                    // Images are placed first and are not added to createdList, so they stay
                    // outside the final group.
                    GenerateImages(origin, view, group);

                    Element textTypeElement = null;
                    string textStyleKey = GetTextStyleKey(group);
                    if (textStyleKey != "" && styleIds.ContainsKey(textStyleKey))
                        textTypeElement = doc.GetElement(styleIds[textStyleKey]);

                    ElementId lineStyle = null;
                    if (group.LineStyle != null && styleIds.ContainsKey(group.LineStyle))
                        lineStyle = styleIds[group.LineStyle];

                    GeneratePaths(trans, origin, view, elevation, createdList, group, lineStyle);

                    GenerateLabels(trans, origin, view, elevation, createdList, group, textTypeElement);

                    GenerateSymbolUses(trans, app, origin, view, elevation, createdList, group);
                }

                // NewGroup is only called with a non-empty list; the GUID suffix keeps the group
                // type name unique across repeated imports.
                if (createdList.Count > 0)
                {
                    Autodesk.Revit.DB.Group mapGroup = doc.Create.NewGroup(createdList);
                    mapGroup.GroupType.Name = LocalizedStrings.Map + "_" + Guid.NewGuid().ToString();
                }

                progressForm.CloseForm();
                tr.Commit();
            }
            // The view is switched only after the transaction has been committed.
            app.ActiveUIDocument.ActiveView = view;

            return true;
        }

        // crtanje linija
        private void GeneratePaths(Transform transformation, Objects.Point svgOrigin, View view,double elevation, ICollection<ElementId> elements, Group group, ElementId lineStyle)
        {
            // Each path adds one progress step, however many subpaths it has.
            foreach (Path path in group.Paths)
            {
                IEnumerable<Objects.Point> points = path.GetPoints();
                CreatePolyline(path, svgOrigin, transformation, lineStyle, view, elements, elevation);
                
                List<Path> subpaths = path.GetSubPaths().ToList();
                if (subpaths.Count > 0)
                {
                    foreach (var subpath in subpaths)
                    {
                        IEnumerable<Objects.Point> pointsSubpath = subpath.GetPoints();
                        // A subpath with exactly the same ordered points as its parent path is
                        // skipped, so the same segments are not drawn twice.
                        if (!AreSame(pointsSubpath, points))
                        {
                            CreatePolyline(subpath, svgOrigin, transformation, lineStyle, view, elements, elevation);
                        }                        
                    }
                }

                progressForm.Increment(1);
            }
        }

        // crtanje slike
        private void GenerateImages(Objects.Point svgOrigin, View view, Group group)
        {
            // Only images whose file path exists are placed; the others are skipped without
            // notice.
            if (group.Images != null && group.Images.Count > 0)
            {
                foreach (SvgImage image in group.Images)
                {
                    if (image.ImageFilePathExists)
                    {
                        PlaceOrthoImage(image, group,svgOrigin, doc, view);
                    }
                }
            }
        }

        //GenerateLabels
        private void GenerateLabels(Transform transformation, Objects.Point svgOrigin, View view, double elevation, ICollection<ElementId> elements, Group group, Element textStyleEl)
        {
            foreach (Label label in group.Labels)
            {
                // Labels get the same origin shift and rotation as path points, so the text lands
                // on the matching geometry.
                XYZ translation = ConvertToXyz(label.X, label.Y, svgOrigin, elevation);

                // Degrees from the SVG transform become radians; for example, 90 gives 90 / 360 *
                // 2 * 3.1415926 ≈ 1.5708.
                double angle = GetRotation(label.Transform) / 360.0 * 2.0 * 3.1415926;
                translation = transformation.OfPoint(translation);

                ElementId textStyleId = textStyleEl != null ? textStyleEl.Id : null;
                // Without a group text style, the document default text note type is used.
                if (textStyleEl == null)
                    textStyleId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);

                TextNoteOptions textOption = new TextNoteOptions() { HorizontalAlignment = HorizontalTextAlignment.Left, Rotation = angle, TypeId = (doc.GetElement(textStyleId) as TextNoteType).Id };
                TextNote text = TextNote.Create(doc, view.Id, translation, label.Text, textOption);
                text.HorizontalAlignment = HorizontalTextAlignment.Left;
                text.VerticalAlignment = VerticalTextAlignment.Middle;

                // Two layers get a fixed text box width; all other labels keep the width that
                // TextNote.Create assigned.
                if (group.Layer == "BT_copyright")
                {
                    text.Width = 3;                
                }
                if (group.Layer == "BT_BPEJ")
                {
                    text.Width = 2;                    
                }
                elements.Add(text.Id);
                progressForm.Increment(1);
            }
        }

        /// <summary>
        /// Reads the angle from an SVG transform such as "rotate(-45 10 20)", giving -45; the
        /// centre values are split out but not used. A transform without "rotate", a null string or
        /// an unparsable angle all give 0.
        /// </summary>
        private double GetRotation(string transform)
        {
            try
            {
                
                if (transform.Contains("rotate"))
                {
                    string[] rotation = transform.Split(new char[] { '(' });
                    string[] rotateVals = rotation[1].Replace(")", "").Split(new char[] { ' ' });

                    string angle = rotateVals[0];
                    string x = rotateVals.Length > 1 ? rotateVals[1] : "0";
                    string y = rotateVals.Length > 2 ? rotateVals[2] : "0";

                    // Invariant culture makes a dot decimal separator parse the same on any
                    // locale.
                    return double.Parse(angle, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                    return 0;
            }
            catch (Exception ex)
            {
                return 0;
            }
            
        }


        /// <summary>
        /// Places one family instance per SVG use element, at the use position after the same
        /// origin shift and rotation as the paths.
        /// </summary>
        private void GenerateSymbolUses(Transform transformation, UIApplication app, Objects.Point svgOrigin, View view, double elevation, ICollection<ElementId> elements, Group group)
        {
            foreach (Use use in group.Uses)
            {
                Objects.Point pos = use.GetPosition();
                XYZ position = transformation.OfPoint(ConvertToXyz(pos.X, pos.Y, svgOrigin, elevation));                

                FamilySymbol fs = null;
                // First looks in the document for a detail component symbol named after the href
                // with '#' removed.
                fs=GetRvtFamilySymbol(use.SymbolId.Trim(new char[] { '#' }),doc);

                if (fs == null)
                {                                        
                    // Assembly Location is the DLL path, so the first .. drops the file name and
                    // the second climbs out of its folder before entering Resources\MapSymbols.
                    string symbolsFolder = System.IO.Path.GetFullPath(System.IO.Path.Combine(Assembly.GetExecutingAssembly().Location, @"..\..\Resources\MapSymbols"));
                    string symbolPath = System.IO.Path.Combine(symbolsFolder, use.SymbolId.Trim(new char[] { '#' }))+".rfa";

                    // Loads only when the resolved .rfa path stays inside the symbols folder and
                    // the file exists, so a symbol id containing .. segments cannot reach other
                    // files.
                    if (IsInsideFolder(symbolPath, symbolsFolder) && System.IO.File.Exists(symbolPath))
                    {
                        Document doc = app.ActiveUIDocument.Document;
                        doc.LoadFamilySymbol(symbolPath, use.SymbolId.Trim(new char[] { '#' }), out fs);
                    }
                    // A missing symbol is written to the console and that use is skipped; the loop
                    // goes on with the next use.
                    if (fs == null)
                    {
                        Console.WriteLine("\nMissingSymbol:" + use.GetSymbolId());
                        continue;
                    }
                    
                }

                // A symbol must be active before NewFamilyInstance can place it.
                if (!fs.IsActive)
                    fs.Activate();

                // Each instance gets its own subtransaction inside CreateMap's transaction.
                using (SubTransaction t = new SubTransaction(doc))
                {
                    t.Start();
                    var res = doc.Create.NewFamilyInstance(position, fs, view);

                    if(res!=null)
                        elements.Add(res.Id);

                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Compares full paths with exactly one trailing separator added to the root, so a sibling
        /// folder such as MapSymbolsOld does not count as inside MapSymbols. Any path error returns
        /// false.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            try
            {
                string fullPath = System.IO.Path.GetFullPath(path);
                string root = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
                return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the first detail component family symbol whose name matches exactly, or null.
        /// </summary>
        private FamilySymbol GetRvtFamilySymbol(string symbolName, Document document)
        {
            return new FilteredElementCollector(doc)
                .OfClass(typeof(FamilySymbol))
                .OfCategory(BuiltInCategory.OST_DetailComponents)
                .Where(x => x.Name == symbolName)
                .FirstOrDefault() as FamilySymbol;
        }

        /// <summary>
        /// True only when both sequences have the same length and equal X and Y at every index; the
        /// same points in reverse order count as different.
        /// </summary>
        private bool AreSame(IEnumerable<Objects.Point> pointsSubpath, IEnumerable<Objects.Point> points)
        {
            Objects.Point[] primaryPoints = pointsSubpath.ToArray();
            Objects.Point[] secPoints = points.ToArray();
            if (primaryPoints.Length == secPoints.Length)
            {
                for(int i=0; i< primaryPoints.Length; i++)
                {
                    if (primaryPoints[i].X!=secPoints[i].X || primaryPoints[i].Y != secPoints[i].Y)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Draws one line per consecutive point pair, with f keeping the first point and s the
        /// previous one. For points A, B, C with Closed set, the segments are B–A, C–B, then C–A. A
        /// closed path with one point or none yields only a zero-length segment, which
        /// ModelDetailLine drops.
        /// </summary>
        private void CreatePolyline(Path path, Objects.Point svgOrigin, Transform transformation, ElementId lineStyle, View view, ICollection<ElementId> elements,
            double elevation = 0)
        {
            XYZ f = XYZ.Zero;
            XYZ s = XYZ.Zero;

            bool first = true;
            IEnumerable<Objects.Point> points = path.GetPoints();

            foreach (Objects.Point point in points)
            {
                XYZ p = ConvertToXyz(point, svgOrigin, elevation);

                if (first)
                {
                    f = p;
                    first = false;
                }
                else
                {
                    // Each point goes through ConvertToXyz and then the north rotation; segments
                    // shorter than the Revit tolerance return null and are not recorded.
                    ModelLine line = ModelDetailLine(
                        doc,
                        transformation.OfPoint(p),
                        transformation.OfPoint(s),
                        lineStyle,
                        view);
                    
                    if (line != null)
                        elements.Add(line.Id);

                }
                s = p;
            }

            if (path.Closed)
            {
                ModelLine line = ModelDetailLine(
                    doc,
                    transformation.OfPoint(s),
                    transformation.OfPoint(f),
                    lineStyle,
                    view);

                if (line != null)
                    elements.Add(line.Id);

            }
        }

        /// <summary>
        /// Turns an "r,g,b" string into the Win32 integer used for the text color, with red in the
        /// low byte: "255,0,0" gives 255 and "0,0,255" gives 16711680. Any other part count gives
        /// 0, and a part outside 0–255 makes Convert.ToByte throw.
        /// </summary>
        private int GetRvtColor(string rgb)
        {
            string[] rgbParts = rgb.Split(new char[] { ',' });
            if(rgbParts.Count()!=3)
                return 0;

            return System.Drawing.ColorTranslator.ToWin32(System.Drawing.Color.FromArgb(Convert.ToByte(rgbParts[0]), Convert.ToByte(rgbParts[1]), Convert.ToByte(rgbParts[2])));
        }

        /// <summary>
        /// Returns the projection graphics style of a Lines subcategory with this exact name,
        /// creating the subcategory first if none exists. The color is applied only when it splits
        /// into three parts.
        /// </summary>
        private ElementId CreateLineStyle(Document doc, string name, string color="0,0,0" ,int pen=1)
        {
            Category lineStyleCategory = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);
            foreach(Category c in lineStyleCategory.SubCategories)
            {
                if (string.Equals(c.Name, name))
                    return c.GetGraphicsStyle(GraphicsStyleType.Projection).Id;
            }

            Category lineStyle;
            using (SubTransaction t = new SubTransaction(doc))
            {
                t.Start();
                lineStyle = doc.Settings.Categories.NewSubcategory(lineStyleCategory, name);
                string[] r = color.Split(new char[] { ',' });
                if(r.Length==3)
                    lineStyle.LineColor = new Color(Convert.ToByte(r[0]), Convert.ToByte(r[1]), Convert.ToByte(r[2]));
                t.Commit();
            }

            // The graphics style id, not the category id, is what ModelDetailLine assigns as
            // LineStyle.
            return lineStyle.GetGraphicsStyle(GraphicsStyleType.Projection).Id;
        }

        /// <summary>
        /// Returns an existing TextNoteType with this name; otherwise it duplicates the first text
        /// type found in the document and sets its color, font, flags and size. The name passed in
        /// is the GetTextStyleKey string.
        /// </summary>
        private ElementId CreateTextStyle(Document doc, string name, double height, string fontName = "Arial", string color = "0,0,0"
            , bool bold = false, bool italic = false)
        {
            Element element = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).ToElements().Where(x => x.Name.Equals(name)).FirstOrDefault();
            if (element != null )
                return element.Id;

            Element e = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).ToElements().FirstOrDefault();
            using (SubTransaction t = new SubTransaction(doc))
            {
                t.Start();
                // Duplicate needs an existing text type to copy; the settings below then replace
                // the copy's color, font, size and flags.
                TextNoteType newTextNoteType = (TextNoteType)(e as ElementType).Duplicate(name);

                newTextNoteType.get_Parameter(BuiltInParameter.LINE_COLOR).Set(GetRvtColor(color));
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(1.0);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_FONT).Set(fontName);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_ITALIC).Set(Convert.ToInt16(italic));
                newTextNoteType.get_Parameter(BuiltInParameter.LEADER_OFFSET_SHEET).Set(Solveria.Common.Utils.ConvertToInches(2));
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_UNDERLINE).Set(0);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_BACKGROUND).Set(0);
                newTextNoteType.get_Parameter(BuiltInParameter.LEADER_ARROWHEAD).Set(ElementId.InvalidElementId);
                newTextNoteType.get_Parameter(BuiltInParameter.LINE_PEN).Set(1);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD).Set(Convert.ToInt16(bold));
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_TAB_SIZE).Set(Solveria.Common.Utils.ConvertToInches(12)/100.0);
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(Solveria.Common.Utils.ConvertToInches(height));
                newTextNoteType.get_Parameter(BuiltInParameter.TEXT_BOX_VISIBILITY).Set(0);


                t.Commit();
                return newTextNoteType.Id;
            }
 
        }

        /// <summary>
        /// Takes the offset from the origin, multiplies it by 1000 and passes it through
        /// Utils.ConvertToInches. For example, point X 12.5 with origin X 12.0 gives 500 before
        /// conversion. Z is the given elevation.
        /// </summary>
        private XYZ ConvertToXyz(Objects.Point point, Objects.Point origin, double elevation = 0,int multiply=1000)
        {
            return new XYZ(
                Solveria.Common.Utils.ConvertToInches((point.X - origin.X) * multiply),
                Solveria.Common.Utils.ConvertToInches((point.Y - origin.Y) * multiply),
                elevation
            );
        }

        /// <summary>
        /// Same conversion for raw coordinates; labels, uses and images call this overload.
        /// </summary>
        private XYZ ConvertToXyz(double x, double y, Objects.Point origin, double elevation = 0, int multiply = 1000)
        {
            return new XYZ(
                Solveria.Common.Utils.ConvertToInches((x - origin.X) * multiply),
                Solveria.Common.Utils.ConvertToInches((y - origin.Y) * multiply),
                elevation
            );
        }

        /// <summary>
        /// Returns null for segments shorter than the application's ShortCurveTolerance, and
        /// callers skip null. The curve is placed on the view's sketch plane, so the view must have
        /// one.
        /// </summary>
        private ModelLine ModelDetailLine(Document doc, XYZ p, XYZ q, ElementId lineStyle, View view)
        {
            if(p.DistanceTo(q) < doc.Application.ShortCurveTolerance)
            {
                return null;
            }
            Line line = Line.CreateBound(p, q);

            ModelLine dLine = doc.Create.NewModelCurve(line,view.SketchPlane) as ModelLine;
            
            if(lineStyle!= null)
                dLine.LineStyle = doc.GetElement(lineStyle);

            return dLine;
        }

        /// <summary>
        /// Reuses the first plan view with this name, or creates a view and level; in both cases
        /// the crop region visibility parameter is switched on when it is writable.
        /// </summary>
        private View CreateViewLevel(string name, double elevation, ViewFamily viewFamily = ViewFamily.FloorPlan, int scale = 200)
        {
            IEnumerable<ViewPlan> allViews = from x in new FilteredElementCollector(doc)
                .OfClass(typeof(ViewPlan))
                                             .Cast<ViewPlan>()
                                             where x.Name == name
                                             select x;
            ViewPlan planView = null;

            using (SubTransaction t = new SubTransaction(doc))
            {
                t.Start();

                if (allViews.Count() > 0)
                {
                    planView = allViews.FirstOrDefault();
                }
                else
                {
                    planView = CreateView(name, elevation, scale);
                }

                Parameter crop = planView.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION);
                if (crop != null && !crop.IsReadOnly)
                    crop.Set(1);

                t.Commit();
            }

            return planView;
        }

        /// <summary>
        /// Uses the first floor plan view family type, and First throws if the document has none. A
        /// level is reused only when both its name and its elevation match exactly.
        /// </summary>
        private ViewPlan CreateView(string name, double elevation, int scale)
        {
            ViewFamilyType viewFamilyType = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .First(t => t.ViewFamily == ViewFamily.FloorPlan);

            Level l = (from x in new FilteredElementCollector(doc)
                .OfClass(typeof(Level))
            .Cast<Level>()
                      where x.Elevation == elevation && x.Name == name
                      select x).FirstOrDefault();
            if (l == null)
                l = CreateLevel(name,elevation);


            ViewPlan viewPlan = ViewPlan.Create(doc, viewFamilyType.Id, l.Id);
            viewPlan.Name = name;
            viewPlan.Scale = scale;
            // The template is cleared so the scale and category visibility set here take effect;
            // elevation markers are then made visible.
            viewPlan.ViewTemplateId = ElementId.InvalidElementId;
            viewPlan.SetCategoryHidden(doc.Settings.Categories.get_Item(BuiltInCategory.OST_Elev).Id, false);
            return viewPlan;
        }

        /// <summary>
        /// Throws with a localized message when Level.Create returns null.
        /// </summary>
        private Level CreateLevel(string name, double elevation)
        {
            Level level = Level.Create(doc, elevation);
            if (level == null)
            {
                throw new Exception(LocalizedStrings.ErrLevelCreated);
            }
            level.Name = name;
            return level;
        }

        /// <summary>
        /// Same steps as DestroyProgressForm, so the form is released even when CreateMap did not
        /// finish.
        /// </summary>
        public void Dispose()
        {
            if(progressForm!=null)
                progressForm.Close();

            if (progressForm != null && !progressForm.IsDisposed)
                progressForm.Dispose();
        }


        /// <summary>
        /// Links the image file as a new ImageType and places one instance at the group
        /// translation. That point gets the same origin shift and north rotation as the other
        /// elements. Width and height are the image size times the group scale, made positive so a
        /// negative scale still gives a valid size.
        /// </summary>
        private void PlaceOrthoImage(SvgImage image,Group group, Objects.Point origin, Document doc, View view, double elevation = 0)
        {
            string imagePath = image.ImageFilePath;
            string imageFile = image.ImageFile;
            Objects.Point trans = group.GetTranslation();
            // A group without a translation uses a default Point.
            if (trans == null) trans = new Objects.Point();

            double rotation = group.GetRotation();

            double sx = 1;
            double sy = 1;
            Objects.Point scale = group.GetScale();
            if (scale != null)
            {
                sx = scale.X;
                sy = scale.Y;
            }

            // apply true north transformation
            ProjectPosition pp = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero);
            double trueNorthAngle = pp.Angle;
            Transform northRotation = Transform.CreateRotation(XYZ.BasisZ, -trueNorthAngle);

            XYZ placement = ConvertToXyz(trans.X, trans.Y, origin, elevation);

            var location = northRotation.OfPoint(placement);

            ImageTypeOptions options = new ImageTypeOptions(imagePath, false, ImageTypeSource.Link);
            ImageType type = ImageType.Create(doc, options);
            ImagePlacementOptions placementOptions = new ImagePlacementOptions() { Location = location};

            ImageInstance imageInstance = ImageInstance.Create(doc, view, type.Id, placementOptions);

            if (imageInstance != null)
            {
                imageInstance.get_Parameter(BuiltInParameter.RASTER_SHEETWIDTH).Set(Math.Abs(Solveria.Common.Utils.ConvertMetersToInches(image.Width*sx)));
                imageInstance.get_Parameter(BuiltInParameter.RASTER_SHEETHEIGHT).Set(Math.Abs(Solveria.Common.Utils.ConvertMetersToInches(image.Height*sy)));


                // Only a non-zero group rotation is applied, negated, about a vertical axis
                // through the placed location.
                if (Math.Abs(rotation) > 0)
                {
                    var point1 = location;
                    var point2 = new XYZ(point1.X, point1.Y, point1.Z + 10);
                    Line axis = Line.CreateBound(point1, point2);
                    imageInstance.Location.Rotate(axis, -rotation);
                }

            }

        }
    }
}
