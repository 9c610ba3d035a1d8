// Stand-in for the maker's WDLocale library: looks strings up in the strings.txt of the current UI
// culture's folder under Locale next to the exe, one key=value a line, falling back to en-US.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace WDLocale
{
    public class LocaleMgr
    {
        /// <summary>
        /// The strings key that names the locale's font.
        /// </summary>
        const string FontKey = "FONT_FAMILY";

        static LocaleMgr _Instance = null;
        private readonly Dictionary<string, string> _Strings = new Dictionary<string, string>();

        /// <summary>
        /// Made on first use, so after Program has set the UI culture from its locale argument.
        /// </summary>
        public static LocaleMgr Instance
        {
            get
            {
                if (null == _Instance)
                {
                    _Instance = new LocaleMgr();
                }
                return _Instance;
            }
        }

        private LocaleMgr()
        {
            string file = Path.Combine(LocaleDir, "strings.txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        _Strings[line.Substring(0, equals).Trim()] = line.Substring(equals + 1);
                    }
                }
            }
        }

        public string LocaleDir
        {
            get
            {
                string locales = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Locale");
                string dir = Path.Combine(locales, CultureInfo.CurrentUICulture.Name);
                return Directory.Exists(dir) ? dir : Path.Combine(locales, "en-US");
            }
        }

        public string LookupString(string key, string fallback)
        {
            string value;
            return _Strings.TryGetValue(key, out value) ? value : fallback;
        }

        public FontFamily Font
        {
            get
            {
                string name = LookupString(FontKey, null);
                return String.IsNullOrWhiteSpace(name) ? SystemFonts.MessageFontFamily : new FontFamily(name);
            }
        }
    }
}
