/*
 * Represents an SVG use element as a transformable reference to a map symbol. GetSymbolId strips
 * the leading '#' from the xlink:href value.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using TalriTor.Catalogues.Commands.Cadastre.Objects.Abstract;
using System;
using System.Xml.Serialization;

namespace TalriTor.Cadastre.Objects
{
    public class Use : Transformable
    {
        [XmlAttribute("href", Namespace = "http://www.w3.org/1999/xlink")]
        public string SymbolId { get; set; }

        public string GetSymbolId()
        {
            return SymbolId.TrimStart('#');
        }
    }
}
