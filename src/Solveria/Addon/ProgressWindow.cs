/*
 * Shows progress of the base progress window through a Common.ProgressForm displaying a
 * percentage. Show only stores the caption and phase count. The first NewPhase creates the form,
 * and later phases reuse it with a new title and reset it to 0. SetValue scales values to 0–100,
 * and Hide or Close dispose of the form.
 */
using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using System.Windows.Forms;
using Autodesk.Revit.DB.IFC;
using System.Windows;
using MelroBex;

namespace Solveria.Addon
{
    class ProgressWindow : MelroBex.ProgressWindow
    {
        public Common.ProgressForm ProgressForm { get; set; }
        string caption;
        int phases, currentPhase;

        protected override int Hide()
        {
            if (ProgressForm != null)
            {
                ProgressForm.CloseForm();
                ProgressForm = null;
            }
            return 0;
        }

        public void Close()
        {
            Hide();
        }

        protected override int NewPhase(string aPhaseTitle)
        {
            currentPhase++;
            string format = aPhaseTitle + " {0}%";
            if (ProgressForm != null)
            {
                ProgressForm.Format = format;
                ProgressForm.SetValue(0, 100);
            }
            else { 
                ProgressForm = new Common.ProgressForm(format, 100, caption, false);
            }
            return 0;
        }


        protected override bool SetValue(double aValue, double aMinValue, double aMaxValue)
        {
            if (ProgressForm == null)
                return true;
            // For example, a value of 30 in the range 20..70 gives 20%; results outside 0..100 are
            // clamped.
            int val = (int)(100 * (aValue - aMinValue) / (aMaxValue - aMinValue));
            if (val < 0)
                val = 0;
            else if (val > 100)
                val = 100;
            ProgressForm.SetValue(val, false);
            return true;
        }

        protected override int Show(string aTitle, int aPhases)
        {
            caption = aTitle;
            phases = aPhases;
            currentPhase = 0;
            return 0;
        }
    }
}
