using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Solveria.Tests
{
    /// <summary>The TalriTor project tools run as commands (T1-T5).</summary>
    [Collection("addin")]
    public class ToolsTests
    {
        readonly AddinFixture addin;

        public ToolsTests(AddinFixture addin)
        {
            this.addin = addin;
        }

        // T1, T2: the layers tag on a picked wall, then the updater rewrites the texts when the wall type's layers change.
        [Fact]
        public void LayersTagIsPlacedAndFollowsTheWallType()
        {
            Document doc = addin.OpenSample();
            // The pick prompt is answered with element 50, the wall that the placed tag must
            // reference below.
            addin.Host.AnswerPick("50");
            Assert.Equal(Result.Succeeded, addin.Host.RunCommand("TalriTor.LayersTag.CmdLayersTag"));
            WallType type = (WallType)doc.GetElement(new ElementId(40L));
            // Read and changed on the Revit main thread: the add-in's own events may still be changing the model.
            addin.Host.Invoke(() =>
            {
                // The material names are padded so the thicknesses line up in one column; these
                // strings break if the padding width changes.
                Assert.Equal(new[] { "Plaster            15 mm", "Brick             300 mm", "EPS insulation    150 mm" },
                    Enumerable.Range(0, 3).Select(i => type.LookupParameter("layer_" + i).AsString()));
                IndependentTag tag = new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>().Single();
                Assert.Equal(new[] { new ElementId(50L) }, tag.GetTaggedLocalElementIds());
                // The tag type name follows the layer count: three layers give "03 layers", and
                // two give "02 layers" after the change below.
                Assert.Equal("03 layers", doc.GetElement(tag.GetTypeId()).Name);
                Assert.Equal("BT_Popisek_skladby", ((FamilySymbol)doc.GetElement(tag.GetTypeId())).Family.Name);

                using (Transaction t = new Transaction(doc, "layers"))
                {
                    t.Start();
                    CompoundStructure cs = type.GetCompoundStructure();
                    // Keeps only the first two layers. The updater rewrites the texts as this
                    // transaction commits, so the checks after it see the new values.
                    cs.SetLayers(cs.GetLayers().Take(2).ToList());
                    type.SetCompoundStructure(cs);
                    t.Commit();
                }
                Assert.Equal("Brick             300 mm", type.LookupParameter("layer_0").AsString());
                Assert.Equal("02 layers", doc.GetElement(tag.GetTypeId()).Name);
            });
            addin.Host.CloseDocument(doc);
        }

        // T3: with the window-sill setting on, a dimension to a window gets "height (sill)" below it, also when a dimension
        // with one reference is changed before it in the same transaction.
        [Fact]
        public void WindowDimensionGetsHeightAndSill()
        {
            SetSettings(true, "");
            Assert.Equal("1500 (900)", DimensionToWindow());
            Assert.Equal("1500 (900)", DimensionToWindow(true));
        }

        // T4: the settings dialog saves the window-height parameter name that the updater then uses.
        [Fact]
        public void SettingsDialogSavesTheHeightParameter()
        {
            SetSettings(false, "");
            List<string> seen = RunWithDialogs("TalriTor.Tools.Project.Setting.CmdSetting",
                f =>
                {
                    ((CheckBox)f.Controls["chkWindowSill"]).Checked = true;
                    f.Controls["cmbWinHeightParam"].Text = "Width";
                    ((Button)f.Controls["btnSave"]).PerformClick();
                },
                f => f.Close());
            // There is one entry per dialog answered: the settings form and the one closed by the
            // second step.
            Assert.Equal(2, seen.Count);
            // The first number now comes from the window's "Width" parameter (1200); the sill part
            // stays 900.
            Assert.Equal("1200 (900)", DimensionToWindow());
        }

        // T5: print setup lists the sheet sets and print settings and prints a set; a row without a printer is not printed.
        [Fact]
        public void PrintSetupPrintsTheCompleteRows()
        {
            Document doc = addin.OpenSample();
            List<string> seen = RunWithDialogs("TalriTor.SetPrinter.CmdSetPrinter",
                f =>
                {
                    // Column 0 holds the sheet set, 1 the printer and 2 the print setting, as the
                    // rows added below assume.
                    DataGridView grid = (DataGridView)f.GetType().GetProperty("DataView").GetValue(f);
                    Assert.Equal(new[] { "Plans", "Details" }, (List<string>)f.GetType().GetProperty("ItemList").GetValue(f));
                    Assert.Equal(new[] { "A3 landscape" }, ((DataGridViewComboBoxColumn)grid.Columns[2]).DataSource as List<string>);
                    DataGridViewComboBoxColumn printers = (DataGridViewComboBoxColumn)grid.Columns[1];
                    // A combo column bound to a DataSource rejects changes to Items, and a cell
                    // value must be one of its items, so the binding is dropped before "PDF" is
                    // added.
                    printers.DataSource = null;
                    printers.Items.Add("PDF");
                    grid.Rows.Add("Plans", "PDF", "A3 landscape");
                    // This row has no printer, so it must show up in the report instead of being
                    // printed.
                    grid.Rows.Add("Details", null, "A3 landscape");
                    ((Button)f.Controls["btnPrint"]).PerformClick();
                },
                f => f.Close(),
                f => f.Close());
            // the report (localization codes in the tests): one set printed, one line for the row without a printer
            Assert.Equal("INFO: NumberOfSetsPrinted\n\nNotPrinted", seen[1]);
            // The print jobs are kept in a non-public field of the document and are read here
            // through reflection.
            IList jobs = (IList)typeof(Document).GetField("PrintJobs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(doc);
            // The "Plans" set gives two jobs, each with the row's printer and setting; nothing
            // comes from "Details".
            Assert.Equal(new[] { "A101 - Plans|PDF|A3 landscape", "Level 1|PDF|A3 landscape" }, jobs.Cast<object>().Select(j =>
                string.Join("|", new[] { "ViewName", "PrinterName", "PrintSettingName" }.Select(n => j.GetType().GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(j)))));
            addin.Host.CloseDocument(doc);
        }

        static void SetSettings(bool windowSill, string winHeightParam)
        {
            // The values are changed in memory only and never saved, so each test first sets both
            // values it depends on.
            SettingsBase settings = (SettingsBase)typeof(TalriTor.App).Assembly.GetType("TalriTor.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["WindowSill"] = windowSill;
            settings["WinHeightParam"] = winHeightParam;
        }

        /// <summary>
        /// A dimension between both sides of the window in the floor plan of a fresh sample; its text below. With
        /// oneReferenceFirst the sample holds a dimension with one reference, and a second transaction changes it, then
        /// clears the new dimension's text.
        /// </summary>
        string DimensionToWindow(bool oneReferenceFirst = false)
        {
            Document doc = addin.OpenSample(model =>
            {
                // Adds dimension 98 in view 21 to the sample's model, with a single reference to
                // window 81.
                if (oneReferenceFirst)
                {
                    ((JArray)model["elements"]).Add(JObject.FromObject(new { id = 98, @class = "Dimension", ownerViewId = 21, data = new { references = new[] { new { id = 81 } } } }));
                }
            });
            Element window = doc.GetElement(new ElementId(81L));
            ReferenceArray refs = new ReferenceArray();
            refs.Append(new Reference(window));
            // Both references come from window 81, since a dimension needs at least two.
            refs.Append(new Reference(window));
            Dimension dim = addin.Host.Invoke(() =>
            {
                using (Transaction t = new Transaction(doc, "dimension"))
                {
                    t.Start();
                    // The coordinates are in Revit internal units (feet).
                    Dimension d = doc.Create.NewDimension(doc.ActiveView, Line.CreateBound(new XYZ(33, 9, 0), new XYZ(33, 13, 0)), refs);
                    t.Commit();
                    return d;
                }
            });
            if (oneReferenceFirst)
            {
                addin.Host.Invoke(() =>
                {
                    using (Transaction t = new Transaction(doc, "both"))
                    {
                        t.Start();
                        ((Dimension)doc.GetElement(new ElementId(98L))).Below = "x";
                        // The one-reference dimension is changed first in this same transaction;
                        // the result must still be the updater's text, not this empty string.
                        dim.Below = "";
                        t.Commit();
                    }
                });
            }
            // This is read after the transaction, so it holds the text the updater left.
            string below = dim.Below;
            addin.Host.CloseDocument(doc);
            return below;
        }

        /// <summary>
        /// Runs a command whose WinForms dialogs are answered from another thread: each step acts on the next dialog on top
        /// (on the UI thread); returns the title and message of each dialog seen.
        /// </summary>
        List<string> RunWithDialogs(string command, params Action<Form>[] steps)
        {
            List<string> seen = new List<string>();
            Thread answer = new Thread(() =>
            {
                Form last = null;
                foreach (Action<Form> step in steps)
                {
                    Form form = null;
                    // Up to 200 polls of 100 ms each, about 20 s, are made for each dialog.
                    for (int i = 0; i < 200 && form == null; i++)
                    {
                        Thread.Sleep(100);
                        // OpenForms is enumerated off the UI thread and can change meanwhile,
                        // which throws InvalidOperationException; the next poll retries.
                        try
                        {
                            // The last visible form is the newest one on top. The form just
                            // answered is skipped, so a closing dialog is not handled twice.
                            form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f != last);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                    if (form == null)
                    {
                        // Giving up leaves the later steps unrun; the test then fails on what was
                        // seen, not here.
                        return;
                    }
                    last = form;
                    // BeginInvoke runs the step on the form's UI thread without waiting, so this
                    // thread can start looking for the next dialog.
                    form.BeginInvoke((Action)(() =>
                    {
                        // Only message boxes have msgbox_text; for other forms the entry is just
                        // the title followed by ": ".
                        seen.Add(form.Text + ": " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form));
                        step(form);
                    }));
                }
            }) { IsBackground = true };
            answer.Start();
            Assert.Equal(Result.Succeeded, addin.Host.RunCommand(command));
            // The wait is bounded, and the thread is a background thread, so one left polling does
            // not keep the process alive.
            answer.Join(1000);
            return seen;
        }
    }
}
