/*
 * An attribute carrying no data; its string form is a fixed label.
 */
using System;

namespace ZalteVan.Controllers.CursorStuff
{
    public class CursorProperty : Attribute
    {
        public override string ToString()
        {
            return "Cursor Property";
        }
    }
}
