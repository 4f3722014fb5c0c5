using System;
using System.Linq;

// copied from http://stackoverflow.com/questions/281640/how-do-i-get-a-human-readable-file-size-in-bytes-abbreviation-using-net
// reworked scaling according to http://en.wikipedia.org/wiki/Kibibyte

namespace ToolBox
{
    /// <summary>A provider to facilitate formatting ByteSize values.
    /// <para>Format strings supported:</para>
    /// <para/>
    /// <para>format         output</para>
    /// <para>------         ------</para>
    /// <para>kB             Kilobytes</para>
    /// <para>mB             Megabytes</para>
    /// <para>gB             Gigabytes</para>
    /// <para>B              Bytes</para>
    /// <para>fs             Scaled to the largest fitting unit</para>
    /// <para>##.## kB       Formatted (kB) value with unit. </para>
    /// <para>##.## mB       Formatted (mB) value with unit. </para>
    /// <para>##.## gB       Formatted (gB) value with unit. </para>
    /// <para>##.## B        Formatted (B ) value with unit. </para>
    /// <para>else           Returns string.Format(format, arg);</para>
    /// </summary>
    public class FileSizeFormatProvider : ICustomFormatter, IFormatProvider
    {
        /// <summary>
        /// Units are binary: kB means 1024 bytes, mB 1024², gB 1024³.
        /// </summary>
        private static readonly decimal kibibyte = 1024;
        private static readonly decimal mebibyte = 1048576;
        private static readonly decimal gibibyte = 1073741824;

        #region IFormatProvider Members

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter)) return this;
            return null;
        }

        #endregion

        #region ICustomFormatter Members

        public string Format(string format, object arg,
          IFormatProvider formatProvider)
        {
            // The format's leading unit prefix, case ignored, selects the scaling. A null, empty
            // or unrecognised format falls back to ordinary formatting.
            if (string.IsNullOrEmpty(format) || (
              !format.StartsWith("kB", StringComparison.OrdinalIgnoreCase) &&
              !format.StartsWith("mB", StringComparison.OrdinalIgnoreCase) &&
              !format.StartsWith("gB", StringComparison.OrdinalIgnoreCase) &&
              !format.StartsWith("fs", StringComparison.OrdinalIgnoreCase) &&
              !format.StartsWith("B", StringComparison.OrdinalIgnoreCase)))
            {
                return DefaultFormat(format, arg, formatProvider);
            }

            // Only long, decimal and int are scaled. Other types, including double and short, go
            // to the default formatting.
            if (arg is long || arg is decimal || arg is int)
            {
                decimal size;

                try
                {
                    size = Convert.ToDecimal(arg);
                }
                catch (InvalidCastException)
                {
                    return DefaultFormat(format, arg, formatProvider);
                }

                
                string defaultUnit;
                // "B" is the only one-character prefix.
                string prefix = format.StartsWith("B", StringComparison.OrdinalIgnoreCase) ? "B" : format.Substring(0, 2).ToUpper();
                switch (prefix)
                {
                    case "KB":
                        size /= kibibyte;
                        defaultUnit = "kB";
                        break;
                    case "MB":
                        size /= mebibyte;
                        defaultUnit = "mB";
                        break;
                    case "GB":
                        size /= gibibyte;
                        defaultUnit = "gB";
                        break;
                    case "B":
                    case "FS":
                        if (size > gibibyte) {
                            size /= gibibyte;
                            defaultUnit = "gB";
                        }
                        else if (size > mebibyte) { 
                            size /= mebibyte;
                            defaultUnit = "mB";
                        }
                        else if (size > kibibyte)
                        {
                            size /= kibibyte;
                            defaultUnit = "kB";
                        }
                        else
                        {
                            defaultUnit = "Bytes";
                        }
                        break;
                    default:
                        defaultUnit = "Bytes";
                        break;
                }
                
                // Whatever follows the prefix is used as a numeric format for the scaled size. An
                // empty remainder defaults to "##.## ".
                string formatUnit = format.Substring(prefix.Length);
                if (string.IsNullOrEmpty(formatUnit)) formatUnit = "##.## ";

                return string.Format("{0:" + formatUnit + "} {1}", size, defaultUnit);
            }
            else
            {
                return DefaultFormat(format, arg, formatProvider);
            }
        }

        /// <summary>
        /// Uses the argument's own IFormattable formatting with the given format string, otherwise
        /// its ToString.
        /// </summary>
        private static string DefaultFormat(string format, object arg,
          IFormatProvider formatProvider)
        {
            IFormattable formattableArg = arg as IFormattable;
            if (formattableArg != null)
            {
                return formattableArg.ToString(format, formatProvider);
            }
            return arg.ToString();
        }

        #endregion
    }
}
