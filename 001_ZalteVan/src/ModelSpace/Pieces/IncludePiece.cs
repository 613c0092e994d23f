using System;
using System.Xml.Serialization;
using ZalteVan.ModelSpace.Conflict_of_Heroes;

namespace ZalteVan.ModelSpace.Pieces
{
    /// <summary>
    ///     This class is used to tell the XML serializer that certain implementations/subclasses of Piece can be part
    ///     of the serialization stream.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof (CohMortar))]
    [XmlInclude(typeof (CohWheel))]
    [XmlInclude(typeof (CohSquad))]
    [XmlInclude(typeof (CohTank))]
    [XmlInclude(typeof (CohGun))]
    public class IncludePiece
    {
    }
}
