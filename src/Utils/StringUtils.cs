/*
 * Formats the current local time as a year-first, 24-hour timestamp string.
 */
namespace AITranslate.Utils
{
    using System;

    public class StringUtils
    {
        public static string DateTimeNow()
        {
            return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        }
    }
}
