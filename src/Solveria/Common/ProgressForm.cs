/*
 * Shows a modeless progress window owned by the Revit main window, with a bar and a label that
 * shows a percentage through an optional format string. Callers create it with a maximum, advance
 * it with Increment or SetValue, and end with CloseForm, which fills the bar, waits briefly and
 * closes. Application.DoEvents keeps the window repainting during long work, but it is pumped only
 * on threads that have a SynchronizationContext.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Solveria.Addon;

namespace Solveria.Common
{
    public class ProgressForm : Form
    {
        private string format;
        public string Format { set { format = value; } }
        /// <summary>
        /// A value of -1 means nothing has been set yet. SetValue uses this field to skip repeated
        /// values and to bring the form to the front on the first call.
        /// </summary>
        private int m_lastValue = -1;

        private bool IsCurrentThreadUI()
        {
            if (SynchronizationContext.Current != null)
                return true;

            return false;
        }
        public ProgressForm(string format, int max, string caption = "SolveRia Tools", bool aDoEvents = true)
        {
            this.m_lastValue = -1;
            RevitAddon.SetCurrentThreadCulture();
            this.format = format;
            InitializeComponent();
            ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            Text = caption;
            // A null format shows the caption; otherwise the format is filled with 0 as its
            // percentage.
            label1.Text = format == null ? caption : string.Format(format, 0);
            progressBar1.Minimum = 0;
            progressBar1.Maximum = max;
            progressBar1.Value = 0;
            Show(RevitAddon.MainWindow);
            if (aDoEvents && IsCurrentThreadUI())
            {
                Application.DoEvents();
            }
        }
        /// <summary>
        /// Errors, such as a value above Maximum, are written to the console instead of thrown.
        /// </summary>
        public void Increment(int value = 1)
        {
            try
            {
                SetValue(progressBar1.Value + value);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public void SetValue(int value, bool aDoEvents = true)
        {
            if (m_lastValue == value) return;
            if (m_lastValue == -1) this.BringToFront();
            m_lastValue = value;
            if (value != -1)
            {
                var oldValue = progressBar1.Value;
                progressBar1.Value = value;
                if (format != null && progressBar1.Maximum != 0)
                {
                    // Integer percentage: value 25 with Maximum 200 gives 2500 / 200 = 12.
                    label1.Text = string.Format(format, (progressBar1.Value * 100) / progressBar1.Maximum);
                }
                if ((oldValue != value) && aDoEvents && IsCurrentThreadUI())
                {
                    Application.DoEvents();
                }
            }
        }

        public void SetValue(int value, int max)
        {
            // Maximum is set first, so the new value is checked against the new limit.
            if (m_lastValue == value && max == progressBar1.Maximum) return;
            progressBar1.Maximum = max;
            SetValue(value, true);
        }
        public void Finish()
        {
            progressBar1.Value = progressBar1.Maximum;
            if (IsCurrentThreadUI())
            {
                progressBar1.Refresh();
                Application.DoEvents();
            }
            // Leaves the full bar visible for 300 ms before the caller closes the form.
            Thread.Sleep(300);
        }

        public void CloseForm()
        {
            if (Visible)
            {
                this.InvokeOnUiThreadIfRequired(() =>
                {
                    Finish();
                    Close();
                });
            }
        }

        #region UI

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Name = "label1";
            // 
            // ProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = false;
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;
        #endregion
    }
}
