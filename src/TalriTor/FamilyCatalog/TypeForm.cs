/*
 * Shows a delimited catalog text file in a read-only grid and turns the rows the user selects into
 * matching family types. The constructor builds the controls before loading the file, so the grid
 * exists when rows are added. The header line's first character is the column separator, and each
 * data row's first field is the type name. Selecting rows rebuilds SelectedSymbols by matching
 * that name against the given symbols. Import or Cancel then set DialogResult and close, so
 * callers read SelectedSymbols after the dialog returns OK.
 */
using Autodesk.Revit.DB;
using Solveria;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TalriTor.FamilyCatalog
{
    public class TypeForm : System.Windows.Forms.Form
    {
        public IEnumerable<FamilySymbol> SelectedSymbols {
            get; set;
        }
        private IEnumerable<FamilySymbol> symbols;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.DataGridView familyTypesDgv;
        private System.Windows.Forms.Button btnImport;
        private System.Windows.Forms.Button btnCancel;

        public TypeForm(string fileName, IEnumerable<FamilySymbol> symbols)
        {
            InitializeComponent();
            this.symbols = symbols;
            LoadDataGridView(fileName);
        }

        private void LoadDataGridView(string fileName)
        {
            var data = GetData(fileName);
            var columnNames = data.FirstOrDefault();
            if (string.IsNullOrEmpty(columnNames))
                return;
            // The header begins with the separator, so splitting it yields an empty first name.
            // That first column holds the type names and is retitled below. For a header
            // ",Width#a" the columns are "" and "Width#a".
            char columnDelim = columnNames[0];
            var cols = columnNames.Split(columnDelim);

            foreach(var col in cols)
            {
                // The header text keeps only the part before the first '#', so "Width#a" shows as
                // "Width" while the column name keeps the full string.
                familyTypesDgv.Columns.Add(col, col.Split('#')[0]);
            }

            foreach (var row in data)
            {
                // Skips empty lines and lines starting with the separator, and this includes the
                // header line itself.
                if (row.Length > 0 && row[0] != columnDelim)
                {
                    // Splits on the separator while honouring double quotes. Group 1 records an
                    // opening quote, and the conditional then lets a quoted field contain
                    // separators. Group 2 is the field text without its quotes.
                    MatchCollection mc = Regex.Matches(row, $"(?:^|{columnDelim})(?=[^\"]|(\")?)\"?((?(1)[^\"]*|[^{columnDelim}\"]*))\"?(?={columnDelim}|$)");
                    var values = new List<string>();
                    foreach (Match item in mc)
                    {
                        values.Add(item.Groups[2].Value);
                    }
                    // Rows whose first field, the type name, is empty are not shown.
                    if (!string.IsNullOrEmpty(values.FirstOrDefault()))
                    {
                        var dgvRow = new DataGridViewRow();
                        dgvRow.CreateCells(familyTypesDgv, values.ToArray());
                        familyTypesDgv.Rows.Add(dgvRow);
                    }
                }
            }
            
            if (familyTypesDgv.ColumnCount > 0)
            {
                familyTypesDgv.Columns[0].Width = 250;
                familyTypesDgv.Columns[0].HeaderText = LocalizedStrings.FamilyTypeName;
            }
        }

        public IEnumerable<string> GetData(string fileName)
        {
            if (!System.IO.File.Exists(fileName))
                throw new FileNotFoundException(LocalizedStrings.Get("ErrFileNotFound", fileName));

            // ReadLines is lazy, so lines are read only as the caller enumerates them, using
            // Encoding.Default.
            return System.IO.File.ReadLines(fileName, Encoding.Default);
        }


        private void familyTypesDgv_SelectionChanged(object sender, EventArgs e)
        {
            DataGridView dgv = sender as DataGridView;
            if (dgv.SelectedRows.Count > 0)
            {
                List<FamilySymbol> fSymbols = new List<FamilySymbol>();
                foreach (DataGridViewRow row in dgv.SelectedRows)
                {
                    // Matches by exact name, and rows with no matching symbol are left out.
                    FamilySymbol fSymbol = symbols.Where(x => x.Name == row.Cells[0].Value.ToString()).FirstOrDefault();
                    if(fSymbol != null)
                        fSymbols.Add(fSymbol);
                }
                SelectedSymbols = fSymbols;

            }
            else
                SelectedSymbols = null;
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
            // Keeps the designer title and appends the localized catalogue name, then replaces the
            // designer button texts with localized ones.
            this.Text = $"{this.Text} | {LocalizedStrings.FamilyTypeCatalogue}";
            this.btnCancel.Text = LocalizedStrings.BtnCancel;
            this.btnImport.Text = LocalizedStrings.BtnImport;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Kód vygenerovaný pomocí Návrháře Windows Form

        /// <summary>
        /// Metoda vyžadovaná pro podporu Návrháře - neupravovat
        /// obsah této metody v editoru kódu.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeForm));
            this.familyTypesDgv = new System.Windows.Forms.DataGridView();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.familyTypesDgv)).BeginInit();
            this.SuspendLayout();
            // 
            // familyTypesDgv
            // 
            this.familyTypesDgv.AllowUserToAddRows = false;
            this.familyTypesDgv.AllowUserToDeleteRows = false;
            this.familyTypesDgv.AllowUserToResizeRows = false;
            this.familyTypesDgv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.familyTypesDgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.familyTypesDgv.Location = new System.Drawing.Point(0, 0);
            this.familyTypesDgv.Name = "familyTypesDgv";
            this.familyTypesDgv.ReadOnly = true;
            this.familyTypesDgv.RowHeadersWidth = 8;
            this.familyTypesDgv.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(173)))), ((int)(((byte)(171)))));
            this.familyTypesDgv.RowsDefaultCellStyle = dataGridViewCellStyle1;
            this.familyTypesDgv.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.familyTypesDgv.Size = new System.Drawing.Size(1264, 611);
            this.familyTypesDgv.TabIndex = 0;
            this.familyTypesDgv.SelectionChanged += new System.EventHandler(this.familyTypesDgv_SelectionChanged);
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImport.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnImport.Location = new System.Drawing.Point(1108, 631);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(134, 32);
            this.btnImport.TabIndex = 1;
            this.btnImport.Text = "Importovat";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(948, 631);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(134, 32);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Zrušit";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // TypeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 682);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.familyTypesDgv);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TypeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TalriTor";
            this.Load += new System.EventHandler(this.TypeForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.familyTypesDgv)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
