using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Solveria;
using RSettings = TalriTor.Properties.Settings;

namespace TalriTor.Tools.Project.Setting
{
    // Settings of the project tools: window sill dimensions on or off and the window and door parameters
    // holding the height (empty = the built-in height). The parameter lists offer the length parameters
    // of the windows and doors of the document; any name may be typed.
    public class SettingForm : System.Windows.Forms.Form
    {
        private readonly Document doc;

        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.CheckBox chkWindowSill;
        private System.Windows.Forms.Label lblWinHeightParam;
        internal System.Windows.Forms.ComboBox cmbWinHeightParam;
        private System.Windows.Forms.Label lblDoorHeightParam;
        internal System.Windows.Forms.ComboBox cmbDoorHeightParam;
        internal System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;

        public SettingForm(Autodesk.Revit.ApplicationServices.Application app, Document doc)
        {
            InitializeComponent();
            // the settings are the user's (TalriTor.Properties.Settings); the document only offers parameter names
            this.doc = doc;

            Text = LocalizedStrings.Project_settings;
            btnSave.Text = LocalizedStrings.BtnSaveSettings;
            btnCancel.Text = LocalizedStrings.BtnCancel;

            // The lists are filled before the saved values go into Text, so a saved name that no
            // element of this document carries still shows and is kept on save.
            cmbWinHeightParam.Items.AddRange(GetLengthParameterNames(BuiltInCategory.OST_Windows));
            cmbDoorHeightParam.Items.AddRange(GetLengthParameterNames(BuiltInCategory.OST_Doors));

            chkWindowSill.Checked = RSettings.Default.WindowSill;
            cmbWinHeightParam.Text = RSettings.Default.WinHeightParam;
            cmbDoorHeightParam.Text = RSettings.Default.DoorHeightParam;
        }

        // Names of the length parameters of the types and instances of the category.
        private string[] GetLengthParameterNames(BuiltInCategory category)
        {
            // SortedSet drops names repeated across elements and types and keeps the list sorted.
            SortedSet<string> names = new SortedSet<string>();
            // Without a document the lists stay empty and only typed names are possible.
            if (doc != null)
            {
                foreach (Element element in new FilteredElementCollector(doc).OfCategory(category))
                {
                    // Only family types and instances are searched; other elements of the category
                    // are skipped.
                    if (!(element is FamilyInstance) && !(element is FamilySymbol))
                        continue;

                    foreach (Parameter parameter in element.Parameters)
                    {
                        // Only length parameters are offered, because DimUpdater reads the value
                        // with AsDouble and converts it to millimetres.
                        if (parameter.Definition != null && parameter.Definition.GetDataType() == SpecTypeId.Length)
                            names.Add(parameter.Definition.Name);
                    }
                }
            }

            string[] result = new string[names.Count];
            names.CopyTo(result);
            return result;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            RSettings.Default.WindowSill = chkWindowSill.Checked;
            // Trimmed because DimUpdater looks the name up as stored; an empty value makes it fall
            // back to the built-in height.
            RSettings.Default.WinHeightParam = cmbWinHeightParam.Text.Trim();
            RSettings.Default.DoorHeightParam = cmbDoorHeightParam.Text.Trim();
            // Without Save the values would last only for this session.
            RSettings.Default.Save();

            MessageBox.Show(LocalizedStrings.MsgSettingsSaved, LocalizedStrings.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region UI

        private void InitializeComponent()
        {
            this.chkWindowSill = new System.Windows.Forms.CheckBox();
            this.lblWinHeightParam = new System.Windows.Forms.Label();
            this.cmbWinHeightParam = new System.Windows.Forms.ComboBox();
            this.lblDoorHeightParam = new System.Windows.Forms.Label();
            this.cmbDoorHeightParam = new System.Windows.Forms.ComboBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkWindowSill
            // 
            this.chkWindowSill.AutoSize = true;
            this.chkWindowSill.Location = new System.Drawing.Point(12, 12);
            this.chkWindowSill.Name = "chkWindowSill";
            this.chkWindowSill.Size = new System.Drawing.Size(260, 17);
            this.chkWindowSill.TabIndex = 0;
            this.chkWindowSill.Text = "Kótovat výšky otvorů a výšky parapetů oken";
            this.chkWindowSill.UseVisualStyleBackColor = true;
            // 
            // lblWinHeightParam
            // 
            this.lblWinHeightParam.AutoSize = true;
            this.lblWinHeightParam.Location = new System.Drawing.Point(12, 42);
            this.lblWinHeightParam.Name = "lblWinHeightParam";
            this.lblWinHeightParam.Size = new System.Drawing.Size(110, 13);
            this.lblWinHeightParam.TabIndex = 1;
            this.lblWinHeightParam.Text = "Parametr výšky okna";
            // 
            // cmbWinHeightParam
            // 
            this.cmbWinHeightParam.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbWinHeightParam.FormattingEnabled = true;
            this.cmbWinHeightParam.Location = new System.Drawing.Point(160, 39);
            this.cmbWinHeightParam.Name = "cmbWinHeightParam";
            this.cmbWinHeightParam.Size = new System.Drawing.Size(222, 21);
            this.cmbWinHeightParam.TabIndex = 2;
            // 
            // lblDoorHeightParam
            // 
            this.lblDoorHeightParam.AutoSize = true;
            this.lblDoorHeightParam.Location = new System.Drawing.Point(12, 69);
            this.lblDoorHeightParam.Name = "lblDoorHeightParam";
            this.lblDoorHeightParam.Size = new System.Drawing.Size(112, 13);
            this.lblDoorHeightParam.TabIndex = 3;
            this.lblDoorHeightParam.Text = "Parametr výšky dveří";
            // 
            // cmbDoorHeightParam
            // 
            this.cmbDoorHeightParam.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbDoorHeightParam.FormattingEnabled = true;
            this.cmbDoorHeightParam.Location = new System.Drawing.Point(160, 66);
            this.cmbDoorHeightParam.Name = "cmbDoorHeightParam";
            this.cmbDoorHeightParam.Size = new System.Drawing.Size(222, 21);
            this.cmbDoorHeightParam.TabIndex = 4;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(196, 103);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(105, 27);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "Uložit";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(307, 103);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 27);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Zrušit";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // SettingForm
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(394, 142);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.cmbDoorHeightParam);
            this.Controls.Add(this.lblDoorHeightParam);
            this.Controls.Add(this.cmbWinHeightParam);
            this.Controls.Add(this.lblWinHeightParam);
            this.Controls.Add(this.chkWindowSill);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SettingForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TalriTor";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
