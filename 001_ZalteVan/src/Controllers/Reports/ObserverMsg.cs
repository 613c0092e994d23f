/*
 * Plain message data; ClearMessage is one shared instance with only DoClear set.
 */
using Microsoft.Xna.Framework;

namespace ZalteVan.Controllers.Reports
{
    public class ObserverMsg
    {
        public string Text;
        public bool DoClear;
        public Vector2 SetPosition;

        public static readonly ObserverMsg ClearMessage = new ObserverMsg { DoClear = true} 
        ;
    }
}
