/*
 * Lets the user pair view/sheet sets of a Revit document with a printer and a print setting in a
 * grid, then prints each complete row. A PrintMgr built from the document supplies the set,
 * printer and print-setting names and does the printing. itemsList holds set names: AddItems fills
 * it, and removeButton_Click puts a removed row's name back. EditForm is opened with this form and
 * the same manager. On load the form closes itself if the document has no sets or no print
 * settings; otherwise it fills the lists and applies localized texts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.UI;
using Solveria;

namespace TalriTor.SetPrinter {
    public partial class PrintForm : System.Windows.Forms.Form {
        PrintMgr manager;
        List<string> itemsList;
        public DataGridView DataView { get { return dgvPrinters; } }
        public List<string> ItemList { get { return itemsList; } }

        public PrintForm(Autodesk.Revit.DB.Document doc) {
            InitializeComponent();
            manager = new PrintMgr(doc);
            itemsList = new List<string>();
        }

        /// <summary>
        /// Every sheet set name goes into itemsList, but no grid row is created here; the two combo
        /// columns take their choices from the manager's printer and print-setting lists.
        /// </summary>
        private void AddItems() {
            foreach (string name in manager.ViewSheetSetNames) {
                itemsList.Add(name);
            }

            cmbPrinter.DataSource = manager.InstalledPrinterNames;
            cmbPrintSet.DataSource = manager.PrintSettingNames;
        }

        /// <summary>
        /// A row prints only when both its printer cell and its print-setting cell hold a value;
        /// other rows are listed in notPrinted by set name. Example: three rows, one lacking a
        /// printer, give number 2 and one "not printed" line. An exception from any print stops the
        /// loop, skips the summary and shows the error instead.
        /// </summary>
        private void printButton_Click(object sender, EventArgs e) {
            string notPrinted = "\n";
            int number = 0;

            try {
                foreach (DataGridViewRow row in dgvPrinters.Rows) {
                    // Cell indexes 0, 1 and 2 follow the designer's column order: set name,
                    // printer, print setting.
                    if (row.Cells[1].Value != null && row.Cells[2].Value != null) {
                        string name = row.Cells[0].Value.ToString();
                        string printerName = row.Cells[1].Value.ToString();
                        string printSettingName = row.Cells[2].Value.ToString();
                        manager.Print(printerName, name, printSettingName);
                        number++;
                    }
                    else {
                        notPrinted += "\n" + String.Format(LocalizedStrings.NotPrinted, row.Cells[0].Value);
                    }
                }

                ReportMessage(number, notPrinted);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, LocalizedStrings.Error);
            }
        }

        private void PrintForm_Load(object sender, EventArgs e) {
            if (manager.ViewSheetSetNames == null) {
                MessageBox.Show(LocalizedStrings.NoSetInProject, LocalizedStrings.Caution, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                FormClose();
            }
            else if (manager.PrintSettingNames == null) {
                MessageBox.Show(LocalizedStrings.NoPrintSetting, LocalizedStrings.Caution, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                FormClose();
            }
            else {
                AddItems();

                SetLocalizations();
            }
        }

        void SetLocalizations() {
            Text += String.Format(" | {0}", LocalizedStrings.BtnSetPrinter);

            btnAdd.Text = LocalizedStrings.BtnAdd;
            btnRemove.Text = LocalizedStrings.BtnRemove;
            btnPrint.Text = LocalizedStrings.BtnPrint;

            dgvPrinters.Columns[0].HeaderText = LocalizedStrings.SetPrinterName;
            dgvPrinters.Columns[1].HeaderText = LocalizedStrings.Printer;
            dgvPrinters.Columns[2].HeaderText = LocalizedStrings.PrintSettings;

            Icon = Properties.Resources._setPrinter;
        }

        /// <summary>
        /// Closes and then disposes the form; the Load handler uses it to dismiss a form that has
        /// nothing to show.
        /// </summary>
        private void FormClose() {
            Close();
            this.Dispose();
        }

        private void addButton_Click(object sender, EventArgs e) {
            EditForm dlg = new EditForm(this, manager);
            dlg.ShowDialog();
        }

        private void removeButton_Click(object sender, EventArgs e) {
            try {
                // MultiSelect is off, so at most one cell is selected and at most one row is
                // removed per click; its set name is added back to itemsList before the row goes.
                foreach (DataGridViewCell cell in dgvPrinters.SelectedCells) {
                    if (cell.Selected) {
                        itemsList.Add(dgvPrinters.Rows[cell.RowIndex].Cells[0].Value.ToString());
                        dgvPrinters.Rows.RemoveAt(cell.RowIndex);
                    }
                }

                dgvPrinters.Refresh();
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, LocalizedStrings.Error);
            }
        }

        /// <summary>
        /// With nothing printed only a warning appears and the notPrinted list is not shown;
        /// otherwise the localized count message is followed by the unprinted sets.
        /// </summary>
        private void ReportMessage(int number, string notPrinted) {
            if (number == 0) MessageBox.Show(LocalizedStrings.NothingToPrint, LocalizedStrings.Caution, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            else {
                var msg = LocalizedStrings.Get("NumberOfSetsPrinted", number);
                MessageBox.Show(msg + notPrinted, LocalizedStrings.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
