/*
 * Maps an SVG use element's xlink:href onto SymbolId; GetSymbolId removes leading '#' characters
 * to give the referenced symbol name.
 */
using System.Xml.Serialization;

namespace TalriTor.Cadastre.Objects
{
    public class Use : TalriTor.Catalogues.Commands.Cadastre.Objects.Abstract.Transformable
    {
		[XmlAttribute("href", Namespace = "http://www.w3.org/1999/xlink")]
		public string SymbolId { get; set; }

		public string GetSymbolId()
        {
			return SymbolId.TrimStart(new char[] { '#' });
        }
	}
}
