// Replacement for the maker's KGIS framework utilities (KGIS.Framework.Utils), which can't be had
// here: the program's folder, message boxes and the conversions the project calls.
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace KGIS.Framework.Utils
{
    public static class SysAppPath
    {
        /// <summary>The program's folder, ending with a separator.</summary>
        public static string GetCurrentAppPath()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            return folder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? folder : folder + Path.DirectorySeparatorChar;
        }
    }
}

namespace KGIS.Framework.Utils.Helper
{
    public static class MessageHelper
    {
        public static void ShowTips(string message)
        {
            MessageBox.Show(message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void ShowError(string message)
        {
            MessageBox.Show(message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static DialogResult ShowYesNoAndTips(string message)
        {
            return MessageBox.Show(message, "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
    }
}

namespace KGIS.Framework.Utils.ExtensionMethod
{
    public static class ExtensionMethods
    {
        /// <summary>The trimmed text of the value; null and DBNull give "".</summary>
        public static string ToTrim(this object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : value.ToString().Trim();
        }

        /// <summary>The value as a number; 0 when it is not one.</summary>
        public static double ToDouble(this object value)
        {
            if (value is double)
                return (double)value;
            double result;
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static double ToDouble(this object value, int digits)
        {
            return Math.Round(value.ToDouble(), digits);
        }

        /// <summary>The value as a whole number; 0 when it is not one.</summary>
        public static int ToInt(this object value)
        {
            int result;
            return int.TryParse(value.ToTrim(), out result) ? result : 0;
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
