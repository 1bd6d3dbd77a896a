/*
 * Converts between Color and a packed ARGB int, with alpha in the top byte and blue in the bottom
 * byte.
 */
using System.Windows.Media;

namespace Com.SellaTo.Utils.AutoSerializer
{
    internal static class MyExtensionsWp7
    {
        public static int ToArgb(this Color self)
        {
            // A=0xFF, R=0x12, G=0x34, B=0x56 gives 0xFF123456; any alpha of 128 or more makes the
            // int negative.
            return (self.A << 24) | (self.R << 16) | (self.G << 8) | self.B;
        }

        public static Color FromArgb(this Color self, int argb)
        {
            Color color = new Color();
            color.A = (byte)((argb >> 24) & 0xFF);
            color.R = (byte)((argb >> 16) & 0xFF);
            color.G = (byte)((argb >> 8) & 0xFF);
            color.B = (byte)(argb & 0xFF);
            return color;
        }

        /// <summary>
        /// Color is a struct, so the caller's value changes only if it stores the return value.
        /// </summary>
        public static Color SetFromArgb(this Color self, int argb)
        {
            self.A = (byte)((argb >> 24) & 0xFF);
            self.R = (byte)((argb >> 16) & 0xFF);
            self.G = (byte)((argb >> 8) & 0xFF);
            self.B = (byte)(argb & 0xFF);
            return self;
        }
    }
}
