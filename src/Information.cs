using System.Text.RegularExpressions;

namespace DALSATIX
{

    /// <summary>
    /// Static checks only; the private constructor below keeps the class from being instantiated.
    /// </summary>
    public sealed class Information
    {
        // ":ss", "m:ss", "mm:ss", "h:mm:ss" and "hh:mm:ss", digits only
        private const string LengthLayouts = "([0-9]{0,2}|[0-9]{1,2}:[0-9]{2}):[0-9]{2}";

        #region "constructor(s)"

        private Information()
        {
        }

        #endregion

        #region "public methods"

        public static bool IsDate(object expression)
        {
            return Microsoft.VisualBasic.Information.IsDate(expression);
        }

        /// <summary>
        /// True for the layouts that DateAndTime.ParseLengthValue reads by length: ":ss", "m:ss",
        /// "mm:ss", "h:mm:ss" and "hh:mm:ss".
        /// </summary>
        public static bool IsLength(string text)
        {
            return text != null && Regex.IsMatch(text, $"^{LengthLayouts}$");
        }

        /// <summary>
        /// The same layouts as IsLength, each with an optional fractional tail such as ".5".
        /// </summary>
        public static bool IsLengthH(string text)
        {
            return text != null && Regex.IsMatch(text, $@"^{LengthLayouts}(\.[0-9]+)?$");
        }

        #endregion
    }

}
