/*
 * Holds one tutorial step: criteria deciding when it starts and when it finishes, an action for
 * its start, and the text, font, image and layout used to show it. The message is wrapped into
 * MessageList once, in the constructor, to fit Width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZalteVan.ModelSpace.ContextSpace;
using ZalteVan.DORVADEX.XNA.Printing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.ModelSpace.Tutor
{
    [Localizable(false)]
    public class Tutor
    {
        public delegate bool Criteria(Context context);

        public delegate void Action(Context context);

        public Criteria ReadyToStart;
        public Criteria ReadyToFinish;
        public Action StartingAction;

        public List<String> MessageList = new List<String>();

        public string ScenarioName { get; set; }
        public string Title { get; set; }

        public SpriteFont Font { get; set; }
        public string Message { get; set; }
        public Texture2D Image { get; set; }

        public Vector2 Pos { get; set; }
        public int Width { get; set; }


        public bool Done
        {
            get;
            set;
        }

        public int LineHeight
        {
            // Font must be set; the height of "X" in that font counts as one line.
            get { return (int)(Font.MeasureString("X").Y); }
        }

        public int Height
        {
            // Three lines more than the wrapped message, plus the image height if any; 4 lines at
            // 20 px with no image give 140.
            get { return (MessageList.Count + 3) * LineHeight + (Image != null ? Image.Height : 0); }
        }

        public Tutor(string scenarioName, string title, Criteria readyToStart, Criteria readyToFinish, SpriteFont font, string message, Vector2 pos, int width)
        {
            ReadyToStart = readyToStart;
            ReadyToFinish = readyToFinish;
            ScenarioName = scenarioName;
            Title = title;
            Font = font;
            Message = message;
            Pos = pos;
            Width = width;
            var fm = new FontMeasurer(Font);
            // Changing Message or Width later does not rewrap MessageList.
            MessageList = fm.BreakIntoStringList(Message, Width, "");
        }
    }
}
