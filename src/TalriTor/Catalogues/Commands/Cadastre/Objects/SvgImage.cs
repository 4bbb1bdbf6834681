using System.IO;
using System.Xml.Serialization;
using Solveria.Addon;

namespace TalriTor.Catalogues.Commands.Cadastre.Objects
{
    // XML image parsed from SVG: &lt;image xlink:href="ortho_1.png" width="" height=""/&gt;.
    // The image file is downloaded with the map and copied into the files directory (RvtDir).
    public class SvgImage
    {
        // Gets or sets the referenced image file
        [XmlAttribute("href", Namespace = "http://www.w3.org/1999/xlink")]
        public string ImageFile { get; set; }

        // Gets or sets the width in metres
        [XmlAttribute("width")]
        public double Width { get; set; }

        // Gets or sets the height in metres
        [XmlAttribute("height")]
        public double Height { get; set; }

        // Gets the path of the copied image file in the files directory
        [XmlIgnore]
        public string ImageFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(ImageFile))
                    return null;

                string name = Path.GetFileName(ImageFile);
                if (RevitAddon.Instance == null)
                    return name;
                return RevitAddon.Instance.RvtDir + name;
            }
        }

        // Gets whether the copied image file exists
        [XmlIgnore]
        public bool ImageFilePathExists
        {
            get
            {
                string path = ImageFilePath;
                return !string.IsNullOrEmpty(path) && File.Exists(path);
            }
        }
    }
}
