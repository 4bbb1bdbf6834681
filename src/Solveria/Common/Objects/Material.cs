/*
 * Product describing a Revit material: colours, transparency, appearance and pattern references,
 * plus thermal and structural data. ClearMess removes the referenced files.
 */
namespace Solveria.Common.Objects
{
    public class Material : BaseProduct
    {
        public string Class { get; set; }

        public BaseRevitNameable Appearance { get; set; }
        public Color Color { get; set; }
        public Color CutPatternColor { get; set; }
        public Color SurfacePatternColor { get; set; }
        public int Transparency { get; set; }
        public BaseRevitNameable CutPattern { get; set; }
        public BaseRevitNameable SurfacePattern { get; set; }
        public ThermalProperties ThermalProperties { get; set; }

        public StructuralProperties StructuralProperties { get; set; }

        /// <summary>
        /// Deletes only the appearance and pattern files, skipping null references. It neither
        /// disposes the material nor removes its XML file.
        /// </summary>
        public void ClearMess()
        {
            if (Appearance != null)
                Appearance.DeleteFile();
            if (SurfacePattern != null)
                SurfacePattern.DeleteFile();
            if (CutPattern != null)
                CutPattern.DeleteFile();
        }
    }
}
