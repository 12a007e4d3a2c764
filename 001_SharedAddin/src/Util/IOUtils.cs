using System;
using System.Globalization;
using System.IO;
using SharedAddin.Settings;
using IOUtilsResources = SharedAddin.Resources.Util.IOUtils;

namespace SharedAddin.Util
{
    /// <summary>
    /// Temporary folders, file extensions, and the conversion between byte counts and size texts
    /// such as "10 MB". Each FILE_SIZE_UNIT step is 1024 times the one before, starting at KB.
    /// </summary>
    internal static class IOUtils
    {
        /// <summary>
        /// The longest path Windows accepts (MAX_PATH), terminating null included.
        /// </summary>
        public const int MaxPath = 260;

        private const int BYTES_PER_STEP = 1024;
        private const int FRACTION_DIGITS = 2;
        /// <summary>
        /// Temporary folders are named after a Guid in its 32-digit "N" form.
        /// </summary>
        private const string TEMP_FOLDER_NAME_FORMAT = "N";
        private const int TEMP_FOLDER_NAME_LENGTH = 32;

        /// <summary>
        /// Creates a new, empty folder with a unique name under the user's temporary folder.
        /// </summary>
        /// <returns>The full path of the folder.</returns>
        public static string CreateTempFolder()
        {
            string folderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(TEMP_FOLDER_NAME_FORMAT));
            Directory.CreateDirectory(folderPath);
            return folderPath;
        }

        /// <summary>
        /// The length of every path CreateTempFolder returns, so callers can tell how long a file
        /// name inside it may be.
        /// </summary>
        public static int GetMaxTempFolderPathLength()
        {
            return Path.Combine(Path.GetTempPath(), new string('0', TEMP_FOLDER_NAME_LENGTH)).Length;
        }

        /// <summary>
        /// The extension of pFileName without its dot, for example "pdf"; an empty string when it
        /// has none.
        /// </summary>
        public static string GetFileExtension(string pFileName)
        {
            string extension = Path.GetExtension(pFileName);
            return string.IsNullOrEmpty(extension) ? string.Empty : extension.Substring(1);
        }

        /// <summary>
        /// Formats a byte count in the largest unit of which it holds at least one. Without a
        /// fraction, a larger unit is only taken while the size stays whole in it, so that the text
        /// converts back to the same byte count: 1.5 MB reads "1536 KB".
        /// </summary>
        /// <param name="pBytes">The size in bytes.</param>
        /// <param name="pLocalized">True for display: the localized format and unit names. False
        /// for text that GetFormattedFileSizeParts and FileSizeInBytesFromFormatted read back:
        /// "number UNIT" with the FILE_SIZE_UNIT name.</param>
        /// <param name="pFraction">True to keep up to two decimals, false for a whole number.</param>
        public static string FormatFileSize(decimal pBytes, bool pLocalized, bool pFraction)
        {
            FILE_SIZE_UNIT unit = FILE_SIZE_UNIT.KB;
            decimal size = pBytes / BYTES_PER_STEP;

            while (unit < FILE_SIZE_UNIT.ZB && size >= BYTES_PER_STEP && (pFraction || size % BYTES_PER_STEP == 0))
            {
                size /= BYTES_PER_STEP;
                unit++;
            }

            size = Math.Round(size, pFraction ? FRACTION_DIGITS : 0, MidpointRounding.AwayFromZero);

            if (pLocalized)
            {
                // FileSizeFormats holds two number formats split as the unit lists are: the first
                // for whole sizes, the second for sizes with a fraction.
                string[] formats = IOUtilsResources.FileSizeFormats.Split(PackageSettings.UnitsDelimiter);
                return size.ToString(formats[pFraction ? 1 : 0], CultureInfo.CurrentCulture) + " " + GetLocalizedUnitName(unit);
            }

            return string.Format(CultureInfo.CurrentCulture, "{0} {1}", size, unit);
        }

        /// <summary>
        /// Converts a size text of the form "number UNIT", such as "10 MB", to bytes.
        /// </summary>
        /// <param name="pFormattedSize">The size text; the number is read in the current culture.</param>
        /// <param name="pLocalized">True when the unit is a localized unit name, false when it is a
        /// FILE_SIZE_UNIT name.</param>
        /// <exception cref="FormatException">The text is not a number followed by a unit.</exception>
        public static decimal FileSizeInBytesFromFormatted(string pFormattedSize, bool pLocalized)
        {
            decimal size;
            FILE_SIZE_UNIT unit;

            if (!TryParseFileSize(pFormattedSize, pLocalized, NumberStyles.Number, out size, out unit))
            {
                throw new FormatException(string.Format("Not a file size: \"{0}\"", pFormattedSize));
            }

            return size * GetUnitBytes(unit);
        }

        /// <summary>
        /// Splits a whole-number size text written by FormatFileSize(size, false, false) into its
        /// number and unit. On failure both ref values keep what they held.
        /// </summary>
        /// <returns>True when the text was read.</returns>
        public static bool GetFormattedFileSizeParts(string pFormattedSize, ref long pFileSize, ref FILE_SIZE_UNIT pFileSizeUnit)
        {
            decimal size;
            FILE_SIZE_UNIT unit;

            if (TryParseFileSize(pFormattedSize, false, NumberStyles.Integer, out size, out unit) &&
                size >= long.MinValue && size <= long.MaxValue)
            {
                pFileSize = (long)size;
                pFileSizeUnit = unit;
                return true;
            }

            return false;
        }

        private static bool TryParseFileSize(string pFormattedSize, bool pLocalized, NumberStyles pNumberStyles,
                                             out decimal pSize, out FILE_SIZE_UNIT pUnit)
        {
            pSize = 0;
            pUnit = FILE_SIZE_UNIT.KB;

            string[] parts = (pFormattedSize ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 &&
                   decimal.TryParse(parts[0], pNumberStyles, CultureInfo.CurrentCulture, out pSize) &&
                   TryParseUnit(parts[1], pLocalized, out pUnit);
        }

        private static bool TryParseUnit(string pUnitText, bool pLocalized, out FILE_SIZE_UNIT pUnit)
        {
            foreach (FILE_SIZE_UNIT unit in Enum.GetValues(typeof(FILE_SIZE_UNIT)))
            {
                string unitName = pLocalized ? GetLocalizedUnitName(unit) : unit.ToString();
                if (string.Equals(pUnitText, unitName, StringComparison.CurrentCultureIgnoreCase))
                {
                    pUnit = unit;
                    return true;
                }
            }

            pUnit = FILE_SIZE_UNIT.KB;
            return false;
        }

        /// <summary>
        /// 1024 for KB, 1024 x 1024 for MB, and so on up to ZB.
        /// </summary>
        private static decimal GetUnitBytes(FILE_SIZE_UNIT pUnit)
        {
            decimal bytes = BYTES_PER_STEP;
            for (FILE_SIZE_UNIT unit = FILE_SIZE_UNIT.KB; unit < pUnit; unit++)
            {
                bytes *= BYTES_PER_STEP;
            }
            return bytes;
        }

        private static string GetLocalizedUnitName(FILE_SIZE_UNIT pUnit)
        {
            switch (pUnit)
            {
                case FILE_SIZE_UNIT.KB:
                    return IOUtilsResources.FileSizeUnitKB;
                case FILE_SIZE_UNIT.MB:
                    return IOUtilsResources.FileSizeUnitMB;
                case FILE_SIZE_UNIT.GB:
                    return IOUtilsResources.FileSizeUnitGB;
                case FILE_SIZE_UNIT.TB:
                    return IOUtilsResources.FileSizeUnitTB;
                case FILE_SIZE_UNIT.PB:
                    return IOUtilsResources.FileSizeUnitPB;
                case FILE_SIZE_UNIT.EB:
                    return IOUtilsResources.FileSizeUnitEB;
                default:
                    return IOUtilsResources.FileSizeUnitZB;
            }
        }
    }
}
