using Microsoft.Xna.Framework.Input;

namespace ZalteVan.DORVADEX.XNA.Console
{
  /// <summary>
  /// <para>Extremely basic tuple class for holding relative keys passed to the console.</para>
  /// </summary>
  internal struct KeyBinding
  {
    /// <summary>
    /// <para>Instantiates a new instance of KeyBinding</para>
    /// </summary>
    public KeyBinding(Keys key, string unmodifiedString, string shiftString, string altString, string shiftAltString)
    {
      this.Key = key;
      this.UnmodifiedString = unmodifiedString;
      this.ShiftString = shiftString;
      this.AltString = altString;
      this.ShiftAltString = shiftAltString;
    }

    /// <summary>
    /// <para>The key pressed.</para>
    /// </summary>
    public Keys Key;

    /// <summary>
    /// <para>String to push to console</para>
    /// </summary>
    public string UnmodifiedString;

    /// <summary>
    /// <para>String to push to console, shift is being held</para>
    /// </summary>
    public string ShiftString;

    /// <summary>
    /// <para>String to push to console, alt is being held</para>
    /// </summary>
    public string AltString;

    /// <summary>
    /// <para>String to push to console, shift and alt are being held</para>
    /// </summary>
    public string ShiftAltString;
  }
}
