/*
 * Pairs a read-only string with a color. Back returns that same color, and the implicit operator
 * lets an instance be used wherever a String is expected.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZalteVan.Controllers.Reports
{
  [Serializable]
  public class ColorString
  {
    public readonly String String;
    public readonly Color Color;

    public Color Back { get { return Color; } }

    public ColorString(String s, Color color)
    {
      String = s;
      Color = color;
    }

    public static implicit operator String(ColorString s)
    {
      return s.String;
    }
  }
}
