/*
 * Computes screen positions for laying out a sequence of buttons in rows or columns, wrapping to a
 * new line when the position leaves an optional bounding rectangle. The constructors fix button
 * size, start point and layout, and from these derive StepSize, which moves along a line, and
 * GroupStepSize, which moves to the next line. Callers read Pos through GetPosition or the
 * implicit Vector2 conversion, place a button, then call a step method to advance. Wrapping resets
 * the along-line coordinate to Start and moves by one group step, toward the left or up when
 * GroupStepLeftOrUp is set.
 */
using Microsoft.Xna.Framework;

namespace ZalteVan.DORVADEX.Buttons
{
    public class ButtonPos
    {
        public enum LayoutType { Vertical, Horizontal }

        public bool GroupStepLeftOrUp;
        /// <summary>
        /// The scaled constructors chain to the base constructor before assigning Scale, so
        /// StepSize and GroupStepSize are computed with Scale 1; the step methods apply Scale when
        /// they move.
        /// </summary>
        float Scale = 1;
        private readonly IButtonSize ButtonSize;
        private Vector2 Pos { get; set; }
        private readonly LayoutType Layout;
        private Vector2 StepSize { get; set; }
        private Vector2 GroupStepSize { get; set; }
        private Vector2 Start { get; set; }
        /// <summary>
        /// A width of 0, the default, turns off wrapping in every step method.
        /// </summary>
        private Rectangle ButtonRegion { get; set; }
        /// <summary>
        /// A fixed 10 px downward gap, used whatever the layout.
        /// </summary>
        private readonly Vector2 DividerStepSize = new Vector2(0, 10);

        public ButtonPos(IButtonSize buttonSize, float scale, Vector2 start, LayoutType layout)
            : this(buttonSize, start, layout)
        {
            Scale = scale;
        }
        public ButtonPos(IButtonSize buttonSize, float scale, Vector2 start, LayoutType layout, Rectangle buttonRegion)
            : this(buttonSize, start, layout)
        {
            Scale = scale;
            ButtonRegion = buttonRegion;
        }
        public ButtonPos(IButtonSize buttonSize, Vector2 start, LayoutType layout, Rectangle buttonRegion)
            : this(buttonSize, start, layout)
        {
            ButtonRegion = buttonRegion;
        }
        /// <summary>
        /// With a 50x50 size in Vertical layout, StepSize is (0,50) and GroupStepSize is (50,0).
        /// </summary>
        public ButtonPos(float width, float height, Vector2 start, LayoutType layout, Rectangle buttonRegion)
            : this(new ButtonSizer(width, height), start, layout)
        {
            ButtonRegion = buttonRegion;
        }

        #region Constructors

        public ButtonPos(IButtonSize buttonSize, Vector2 start, LayoutType layout)
        {
            ButtonSize = buttonSize;
            Start = start;
            Pos = start;
            Layout = layout;
            switch (Layout)
            {
                case LayoutType.Horizontal:
                    StepSize = new Vector2(ButtonSize.Size.X * Scale, 0);
                    GroupStepSize = new Vector2(0, ButtonSize.Size.Y * Scale);
                    break;
                case LayoutType.Vertical:
                    StepSize = new Vector2(0, ButtonSize.Size.Y * Scale);
                    GroupStepSize = new Vector2(ButtonSize.Size.X * Scale, 0);
                    break;
            }
        }

        public ButtonPos(IButtonSize buttonSize, Vector2 start, Vector2 stepSize, Vector2 groupStepSize, Rectangle buttonRegion)
        {
            ButtonSize = buttonSize;
            Start = start;
            Pos = start;
            StepSize = stepSize;
            GroupStepSize = groupStepSize;
            ButtonRegion = buttonRegion;
            // Layout is inferred from the dominant axis of stepSize; equal magnitudes count as
            // Vertical.
            Layout = System.Math.Abs(stepSize.X) > System.Math.Abs(stepSize.Y) ? LayoutType.Horizontal : LayoutType.Vertical;
        }

        #endregion

        public static implicit operator Vector2(ButtonPos b)
        {
            return b.Pos;
        }

        #region Position Manipulation

        public void SetPosition(float x, float y)
        {
            Pos = new Vector2(x, y);
        }
        public void SetRegion(Rectangle r)
        {
            ButtonRegion = r;
        }
        public void SetScale(float scale)
        {
            Scale = scale;
        }

        /// <summary>
        /// Moves 10 px, times Scale, in the direction of StepSize, whatever the button size.
        /// </summary>
        public void LittleStep()
        {
            Vector2 direction = new Vector2(StepSize.X, StepSize.Y);
            direction.Normalize();
            direction *= 10;
            Pos += direction * Scale;
            if (ButtonRegion.Width > 0)
                if (!ButtonRegion.Contains((int)Pos.X, (int)Pos.Y))
                    GroupStep();
        }

        /// <summary>
        /// With start (1180,170) and region (1180,170,100,320), steps give y=220 up to 470. The
        /// next step reaches 520, outside the region's range of 170 to 489, so GroupStep resets y
        /// to 170 and moves x to 1130.
        /// </summary>
        public void Step()
        {
            Pos += StepSize * Scale;
            if (ButtonRegion.Width > 0)
                if (!ButtonRegion.Contains((int)Pos.X, (int)Pos.Y))
                    GroupStep();
        }

        /// <summary>
        /// Uses the given step and group step instead of the stored ones; the wrap logic matches
        /// GroupStep.
        /// </summary>
        public void Step(Vector2 stepSize, Vector2 groupStep)
        {
            Pos += stepSize * Scale;
            if (ButtonRegion.Width > 0)
                if (!ButtonRegion.Contains((int)Pos.X, (int)Pos.Y))
                {
                    switch (Layout)
                    {
                        case LayoutType.Horizontal:
                            Pos = new Vector2(Start.X, Pos.Y);
                            break;
                        case LayoutType.Vertical:
                            Pos = new Vector2(Pos.X, Start.Y);
                            break;
                    }
                    Pos += (GroupStepLeftOrUp ? -1 : 1) * groupStep * Scale;
                }
        }

        public void DividerStep()
        {
            Pos += DividerStepSize * Scale;
            if (ButtonRegion.Width > 0)
                if (!ButtonRegion.Contains((int)Pos.X, (int)Pos.Y))
                    GroupStep();
        }

        /// <summary>
        /// Resets only the coordinate along the layout direction to Start, then shifts by one group
        /// step.
        /// </summary>
        public void GroupStep()
        {
            switch (Layout)
            {
                case LayoutType.Horizontal:
                    Pos = new Vector2(Start.X, Pos.Y);
                    break;
                case LayoutType.Vertical:
                    Pos = new Vector2(Pos.X, Start.Y);
                    break;
            }
            Pos += (GroupStepLeftOrUp ? -1 : 1) * GroupStepSize * Scale;
        }

        /// <summary>
        /// Moves by one scaled button width without checking the region, so no wrap occurs.
        /// </summary>
        public void AddHorz()
        {
            Pos += new Vector2(ButtonSize.Size.X * Scale, 0);
        }

        public void AddVert()
        {
            Pos += new Vector2(0, ButtonSize.Size.Y * Scale);
        }

        public Vector2 GetPosition()
        {
            return Pos;
        }
        #endregion

        #region Nested Type: ButtonSizer

        /// <summary>
        /// Fixed-size IButtonSize used when a constructor is given plain width and height values.
        /// </summary>
        class ButtonSizer : IButtonSize
        {
            public ButtonSizer(Vector2 size)
            {
                Size = size;
            }

            public ButtonSizer(float width, float height)
            {
                Size = new Vector2(width, height);
            }
            public Vector2 Size { get; set; }
        }

        #endregion
    }
}
