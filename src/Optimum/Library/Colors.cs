/*
 * Holds the app's palette as static System.Drawing.Color values. Some entries are aliases of
 * others, such as the required box background reusing YellowBackground. Each FromArgb call here
 * gives red, green and blue with full opacity.
 */
using Optimum.Library;
using System.Drawing;

namespace Optimum.Library
{
    static class Colors
    {
        public static readonly Color White = Color.White;
        public static readonly Color Black = Color.Black;
        /// <summary>
        /// With only three arguments, FromArgb sets alpha to 255, so every custom colour here is
        /// opaque. For example, RedBackground is a light red with red 255 and green and blue at
        /// 192.
        /// </summary>
        public static readonly Color RedBackground = Color.FromArgb(255, 192, 192);
        public static readonly Color YellowBackground = Color.FromArgb(255, 255, 192);
        public static readonly Color GreenBackground = Color.FromArgb(192, 255, 192);
        public static readonly Color BlueBackground = Color.FromArgb(160, 208, 255);
        public static readonly Color OrangeBackground = Color.FromArgb(255, 208, 144);
        public static readonly Color CyanBackground = Color.FromArgb(160, 208, 208);
        public static readonly Color PurpleBackground = Color.FromArgb(192, 192, 255);
        public static readonly Color GreyBackground = Color.FromArgb(234, 234, 234);
        public static readonly Color LastItemBackground = Color.FromArgb(192, 192, 192);
        /// <summary>
        /// The box background aliases copy the referenced colour at type initialisation, so they
        /// must be declared after the fields they read; Default and Optional are both white.
        /// </summary>
        public static readonly Color BoxBackgroundDefault = White;
        public static readonly Color BoxBackgroundOptional = White;
        public static readonly Color BoxBackgroundRequired = YellowBackground;
        public static readonly Color BoxBackgroundReadOnly = Color.FromArgb(241, 241, 241);
        /// <summary>
        /// The default page background is the same light grey as GreyBackground, at 234 for each
        /// channel.
        /// </summary>
        public static readonly Color PageBackgroundDefault = GreyBackground;
        public static readonly Color PageBackgroundCompact = White;
        public static readonly Color TextDefault = Color.Black;
        public static readonly Color TextNotable = Color.Red;
        public static readonly Color TextDisabled = Color.FromArgb(200, 200, 200);
        public static readonly Color GroupSeparatorBackground = Color.FromArgb(200, 200, 200);
        public static readonly Color GroupSeparatorLine = Color.FromArgb(185, 185, 185);
        public static readonly Color GroupSeparatorText = Color.FromArgb(96, 96, 96);
        public static readonly Color ButtonBackgroundDefault = Color.FromArgb(200, 200, 200);
        public static readonly Color ButtonBackgroundPressed = Color.FromArgb(136, 136, 136);
        public static readonly Color ButtonText = Color.FromArgb(96, 96, 96);
        /// <summary>
        /// Unlike the entries above, these two fields are not readonly, so code can reassign the
        /// report colours at run time.
        /// </summary>
        public static Color ReportHeader = GreyBackground;
        public static Color ReportGroup = Color.FromArgb(240, 240, 240);
    }
}
