/*
 * Shows a delimited type catalogue file in a read-only grid so the user can pick family types. The
 * constructor fills the grid from the file. Row selection maps the names in the first column onto
 * the given FamilySymbols and stores the matches in SelectedSymbols. The caller reads
 * SelectedSymbols after the Import button closes the form with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace TalriTor.FamilyCatalog
{
    public partial class TypeForm : System.Windows.Forms.Form
    {
        public IEnumerable<FamilySymbol> SelectedSymbols { get; set; }

        private readonly IEnumerable<FamilySymbol> symbols;
        public TypeForm(string fileName, IEnumerable<FamilySymbol> symbols)
        {
            InitializeComponent();
            this.symbols = symbols;
            LoadDataGridView(fileName);
        }

        private void LoadDataGridView(string fileName)
        {
            IEnumerable<string> data = GetData(fileName);

            var headerLine = data.FirstOrDefault();
            if (string.IsNullOrEmpty(headerLine)) return;
            // The first character of the header line defines the separator for the whole file, so
            // splitting the header yields an empty name for the first column.
            char delimiter = headerLine[0];

            foreach (string value in headerLine.Split(delimiter))
            {
                // The header text keeps only the part before the first '#', so "Width##length##mm"
                // is shown as "Width".
                familyTypesDgv.Columns.Add(value, value.Split('#')[0]);
            }

            foreach (string entry in data)
            {
                // Lines that start with the delimiter, including the header itself, are skipped.
                if (entry.Length > 0 && entry[0] != delimiter)
                {
                    // Matches one field at a time: a quoted field may contain the delimiter, while
                    // an unquoted field stops at it; group 2 holds the value without its quotes.
                    string valueSplitterPattern = "(?:^|" + delimiter + ")(?=[^\"]|(\")?)\"?((?(1)[^\"]*|[^" + delimiter + "\"]*))\"?(?=" + delimiter + "|$)";
                    MatchCollection typeValues = Regex.Matches(entry, valueSplitterPattern);
                    List<string> values = new List<string>();

                    foreach (Match m in typeValues)
                    {
                        values.Add(m.Groups[2].Value);
                    }

                    // Rows with an empty type name are left out.
                    if (!string.IsNullOrEmpty(values.FirstOrDefault()))
                    {
                        DataGridViewRow row = new DataGridViewRow();
                        row.CreateCells(familyTypesDgv, values.ToArray());
                        familyTypesDgv.Rows.Add(row);
                    }
                }
            }

            if (familyTypesDgv.ColumnCount > 0)
            {
                familyTypesDgv.Columns[0].Width = 250;
                // The empty first header is replaced by a localized caption for the type name.
                familyTypesDgv.Columns[0].HeaderText = Solveria.LocalizedStrings.FamilyTypeName;
            }
        }

        public IEnumerable<string> GetData(string fileName)
        {
            if (!File.Exists(fileName)) throw new FileNotFoundException(Solveria.LocalizedStrings.Get("ErrFileNotFound", fileName));
            // File.ReadLines is lazy, so the file is opened again on each enumeration of the
            // result.
            return File.ReadLines(fileName, Encoding.Default);
        }

        private void familyTypesDgv_SelectionChanged(object sender, EventArgs e)
        {
            DataGridView dataGridView = sender as DataGridView;
            if (dataGridView.SelectedRows.Count > 0)
            {
                var selectedSymbols = new List<FamilySymbol>();

                foreach(DataGridViewRow row in dataGridView.SelectedRows)
                {
                    // Rows are matched to symbols by exact name; a row with no matching symbol is
                    // dropped, so the list can be shorter than the selection.
                    var symbol = symbols.Where(x => x.Name == row.Cells[0].Value.ToString()).FirstOrDefault();
                    if (symbol != null) selectedSymbols.Add(symbol);                    
                }
                SelectedSymbols = selectedSymbols;
            }
            else
            {
                // With nothing selected, the property becomes null rather than an empty list.
                SelectedSymbols = null;
            }
            
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void TypeForm_Load(object sender, EventArgs e)
        {
            this.Text = this.Text + " | " + Solveria.LocalizedStrings.FamilyTypeCatalogue;
            this.btnCancel.Text = Solveria.LocalizedStrings.BtnCancel;
            this.btnImport.Text = Solveria.LocalizedStrings.BtnImport;
        }
    }
}
