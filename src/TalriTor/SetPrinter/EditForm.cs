using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Solveria;

namespace TalriTor.SetPrinter {
    /// <summary>
    /// Adds one row to the print form: a sheet set not listed yet, the printer and the print setting for it.
    /// </summary>
    public partial class EditForm : System.Windows.Forms.Form {
        PrintForm owner;

        /// <summary>
        /// Offers only the sheet sets in owner.ItemList, which holds the sets not yet in the print
        /// form.
        /// </summary>
        public EditForm(PrintForm owner, PrintMgr mgr) {
            InitializeComponent();
            this.owner = owner;

            cmbSet.Items.AddRange(owner.ItemList.ToArray());
            AddItems(cmbPrinter, mgr.InstalledPrinterNames);
            AddItems(cmbPrintSetting, mgr.PrintSettingNames);

            // When every set is already listed, Add stays disabled.
            btnAdd.Enabled = cmbSet.Items.Count > 0;

            SetLocalizations();
        }

        /// <summary>
        /// The PrintMgr lists are null when empty, so a null list leaves the combo empty; otherwise
        /// the first entry is preselected.
        /// </summary>
        static void AddItems(ComboBox combo, List<string> names) {
            if (names != null) {
                combo.Items.AddRange(names.ToArray());
            }
            if (combo.Items.Count > 0) {
                combo.SelectedIndex = 0;
            }
        }

        void SetLocalizations() {
            // Appends to the title set by the designer rather than replacing it.
            Text += String.Format(" | {0}", LocalizedStrings.PrintSetAdd);

            lblSet.Text = LocalizedStrings.SetPrinterName;
            lblPrinter.Text = LocalizedStrings.Printer;
            lblPrintSetting.Text = LocalizedStrings.PrintSettings;
            btnAdd.Text = LocalizedStrings.BtnAdd;
            btnCancel.Text = LocalizedStrings.BtnCancel;

            Icon = Properties.Resources._setPrinter;
        }

        private void addButton_Click(object sender, EventArgs e) {
            string name = cmbSet.SelectedItem as string;
            if (name == null) {
                return;
            }

            // Printer and print setting go in as null when their combo is empty.
            owner.DataView.Rows.Add(name, cmbPrinter.SelectedItem as string, cmbPrintSetting.SelectedItem as string);
            // Taking the set out of ItemList keeps it from being offered and added twice.
            owner.ItemList.Remove(name);

            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
