/*
 * Formats the current local time as a culture-invariant "yyyy-MM-dd HH:mm:ss" string.
 */
using System;
using System.Globalization;

namespace SipModificationChecker
{
    static public class EnvHelper
    {
        static public string GetDateTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
