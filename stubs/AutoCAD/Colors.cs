// AutoCAD stand-in: Autodesk.AutoCAD.Colors.
namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, None = 200 }

    public class Color
    {
        public ColorMethod ColorMethod { get; private set; }
        public short ColorIndex { get; private set; }
        public static Color FromColorIndex(ColorMethod method, short index) => new Color { ColorMethod = method, ColorIndex = index };
        /// <summary>
        /// Ignores r, g and b and gives index 7; AutoCAD keeps the true color.
        /// </summary>
        public static Color FromRgb(byte r, byte g, byte b) => new Color { ColorMethod = ColorMethod.ByColor, ColorIndex = 7 };
        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer || ColorIndex == 256;
        public override string ToString() => ColorIndex.ToString();
    }
}
