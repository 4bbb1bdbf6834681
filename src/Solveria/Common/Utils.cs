/*
 * Static helpers for Revit unit conversion, turning a GDI bitmap into a WPF BitmapSource, showing
 * dialogs and finding an element by name. The unit helpers all delegate to UnitUtils: some convert
 * out of Revit's internal units (feet based), others convert into feet or internal units.
 */
using System.Collections.Generic;
using System;
using System.Windows.Media.Imaging;
using System.Drawing;
using Autodesk.Revit.DB;
using System.Windows.Interop;
using System.Windows;

namespace Solveria.Common
{
    public class Utils
    {
        /// <summary>
        /// The input is in internal units (feet) despite the parameter name, e.g. 1.0 gives 304.8.
        /// </summary>
        public static double ConvertToMillimeters(double inches)
        {
            return UnitUtils.ConvertFromInternalUnits(inches, UnitTypeId.Millimeters);
        }

        /// <summary>
        /// Internal feet to meters, e.g. 1.0 gives 0.3048.
        /// </summary>
        public static double ConvertToMeters(double inches)
        {
            return UnitUtils.ConvertFromInternalUnits(inches, UnitTypeId.Meters);
        }

        /// <summary>
        /// Millimeters to feet, e.g. 304.8 gives 1.0.
        /// </summary>
        public static double ConvertToInches(double milimeters)
        {
            return UnitUtils.Convert(milimeters, UnitTypeId.Millimeters, UnitTypeId.FeetFractionalInches);
        }

        public static double ConvertMetersToInches(double meters)
        {
            return UnitUtils.Convert(meters, UnitTypeId.Meters, UnitTypeId.FeetFractionalInches);
        }

        /// <summary>
        /// Kilograms per square meter to internal units per square foot, e.g. 1.0 gives about
        /// 0.0929.
        /// </summary>
        public static double ConvertToKilogramSquareFeets(double kilogramSquareMeters)
        {
            return UnitUtils.ConvertToInternalUnits(kilogramSquareMeters, UnitTypeId.KilogramsPerSquareMeter);
        }

        /// <summary>
        /// Internal square feet to square meters, e.g. 1.0 gives about 0.0929.
        /// </summary>
        public static double ConvertToM2(double value)
        {
            return UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.SquareMeters);
        }

        /// <summary>
        /// Internal cubic feet to cubic meters.
        /// </summary>
        public static double ConvertToM3(double value)
        {
            return UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.CubicMeters);
        }

        [System.Runtime.InteropServices.DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource ConvertFromImage(Bitmap image)
        {
            // GetHbitmap allocates an unmanaged GDI handle that the finally block releases whether
            // or not the conversion succeeds.
            IntPtr hBitmap = image.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                            hBitmap,
                            IntPtr.Zero,
                            System.Windows.Int32Rect.Empty,
                            System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        public static void ShowRevitDialog(string title, string mainHeader, string content)
        {
            Autodesk.Revit.UI.TaskDialog td = new Autodesk.Revit.UI.TaskDialog(title);
            td.MainInstruction = mainHeader;
            td.MainContent = content;
            // Stops Revit from prefixing the dialog title with the add-in name.
            td.TitleAutoPrefix = false;
            td.Show();
        }

        public static void ShowErrorDialog(string message)
        {
            // Uses a WinForms message box with a localized title rather than a Revit TaskDialog.
            System.Windows.Forms.MessageBox.Show(message, LocalizedStrings.Error, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        public static void ShowWarningDialog(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, LocalizedStrings.Caution, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
        }

        public static void ShowInfoDialog(string message)
        {
            System.Windows.Forms.MessageBox.Show(message, LocalizedStrings.Info, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Scans every element of class T and returns the first whose name matches exactly
        /// (case-sensitive), or null when none does.
        /// </summary>
        public static ElementId FindElementIdByName<T>(Document doc, string name) where T : Element
        {
            FilteredElementCollector fec = new FilteredElementCollector(doc);
            IList<Element> collector = fec.OfClass(typeof(T)).ToElements();
            foreach (Element element in collector)
            {
                if (element.Name == name)
                    return element.Id;
            }
            return null;
        }
    }
}
