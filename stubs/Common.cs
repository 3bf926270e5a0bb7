// Stand-in for the maker's common libraries (formatting hints, drawing tools, ID conversion,
// list-view settings, language keys): only the members that the controls call.
using System;
using System.Drawing;
using System.Globalization;

namespace DG.Common.Utils.Format
{
    public enum DataFormatHint
    {
        None,
        Currency,
    }
}

namespace DG.Common.Utils.Drawing
{
    public static class Tools
    {
        /// <summary>
        /// The grey of the same luminance, alpha kept.
        /// </summary>
        public static Color Grayscale(Color oColor)
        {
            int iLuma = (int)Math.Round(oColor.R * 0.299 + oColor.G * 0.587 + oColor.B * 0.114);
            return Color.FromArgb(oColor.A, iLuma, iLuma, iLuma);
        }

        /// <summary>
        /// A lighter tint: each channel moves iShade 255ths of the way to white.
        /// </summary>
        public static Color ColorShade(Color oColor, int iShade)
        {
            Func<int, int> shade = c => c + (255 - c) * iShade / 255;
            return Color.FromArgb(oColor.A, shade(oColor.R), shade(oColor.G), shade(oColor.B));
        }
    }
}

namespace DG.Utils.Conversion
{
    public static class General
    {
        public static string IDToKey(int iID)
        {
            return "K" + iID.ToString(CultureInfo.InvariantCulture);
        }

        public static int KeyToID(string strKey)
        {
            int iID;
            return strKey != null && strKey.Length > 1 && int.TryParse(strKey.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out iID) ? iID : 0;
        }
    }
}

namespace DG.Records
{
    /// <summary>
    /// The user's list-view style; a missing or unreadable value means grid lines.
    /// </summary>
    public enum GridViewSetting
    {
        GridLines = 0,
        Bar,
        None,
    }
}

namespace DG.Resources
{
    [AttributeUsage(AttributeTargets.Field)]
    public class DGLanguageKeyAttribute : Attribute
    {
        public DGLanguageKeyAttribute(string strKey)
        {
            Key = strKey;
        }

        public string Key { get; }
    }
}
