// Part of the Revit API stand-in: Autodesk.Revit.DB.PrintManager, PrintSetup, PrintSetting, IPrintSetting, PrintRange.
// Nothing is printed: SubmitPrint records the job (printer, view, print setting) in the document's print log
// (Document.PrintJobs) and writes one line to the console.
//
// PrintSetting Data: "paperSize", "orientation", "zoom" (free-form settings kept as given).
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public enum PrintRange
    {
        Current = 0,
        Select = 2,
    }

    public interface IPrintSetting
    {
        string Name { get; }
    }

    public partial class PrintSetting : Element, IPrintSetting
    {
        internal PrintSetting(Document document) : base(document)
        {
        }
    }

    /// <summary>The unsaved ("in-session") print setting of a document.</summary>
    public partial class InSessionPrintSetting : IPrintSetting
    {
        internal InSessionPrintSetting()
        {
        }

        public string Name => "<In-Session>";
    }

    /// <summary>One submitted print job.</summary>
    internal sealed class PrintJob
    {
        internal string PrinterName;
        internal ElementId ViewId;
        internal string ViewName;
        internal string PrintSettingName;
        internal PrintRange Range;
        internal DateTime Time;
    }

    public partial class PrintSetup : IDisposable
    {
        private readonly Document doc;

        internal PrintSetup(Document doc)
        {
            this.doc = doc;
        }

        public IPrintSetting CurrentPrintSetting
        {
            get => doc.PrintState.Pending ?? doc.PrintState.Applied ?? doc.PrintState.InSession;
            set
            {
                if (value == null)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentNullException("value");
                }
                if (value is PrintSetting ps && ps.Document != doc)
                {
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The print setting belongs to another document.", "value");
                }
                doc.PrintState.Pending = value;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas in Revit it releases the object's native
        /// resources at once.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public partial class PrintManager : IDisposable
    {
        private readonly Document doc;

        internal PrintManager(Document doc)
        {
            this.doc = doc;
        }

        public PrintRange PrintRange
        {
            get => doc.PrintState.Range;
            set => doc.PrintState.Range = value;
        }

        public string PrinterName => doc.PrintState.Printer ?? (doc.PrintState.Printer = SystemDefaultPrinter());

        public PrintSetup PrintSetup => new PrintSetup(doc);

        /// <summary>Chooses the printer (any installed printer; every name when the system lists none).</summary>
        public void SelectNewPrintDriver(string strPrinterName)
        {
            if (string.IsNullOrEmpty(strPrinterName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The printer name is empty.", "strPrinterName");
            }
            List<string> installed = InstalledPrinters();
            if (installed.Count > 0 && !installed.Contains(strPrinterName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The printer \"" + strPrinterName + "\" is not installed.", "strPrinterName");
            }
            doc.PrintState.Printer = strPrinterName;
        }

        /// <summary>Makes the pending print setup current.</summary>
        public void Apply()
        {
            if (doc.PrintState.Pending != null)
            {
                doc.PrintState.Applied = doc.PrintState.Pending;
                doc.PrintState.Pending = null;
            }
        }

        public bool SubmitPrint(View view)
        {
            if (view == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException("view");
            }
            if (!view.CanBePrinted)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The view cannot be printed.");
            }
            Record(view);
            return true;
        }

        private void Record(View view)
        {
            IPrintSetting setting = doc.PrintState.Applied ?? doc.PrintState.InSession;
            var job = new PrintJob
            {
                PrinterName = PrinterName,
                ViewId = view?.Id ?? ElementId.InvalidElementId,
                ViewName = view?.Name ?? "",
                PrintSettingName = setting.Name,
                Range = PrintRange,
                Time = DateTime.Now,
            };
            doc.PrintJobs.Add(job);
            Console.WriteLine("Print: \"{0}\" on \"{1}\" with \"{2}\"", job.ViewName, job.PrinterName, job.PrintSettingName);
        }

        internal static List<string> InstalledPrinters()
        {
            var res = new List<string>();
            try
            {
                foreach (string p in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                {
                    res.Add(p);
                }
            }
            catch (Exception)
            {
                // No printing system (e.g. no CUPS or libgdiplus): no list.
            }
            return res;
        }

        private static string SystemDefaultPrinter()
        {
            try
            {
                return new System.Drawing.Printing.PrinterSettings().PrinterName ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Per-document print state (not saved in the model file).</summary>
    internal sealed class DocumentPrintState
    {
        internal PrintRange Range = PrintRange.Current;
        internal string Printer;
        internal IPrintSetting Pending;
        internal IPrintSetting Applied;
        internal readonly InSessionPrintSetting InSession = new InSessionPrintSetting();
    }
}
