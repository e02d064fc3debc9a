/*
 * Supports switching the UI language. LocExtension binds a key one-way through an indexer on
 * TranslationSource.Instance. LanguageManager caches CultureInfo objects per language code and
 * builds the flag list from the language settings held by the page switcher. Choosing a language
 * through GetCultureInfoObject also records its code and matching XML document in static fields
 * for other code to read.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows;
using System.Linq;
using System.Security.Policy;
using System.Globalization;
using System.IO;
using System.Xml.Linq;



namespace GarreNex
{
    public class LocExtension : Binding
    {
        public LocExtension(string name) : base("[" + name + "]")
        {
            Mode = BindingMode.OneWay;
            Source = TranslationSource.Instance;
        }
    }

    public static class LanguageManager
    {
        private static Dictionary<String, CultureInfo> _cdict =new Dictionary<String, CultureInfo>();
        public static String CurrentCultureCode = "";

        /// <summary>
        /// Updates the current code and document before looking at the cache, so both change even
        /// when the culture was already cached.
        /// </summary>
        public static CultureInfo GetCultureInfoObject(string LanguageCode)
        {
            CurrentCultureCode = LanguageCode;
            // If no language entry has this code, FirstOrDefault yields null and CurrentLangDoc
            // becomes null.
            CurrentLangDoc = Switcher.pageSwitcher.Settings.LanguageSettings.FirstOrDefault(x => x.code == LanguageCode)?.doc;

            CultureInfo c;
            if(_cdict.TryGetValue(LanguageCode, out c))
            {
                return c;
            }
            else
            {
                // An unknown code makes the CultureInfo constructor throw; by then the code and
                // document fields have already been changed.
                c = new CultureInfo(LanguageCode);
                _cdict.Add(LanguageCode, c);
                return c;
            }
        }

        private static List<Flag> _flags;
        public static List<Flag> Flags
        {
            get
            {
                // The list is built once on first access, so later changes to the language
                // settings are not reflected.
                if (_flags == null)
                {
                    _flags = new List<Flag>();
                    for (int i = 0; i < Switcher.pageSwitcher.Settings.LanguageSettings.Count; i++)
                    {
                        string flag = Switcher.pageSwitcher.Settings.LanguageSettings[i].flag;
                        if (flag != null)
                        {
                            // One leading separator is dropped so the path resolves against the
                            // current directory: "/flags/en.png" becomes "flags/en.png" and then
                            // the current directory plus that.
                            if (flag.StartsWith("\\") || flag.StartsWith("/"))
                            {
                                flag = flag.Substring(1);
                            }
                            flag = Path.GetFullPath(flag);
                            // Entries whose file does not exist are skipped silently, so Flags can
                            // hold fewer items than there are languages.
                            if(System.IO.File.Exists(flag))
                            {
                                // The language code is stored as FlagName.
                                _flags.Add(new Flag(flag, Switcher.pageSwitcher.Settings.LanguageSettings[i].code));
                            }
                        }
                    }
                }
                return _flags;
            }
        }

        /// <summary>
        /// Stays null until GetCultureInfoObject finds a language entry with this code.
        /// </summary>
        public static XDocument CurrentLangDoc = null;
    }

    public class Flag
    {
        public string IconPath { get; set; }
        public string FlagName { get; set; }
        public Flag(string FlagIconPath, string FlagName)
        {
            IconPath = FlagIconPath;
            this.FlagName = FlagName;
        }
    }

}
