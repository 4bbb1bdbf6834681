using System;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solveria.Tests
{
    // E1: windows whose user data synchronises them to wall 51 follow it (ElementSynchronizer, run by the updater).
    [Collection("addin")]
    public class SynchroniserTests
    {
        const double X = 32.80839895013123, M = 1 / 0.3048;
        readonly AddinFixture addin;

        public SynchroniserTests(AddinFixture addin)
        {
            this.addin = addin;
        }

        // A sample copy with three free windows at the wall's middle, 1 m along X: 900 follows position, heading and existence;
        // 901 length (into "Sync Length") and height; 902 heading only. Opened with them, so DocumentOpened runs Init.
        Document Open() => addin.OpenSample(model =>
        {
            model["nextId"] = 1000;
            string position = "SyncPosition=\"LCS\" PositionOrigin=\"0.5\" PositionOffsetX=\"1\" SyncHeading=\"true\" SyncExistence=\"true\"";
            string size = "SyncLength=\"true\" SyncLengthParameter=\"Sync Length\" SyncHeight=\"true\"";
            foreach (var (id, sync) in new[] { (900, position), (901, size), (902, "SyncHeading=\"true\"") })
            {
                string ud = "<SolveRiaUserData version=\"1\"><ElementSynchronization ParentElement=\"51\" " + sync + "/></SolveRiaUserData>";
                ((JArray)model["elements"]).Add(JObject.FromObject(new
                {
                    id, @class = "FamilyInstance", name = "Window 1200x1500", category = -2000014, typeId = 73, levelId = 10,
                    data = new { point = new[] { X + M, 9.842519685039369, 0 }, rotation = Math.PI / 2 },
                    @params = new[] { new { bip = (int?)null, name = "Sync Length", storage = "Double", value = 0.0, spec = "autodesk.spec.aec:length-2.0.0" } },
                    entities = new JObject { ["a01429bf-023b-4919-ad76-f126b17c6a9d"] = new JObject { ["solveria_data"] = ud } },
                }));
            }
        });

        void Change(Document doc, Action<Wall> change)
        {
            addin.Host.Invoke(() =>
            {
                using (Transaction t = new Transaction(doc, "test"))
                {
                    t.Start();
                    change((Wall)doc.GetElement(new ElementId(51)));
                    t.Commit();
                }
            });
        }

        static XYZ Point(Document doc, int id) => ((LocationPoint)doc.GetElement(new ElementId(id)).Location).Point;

        [Fact]
        public void ChildFollowsMoveAndRotation()
        {
            Document doc = Open();
            XYZ before = Point(doc, 900);
            Change(doc, w => ElementTransformUtils.MoveElement(doc, w.Id, new XYZ(3, 2, 0)));
            Assert.True(Point(doc, 900).IsAlmostEqualTo(before + new XYZ(3, 2, 0)), Point(doc, 900).ToString());

            // Turned by 90 degrees about its start: the wall runs along -X, the window turns with it and keeps its place.
            Change(doc, w => ElementTransformUtils.RotateElement(doc, w.Id, Line.CreateBound(new XYZ(X + 3, 2, 0), new XYZ(X + 3, 2, 1)), Math.PI / 2));
            var child = (FamilyInstance)doc.GetElement(new ElementId(900));
            Assert.True(child.HandOrientation.IsAlmostEqualTo(-XYZ.BasisX), child.HandOrientation.ToString());
            Assert.True(Point(doc, 900).IsAlmostEqualTo(new XYZ(X + 3 - 9.842519685039369 + M, 2, 0)), Point(doc, 900).ToString());
            // heading only: turned about its own place
            Assert.True(Point(doc, 902).IsAlmostEqualTo(before), Point(doc, 902).ToString());
            Assert.True(((FamilyInstance)doc.GetElement(new ElementId(902))).HandOrientation.IsAlmostEqualTo(-XYZ.BasisX));
            addin.Host.CloseDocument(doc);
        }

        [Fact]
        public void ChildTakesLengthAndHeight()
        {
            Document doc = Open();
            Change(doc, w => ((LocationCurve)w.Location).Curve = Line.CreateBound(new XYZ(X, 0, 0), new XYZ(X, 25, 0)));
            Change(doc, w => w.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(12.0));
            var child = doc.GetElement(new ElementId(901));
            Assert.Equal(25, child.LookupParameter("Sync Length").AsDouble(), 6);
            Assert.Equal(12, child.get_Parameter(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM).AsDouble(), 6);
            Assert.Equal(0, doc.GetElement(new ElementId(900)).LookupParameter("Sync Length").AsDouble());
            addin.Host.CloseDocument(doc);
        }

        [Fact]
        public void DeletedParentTakesChildrenSyncedByExistence()
        {
            Document doc = Open();
            addin.Host.Invoke(() =>
            {
                using (Transaction t = new Transaction(doc, "test"))
                {
                    t.Start();
                    doc.Delete(new ElementId(51));
                    t.Commit();
                }
            });
            Assert.Null(doc.GetElement(new ElementId(900)));
            Assert.NotNull(doc.GetElement(new ElementId(901)));
            addin.Host.CloseDocument(doc);
        }
    }
}
