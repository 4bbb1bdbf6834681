/*
 * Turns an SVG cadastral map into Revit elements inside one transaction. It deserializes the SVG
 * and creates or reuses the line and text styles each group needs. Then, in a plan view named with
 * the BT_ prefix, it places images, detail lines, text notes and symbol instances. Each coordinate
 * is offset from the SVG origin and scaled by ConvertToXyz, then rotated by the negative project
 * angle. The ids of created lines, notes and family instances are collected and bundled into one
 * uniquely named Revit group; imported images are not added to it. The progress form advances once
 * per path and per label and is closed before the commit.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Solveria;
using Solveria.Common;
using TalriTor.Catalogues.Commands.Cadastre;
using TalriTor.Catalogues.Commands.Cadastre.Objects;
using TalriTor.Cadastre.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Group = TalriTor.Cadastre.Objects.Group;
using Point = TalriTor.Cadastre.Objects.Point;

namespace TalriTor.Cadastre
{
    /// <summary>
    /// Generator for maps from svg
    /// Generated objects are in a group
    /// </summary>
    public class MapGenerator : IDisposable
    {
        /// <summary>
        /// Document that every lookup, style, view and generated element in this class reads from
        /// or writes to.
        /// </summary>
        private Document doc;

        /// <summary>
        /// Progress form of operations with Map
        /// </summary>
        private ProgressForm progressForm;
        private const double minLineLength = 0.000000001;

        public MapGenerator(Document doc)
        {
            this.doc = doc;
        }

        /// <summary>
        /// Destroy instance of progress form
        /// </summary>
        public void DestroyProgressForm()
        {
            // Close runs first, and Dispose is called only if Close has not already disposed the
            // form, so a second dispose is avoided.
            if (progressForm != null)
            {
                progressForm.Close();
                if (!progressForm.IsDisposed)
                    progressForm.Dispose();
            }
        }

        /// <summary>
        /// Create key for different text styles of labels in map
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        private string GetTextStyleKey(Group group)
        {
            // The key joins every text property, so two groups with the same TextStyle but a
            // different size, font, colour, bold or italic get different keys. The key also
            // becomes the TextNoteType name in CreateTextStyle. A null TextStyle gives "", which
            // callers treat as "no text style".
            return group.TextStyle != null ? group.TextStyle + group.FontSize + group.FontName + group.Color + group.IsBold + group.IsItalic : "";
        }

        /// <summary>
        /// Create map from input svg
        /// </summary>
        /// <param name="downloadedFile"></param>
        /// <param name="app"></param>
        /// <param name="transformPoint"></param>
        /// <returns></returns>
        public bool CreateMap(string downloadedFile, UIApplication app, MelroBex.Point2D transformPoint)
        {
            // A null result makes the method return false before any transaction is opened, so
            // nothing is changed in the document.
            Svg svg = XmlParser.DeserializeElement<Svg>(downloadedFile);

            if (svg == null)
                return false;

            int progressBarSteps = 0;

            // The project position angle at the origin is used with its sign reversed, so
            // generated geometry is rotated to counter the project's rotation. The same rotation
            // is rebuilt in PlaceOrthoImage for images.
            var angle = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero).Angle;
            Transform rotation = Transform.CreateRotation(XYZ.BasisZ, -angle);

            View view = doc.ActiveView;

            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("SolveRia - cadastre generator");

                FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();
                // All failures raised while this transaction runs are passed to InaccurateLine
                // before Revit shows them.
                failureHandlingOptions.SetFailuresPreprocessor(new InaccurateLine());
                transaction.SetFailureHandlingOptions(failureHandlingOptions);

                // One dictionary holds both text style keys and line style names, each mapped to
                // the ElementId that the generation loop looks up later.
                Dictionary<string, ElementId> stylesDict = new Dictionary<string, ElementId>();

                //creates all line and text styles
                foreach (var g in svg.Groups)
                {
                    //textStyle
                    string textStyle = GetTextStyleKey(g);
                    // Each distinct key is created only once, even when many groups share it.
                    if (!string.IsNullOrEmpty(textStyle) && !stylesDict.ContainsKey(textStyle))
                    {
                        var id = CreateTextStyle(doc, textStyle, g.FontSize, g.FontName, g.Color, g.IsBold, g.IsItalic);
                        stylesDict.Add(textStyle, id);
                    }

                    //lineStyle
                    if (!string.IsNullOrEmpty(g.LineStyle) && !stylesDict.ContainsKey(g.LineStyle))
                    {
                        var id = CreateLineStyle(doc, g.LineStyle, g.Color, g.Pen);
                        stylesDict.Add(g.LineStyle, id);
                    }

                    // The progress total counts only paths and labels, matching the Increment
                    // calls in GeneratePaths and GenerateLabels; images and symbol uses add no
                    // steps.
                    progressBarSteps += g.Paths.Count + g.Labels.Count;
                }

                var svgOrigin = svg.GetOrigin();

                //transform svg origin if it's in different project coordinates
                if (svgOrigin.X != -transformPoint.X && svgOrigin.Y != -transformPoint.Y)
                {
                    svgOrigin.X -= transformPoint.X;
                    svgOrigin.Y -= transformPoint.Y;
                }

                // The form is created after the step count is known, because the count is passed
                // in as its maximum.
                progressForm = App.mainApp.GetProgress(Solveria.LocalizedStrings.MsgMapZoneCreating + "...", progressBarSteps);

                // The map view is reused if one with this name exists, otherwise created on a
                // level at elevation 0. Its level elevation becomes the Z of every generated
                // point.
                view = CreateViewLevel("BT_" + LocalizedStrings.Layout, 0);

                var elevation = view.GenLevel.ProjectElevation;

                ICollection<ElementId> generatedElementIds = new List<ElementId>();

                //generate images, paths, labels and symbols
                foreach (var group in svg.Groups)
                {
                    // Images are imported straight into the view and are not added to
                    // generatedElementIds.
                    GenerateImages(svgOrigin, view, group);

                    Element textStyleEl = null;
                    var textStyleKey = GetTextStyleKey(group);
                    if (textStyleKey != "" && stylesDict.ContainsKey(textStyleKey))
                        textStyleEl = doc.GetElement(stylesDict[textStyleKey]);

                    ElementId lineStyle = null;
                    if (group.LineStyle != null && stylesDict.ContainsKey(group.LineStyle))
                        lineStyle = stylesDict[group.LineStyle];

                    GeneratePaths(rotation, svgOrigin, view, elevation, generatedElementIds, group, lineStyle);
                    GenerateLabels(rotation, svgOrigin, view, elevation, generatedElementIds, group, textStyleEl);
                    GenerateSymbolUses(rotation, app, svgOrigin, view, elevation, generatedElementIds, group);
                }

                // NewGroup is only called when at least one element was created.
                if (generatedElementIds.Count > 0)
                {
                    var g = doc.Create.NewGroup(generatedElementIds);
                    // A new GUID in the group type name keeps each generated map's name distinct
                    // from earlier ones.
                    g.GroupType.Name = Solveria.LocalizedStrings.Map + "_" + Guid.NewGuid().ToString();
                }

                // The form is closed before Commit, so it is gone before Revit processes failures
                // and regenerates.
                progressForm.CloseForm();

                transaction.Commit();
            }


            // The active view is switched only after the transaction is closed, because Revit does
            // not allow changing it while a transaction is open.
            app.ActiveUIDocument.ActiveView = view;
            return true;
        }

        /// <summary>
        /// Generate paths with resulting ElementIds.
        /// </summary>
        /// <param name="transformation"></param>
        /// <param name="svgOrigin"></param>
        /// <param name="view"></param>
        /// <param name="elevation"></param>
        /// <param name="elements"></param>
        /// <param name="group"></param>
        /// <param name="lineStyle"></param>
        private void GeneratePaths(Transform transformation, Point svgOrigin, View view, double elevation, ICollection<ElementId> elements, Group group, ElementId lineStyle)
        {
            foreach (var path in group.Paths)
            {
                // The main path's points are kept so that subpaths repeating exactly the same
                // points are not drawn twice.
                var points = path.GetPoints();
                CreatePolyline(path, svgOrigin, transformation, lineStyle, view, elements, elevation);

                List<Path> subPathList = path.GetSubPaths().ToList();
                if (subPathList.Count > 0)
                {
                    foreach (var subpath in subPathList)
                    {
                        var pointsSubpath = subpath.GetPoints();

                        // Only subpaths whose point sequence differs from the main path are drawn.
                        if (!AreSame(pointsSubpath, points))
                            CreatePolyline(subpath, svgOrigin, transformation, lineStyle, view, elements, elevation);
                    }
                }

                // Progress advances once per path, however many subpaths it has.
                progressForm.Increment(1);
            }
        }

        /// <summary>
        /// Generate images from svg to support layer
        /// </summary>
        /// <param name="svgOrigin"></param>
        /// <param name="view"></param>
        /// <param name="group"></param>
        private void GenerateImages(Point svgOrigin, View view, Group group)
        {
            // Images whose file is missing on disk are skipped silently. Elevation is fixed at 0.
            if (group.Images != null && group.Images.Count > 0)
                foreach (var img in group.Images)
                {
                    if (img.ImageFilePathExists)
                        PlaceOrthoImage(img, group, svgOrigin, doc, view, 0.0);
                }
        }

        /// <summary>
        /// Generate labels with resulting ElementIds.
        /// </summary>
        /// <param name="transformation"></param>
        /// <param name="svgOrigin"></param>
        /// <param name="view"></param>
        /// <param name="elevation"></param>
        /// <param name="elements"></param>
        /// <param name="group"></param>
        /// <param name="textStyleEl"></param>
        private void GenerateLabels(Transform transformation, Point svgOrigin, View view, double elevation, ICollection<ElementId> elements, Group group, Element textStyleEl)
        {
            foreach (var label in group.Labels)
            {
                // The label anchor is offset from the SVG origin first and rotated afterwards, in
                // the same order that CreatePolyline uses for lines.
                XYZ p = ConvertToXyz(label.X, label.Y, svgOrigin, elevation);

                var transform = label.Transform;
                var angle = GetRotation(transform);

                // Converts degrees to radians. Example: 90 / 360 * 2 * 3.1415926 ≈ 1.5708.
                var radAngle = angle / 360 * 2 * 3.1415926;

                p = transformation.OfPoint(p);
                var textStyleId = textStyleEl != null ? textStyleEl.Id : null;
                // Without a group text style, the document's default text note type is used.
                if (textStyleEl == null)
                {
                    textStyleId = doc.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
                }

                TextNoteOptions opt = new TextNoteOptions
                {
                    HorizontalAlignment = HorizontalTextAlignment.Left,
                    Rotation = radAngle,
                    TypeId = (doc.GetElement(textStyleId) as TextNoteType).Id
                };


                TextNote textNote = TextNote.Create(doc, view.Id, p, label.Text, opt);
                // The alignment is set again after creation, and vertical alignment is set to
                // Middle here because TextNoteOptions above only sets the horizontal alignment.
                textNote.HorizontalAlignment = HorizontalTextAlignment.Left;
                textNote.VerticalAlignment = VerticalTextAlignment.Middle;

                // Labels on these two named layers get a fixed note width.
                if (group.Layer == "BT_copyright")
                    textNote.Width = 3;

                if (group.Layer == "BT_BPEJ")
                    textNote.Width = 2;

                elements.Add(textNote.Id);
                progressForm.Increment(1);
            }
        }

        /// <summary>
        /// Return rotation angle for labels.
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        private double GetRotation(string transform)
        {
            try
            {
                // Reads the first value inside the parentheses. Example: "rotate(-30 5 5)" splits
                // to "-30 5 5)", loses ")", splits to ["-30","5","5"], and gives -30. The centre
                // values are not used.
                if (transform.Contains("rotate"))
                {
                    var rotateVals = transform.Split('(')[1].Replace(")", "").Split(' ');
                    var angle = rotateVals[0];
                    var x = rotateVals.Length > 1 ? rotateVals[1] : "0";
                    var y = rotateVals.Length > 2 ? rotateVals[2] : "0";

                    return double.Parse(angle, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (System.Exception)
            {
            }

            // A transform without "rotate", or any exception while parsing it (including a null
            // transform or an unparsable number), gives 0 degrees.
            return 0;
        }

        /// <summary>
        /// Generate symbol uses with resulting ElementIds.
        /// </summary>
        /// <param name="transformation"></param>
        /// <param name="app"></param>
        /// <param name="svgOrigin"></param>
        /// <param name="view"></param>
        /// <param name="elevation"></param>
        /// <param name="elements"></param>
        /// <param name="group"></param>
        private void GenerateSymbolUses(Transform transformation, UIApplication app, Point svgOrigin, View view, double elevation, ICollection<ElementId> elements, Group group)
        {
            foreach (var use in group.Uses)
            {
                var p = use.GetPosition();

                var xyz = transformation.OfPoint(ConvertToXyz(p.X, p.Y, svgOrigin, elevation));
                FamilySymbol rvtSymbol = null;

                // The SVG reference starts with '#', which is trimmed so it matches a symbol's
                // name.
                rvtSymbol = GetRvtFamilySymbol(use.SymbolId.Trim('#'), doc);

                if (rvtSymbol == null)
                {
                    // Location is the assembly file's path, so the first ".." steps to its folder
                    // and the second to that folder's parent. Example: C:\X\bin\A.dll resolves to
                    // C:\X\Resources\MapSymbols.
                    var path = System.IO.Path.GetFullPath(
                        System.IO.Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location, @"..\..\Resources\MapSymbols"));
                    path = System.IO.Path.Combine(path, use.SymbolId.Trim('#')) + ".rfa";

                    if (System.IO.File.Exists(path))
                    {
                        Document document = app.ActiveUIDocument.Document;
                        document.LoadFamilySymbol(path, use.SymbolId.Trim('#'), out rvtSymbol);
                    }
                    // If the symbol is neither in the document nor loadable, the use is logged and
                    // skipped without placing anything.
                    if (rvtSymbol == null)
                    {
                        Console.WriteLine("\nMissingSymbol:" + use.GetSymbolId());
                        continue;
                    }
                }

                // Revit requires a family symbol to be active before an instance of it can be
                // created.
                if (!rvtSymbol.IsActive)
                {
                    rvtSymbol.Activate();
                }

                // Each instance is placed in its own subtransaction inside CreateMap's
                // transaction.
                using (SubTransaction subTransaction = new SubTransaction(doc))
                {
                    subTransaction.Start();
                    FamilyInstance familyInstance = doc.Create.NewFamilyInstance(xyz, rvtSymbol, view);
                    if (familyInstance != null)
                    {
                        elements.Add(familyInstance.Id);
                    }

                    subTransaction.Commit();
                }
            }
        }

        /// <summary>
        /// Return revit family symbol from document.
        /// </summary>
        /// <param name="symbolName"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        private FamilySymbol GetRvtFamilySymbol(string symbolName, Document document)
        {
            // Returns the first detail-component symbol whose name matches exactly, or null when
            // none exists. The lookup reads the class's doc field.
            var rvtFamilySymbols = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol))
                .OfCategory(BuiltInCategory.OST_DetailComponents).Where(x =>
                x.Name == symbolName);

            return rvtFamilySymbols.FirstOrDefault() as FamilySymbol;
        }

        /// <summary>
        /// Path contains same points?
        /// </summary>
        /// <param name="pointsSubpath"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        private bool AreSame(IEnumerable<Point> pointsSubpath, IEnumerable<Point> points)
        {

            var first = pointsSubpath.ToArray();
            var second = points.ToArray();
            // Paths match only if they have the same number of points and equal X and Y at every
            // index. The same points in reverse order do not match.
            if (first.Length.Equals(second.Length))
            {
                for (int i = 0; i < first.Length; i++)
                {
                    if (!first[i].X.Equals(second[i].X) ||
                        !first[i].Y.Equals(second[i].Y))
                        return false;
                }
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Create polyline from Svg path
        /// </summary>
        /// <param name="path"></param>
        /// <param name="svgOrigin"></param>
        /// <param name="lineStyle"></param>
        /// <param name="view"></param>
        /// <param name="elevation"></param>
        /// <returns></returns>
        private void CreatePolyline(Path path, Point svgOrigin,
            Transform transformation, ElementId lineStyle, View view, ICollection<ElementId> elements, double elevation = 0)
        {
            // Each segment runs from the current point back to the previous one. A path with one
            // point draws nothing, and a closed path with zero or one point gives a zero-length
            // closing segment, which ModelDetailLine rejects.
            XYZ firstP = XYZ.Zero;
            XYZ prevP = XYZ.Zero;

            bool isFirst = true;
            foreach (var p in path.GetPoints())
            {
                // Points are converted without the transformation so firstP and prevP stay in
                // unrotated SVG space; the rotation is applied only when a line is drawn.
                XYZ currentP = ConvertToXyz(p, svgOrigin, elevation);

                if (isFirst)
                {
                    firstP = currentP;
                    isFirst = false;
                }
                else
                {
                    ModelLine modelLine = ModelDetailLine(doc, transformation.OfPoint(currentP), transformation.OfPoint(prevP), lineStyle, view);
                    if (modelLine != null)
                        elements.Add(modelLine.Id);
                }

                prevP = currentP;
            }

            // A closed path gets a final segment from its last point back to its first.
            if (path.Closed)
            {
                ModelLine modelLine = ModelDetailLine(doc, transformation.OfPoint(prevP), transformation.OfPoint(firstP), lineStyle, view);
                if (modelLine != null)
                    elements.Add(modelLine.Id);
            }
        }

        /// <summary>
        /// converts RGB value into Revit color
        /// </summary>
        /// <param name="rgb"></param>
        /// <returns></returns>
        private int GetRvtColor(string rgb)
        {
            // Expects "r,g,b". Any other number of parts gives 0, which is black; a part outside
            // 0–255 makes Convert.ToByte throw.
            string[] array = rgb.Split(',');

            if (array.Count() != 3)
            {
                return 0;
            }
            // ToWin32 packs the colour as R + G*256 + B*65536. Example: "255,0,0" gives 255, and
            // "0,0,255" gives 16711680.
            return System.Drawing.ColorTranslator.ToWin32(System.Drawing.Color.FromArgb(Convert.ToByte(array[0]), Convert.ToByte(array[1]), Convert.ToByte(array[2])));
        }

        /// <summary>
        /// Creates Line Style
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="name"></param>
        /// <param name="color"></param>
        /// <param name="pen"></param>
        /// <returns></returns>
        private ElementId CreateLineStyle(Document doc, string name, string color = "0,0,0", int pen = 1)
        {
            //Get the Lines Category
            Category objectStyleParent = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines);

            //Check if the Category already have the Desire Name
            Category t;

            // Names are compared with ordinal, case-sensitive equality. An existing subcategory is
            // returned as is, and its colour is not updated.
            foreach (Category cat in objectStyleParent.SubCategories)
            {
                if (string.Equals(cat.Name, name))
                {
                    return cat.GetGraphicsStyle(GraphicsStyleType.Projection).Id;
                }
            }

            using (SubTransaction subTransaction = new SubTransaction(doc))
            {
                subTransaction.Start();
                t = doc.Settings.Categories.NewSubcategory(objectStyleParent, name);
                string[] array = color.Split(',');
                // The colour is applied only when the string has exactly three comma-separated
                // parts; otherwise the new subcategory keeps Revit's default colour.
                if (array.Count() == 3)
                {
                    t.LineColor = new Color(Convert.ToByte(array[0]), Convert.ToByte(array[1]), Convert.ToByte(array[2]));
                }

                subTransaction.Commit();
            }

            // The projection graphics style id is returned because ModelDetailLine assigns line
            // styles through that element.
            return t.GetGraphicsStyle(GraphicsStyleType.Projection).Id;
        }

        /// <summary>
        /// Creates Text Style 
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="name"></param>
        /// <param name="height"></param>
        /// <param name="fontName"></param>
        /// <param name="color"></param>
        /// <param name="bold"></param>
        /// <param name="italic"></param>
        /// <returns></returns>
        private ElementId CreateTextStyle(Document doc, string name, double height,
            string fontName = "Arial", string color = "0,0,0", bool bold = false, bool italic = false)
        {
            // An existing type with this name is returned unchanged, so later groups with the same
            // key reuse the first type's settings.
            Element alreadyExistingStyle = new FilteredElementCollector(doc)
                .OfClass(typeof(TextNoteType)).ToElements().Where(x => x.Name.Equals(name)).FirstOrDefault();

            if (alreadyExistingStyle != null)
            {
                // if exists return its Id
                return alreadyExistingStyle.Id;
            }

            // The first text note type found serves as the template. Its settings are overwritten
            // below, so which type it is only matters for parameters not set here.
            Element defaultStyle = new FilteredElementCollector(doc)
                .OfClass(typeof(TextNoteType)).ToElements().FirstOrDefault();


            TextNoteType txt;
            using (SubTransaction subTransaction = new SubTransaction(doc))
            {
                subTransaction.Start();
                // Duplicate makes a new type with the key as its name, and every parameter below
                // is set on that copy.
                txt = (defaultStyle as ElementType).Duplicate(name) as TextNoteType;
                txt.get_Parameter(BuiltInParameter.LINE_COLOR).Set(GetRvtColor(color));
                txt.get_Parameter(BuiltInParameter.TEXT_WIDTH_SCALE).Set(1.0);
                txt.get_Parameter(BuiltInParameter.TEXT_FONT).Set(fontName);
                txt.get_Parameter(BuiltInParameter.TEXT_STYLE_ITALIC).Set(Convert.ToInt16(italic));
                txt.get_Parameter(BuiltInParameter.LEADER_OFFSET_SHEET).Set(Utils.ConvertToInches(2));
                txt.get_Parameter(BuiltInParameter.TEXT_STYLE_UNDERLINE).Set(0);
                txt.get_Parameter(BuiltInParameter.TEXT_BACKGROUND).Set(0);
                txt.get_Parameter(BuiltInParameter.LEADER_ARROWHEAD).Set(ElementId.InvalidElementId);
                txt.get_Parameter(BuiltInParameter.LINE_PEN).Set(1);
                txt.get_Parameter(BuiltInParameter.TEXT_STYLE_BOLD).Set(Convert.ToInt16(bold));
                txt.get_Parameter(BuiltInParameter.TEXT_TAB_SIZE).Set(Utils.ConvertToInches(12) / 100);
                // The SVG font height is converted through ConvertToInches before it is stored as
                // the text size.
                txt.get_Parameter(BuiltInParameter.TEXT_SIZE).Set(Utils.ConvertToInches(height));
                txt.get_Parameter(BuiltInParameter.TEXT_BOX_VISIBILITY).Set(0);
                subTransaction.Commit();
            }

            return txt.Id;
        }
        /// <summary>
        /// Transform from svg point coordinates to Revit coordinates.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="elevation"></param>
        /// <param name="multiply"></param>
        /// <returns></returns>
        private XYZ ConvertToXyz(Point point, Point origin, double elevation = 0, int multiply = 1000)
        {
            // The offset from the SVG origin is multiplied by 1000 before conversion. Example: X
            // 12.5 with origin 10 gives 2.5 * 1000 = 2500, which is passed to ConvertToInches. Z
            // is taken as given.
            return new XYZ(
                Utils.ConvertToInches((point.X - origin.X) * multiply),
                Utils.ConvertToInches((point.Y - origin.Y) * multiply),
                elevation);
        }

        /// <summary>
        /// Transform from X Y svg point coordinates to Revit coordinates.
        /// </summary>
        /// <param name="point"></param>
        /// <param name="elevation"></param>
        /// <param name="multiply"></param>
        /// <returns></returns>
        private XYZ ConvertToXyz(double x, double y, Point origin, double elevation = 0, int multiply = 1000)
        {
            // Same conversion as the Point overload, for callers that have bare X and Y values,
            // such as labels and symbol uses.
            return new XYZ(
                Utils.ConvertToInches((x - origin.X) * multiply),
                Utils.ConvertToInches((y - origin.Y) * multiply),
                elevation);
        }

        /// <summary>
        /// Creates ModelLine at specific points.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="p"></param>
        /// <param name="t"></param>
        /// <param name="lineStyle"></param>
        /// <param name="view"></param>
        /// <returns></returns>
        private ModelLine ModelDetailLine(Document doc, XYZ p, XYZ t, ElementId lineStyle, View view)
        {
            // Segments shorter than Revit's short-curve tolerance are skipped with a null result,
            // since Line.CreateBound cannot make curves that short. Callers add only non-null
            // results.
            if (p.DistanceTo(t) < doc.Application.ShortCurveTolerance)
                return null;

            var line = Line.CreateBound(p, t);
            // The curve is placed on the view's sketch plane, so it lies at the plane of the
            // view's level.
            var modelCurve = doc.Create.NewModelCurve(line, view.SketchPlane);
            var ml = modelCurve as ModelLine;

            // With no line style id, the line keeps the default style of a new model curve.
            if (lineStyle != null)
                ml.LineStyle = doc.GetElement(lineStyle);

            return ml;
        }

        #region Create map view level

        /// <summary>
        /// Creates ViewPlan level representing map level.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elevation"></param>
        /// <param name="viewFamily"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        private View CreateViewLevel(string name, double elevation, ViewFamily viewFamily = ViewFamily.StructuralPlan, int scale = 200)
        {
            // The first plan view with this exact name is reused, so repeated runs draw into the
            // same view.
            var views = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewPlan)).Cast<ViewPlan>().Where(x => x.Name == name);
            ViewPlan view = null;

            using (SubTransaction subTransaction = new SubTransaction(doc))
            {
                subTransaction.Start();

                if (views.Count() > 0)
                {
                    view = views.FirstOrDefault();
                }
                else
                {
                    view = CreateView(name, elevation, scale);
                }

                // The crop region is switched on when the parameter exists and is writable, for
                // both reused and new views.
                var cropP = view.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION);
                if (cropP != null && !cropP.IsReadOnly)
                {
                    cropP.Set(1);
                }

                subTransaction.Commit();
            }

            return view;
        }

        /// <summary>
        /// Creates new ViewPlan using preferred family view of view type.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elevation"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        private ViewPlan CreateView(string name, double elevation, int scale)
        {
            // First throws if the document has no structural plan view type. The viewFamily
            // parameter of CreateViewLevel is not used here.
            var viewType = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().First(t => t.ViewFamily == ViewFamily.StructuralPlan);

            // A level is reused only if both its elevation and its name match exactly; otherwise a
            // new level is created.
            var level = new FilteredElementCollector(doc)
                .OfClass(typeof(Level)).Cast<Autodesk.Revit.DB.Level>().Where(x => x.Elevation == elevation && x.Name == name).FirstOrDefault();

            if (level == null)
                level = CreateLevel(name, elevation);

            var plan = ViewPlan.Create(doc, viewType.Id, level.Id);
            plan.Name = name;
            plan.Scale = scale;

            // Clearing the template keeps template settings from overriding the scale and
            // visibility set here. The project base point category is then made visible.
            plan.ViewTemplateId = ElementId.InvalidElementId;
            plan.SetCategoryHidden(doc.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectBasePoint).Id, false);

            return plan;
        }

        /// <summary>
        /// Creates new level.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="elevation"></param>
        /// <returns></returns>
        private Level CreateLevel(string name, double elevation)
        {
            var cadastreLevel = Level.Create(doc, elevation);
            if (cadastreLevel == null)
            {
                // A null level is turned into an exception with a localized message instead of
                // being returned.
                throw new System.Exception(LocalizedStrings.ErrLevelCreated);
            }
            cadastreLevel.Name = name;
            return cadastreLevel;
        }
        #endregion

        public void Dispose()
        {
            // Releases the progress form in the same way as DestroyProgressForm.
            if (progressForm != null)
            {
                progressForm.Close();

                if (!progressForm.IsDisposed)
                    progressForm.Dispose();
            }
        }

        /// <summary>
        /// Place an orthoimage from svg into the view at the translation of its group
        /// </summary>
        /// <param name="image">svg image with the path to the image file</param>
        /// <param name="group">group holding translation, rotation and scale of the image</param>
        /// <param name="origin"></param>
        /// <param name="doc"></param>
        /// <param name="view"></param>
        /// <param name="elevation"></param>
        private void PlaceOrthoImage(SvgImage image, Group group, Point origin, Document doc, View view, double elevation = 0)
        {
            var imagePath = image.ImageFilePath;

            var trans = group.GetTranslation();

            // A group without a translation places the image at SVG (0,0).
            if (trans == null)
                trans = new Point();

            var rot = group.GetRotation();

            double scaleX = 1;
            double scaleY = 1;

            var scale = group.GetScale();
            // Without a scale, both factors stay 1.
            if (scale != null)
            {
                scaleX = scale.X;
                scaleY = scale.Y;
            }

            //used if import at 0,0 and rotate around project location angle
            var angle = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero).Angle;
            Transform rotation = Transform.CreateRotation(XYZ.BasisZ, -angle);

            //import location in meters - svg points are also metric
            var localOrigin = rotation.OfPoint(new XYZ(Utils.ConvertMetersToInches(trans.X - origin.X), Utils.ConvertMetersToInches(trans.Y - origin.Y), elevation));

            // Images are imported as image types. Prepare a set of options - RefPoint, 
            //as well as the file location - to create an image type from.
            ImageImportOptions imageImportOptions = new ImageImportOptions();
            imageImportOptions.RefPoint = localOrigin;
            Element element = null;
            // Import returns false when the image cannot be imported, and then no size or rotation
            // is applied.
            bool importImageActivity = doc.Import(imagePath, imageImportOptions, view, out element);

            if (importImageActivity)
            {
                // Absolute values are used so that a negative scale factor still gives a positive
                // sheet width and height.
                element.get_Parameter(BuiltInParameter.RASTER_SHEETWIDTH).Set(Math.Abs(Utils.ConvertMetersToInches(image.Width * scaleX)));
                element.get_Parameter(BuiltInParameter.RASTER_SHEETHEIGHT).Set(Math.Abs(Utils.ConvertMetersToInches(image.Height * scaleY)));

                // The rotation turns about a vertical axis through the reference point, with its
                // sign reversed. The 10-unit Z offset only gives the axis line a length.
                if (Math.Abs(rot) > 0)
                {
                    var start = localOrigin;
                    var end = new XYZ(start.X, start.Y, start.Z + 10);
                    Line line = Line.CreateBound(start, end);

                    element.Location.Rotate(line, -rot);
                }
            }
        }
    }
}
