/*
 * Loads a table of translations into one LanguageString per language column and tracks the current
 * one. RegionChanged is raised when the culture is switched to a different one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneZo.Framework.Data;
using CyneZo.Framework.Utils;

namespace CyneZo.Framework.Resource
{
    public class ResourceManager :IService
    {
        protected List<LanguageString> languages;


        private LanguageString language;

        private ResourceManager()
        {

        }

        public event EventHandler RegionChanged;

        public System.Globalization.CultureInfo CurrentCulture
        {
            get
            {
                return CurrentLanguage.CultureInfo;
            }
            set
            {
                // If no loaded language has the new culture, language becomes null; the next read
                // then falls back to the system culture or the first language, and the event still
                // fires.
                if (!CurrentLanguage.CultureInfo.Equals(value))
                {
                    language = languages.FirstOrDefault(x => x.CultureInfo.Equals(value));
                    if (RegionChanged != null)
                        RegionChanged(this, EventArgs.Empty);
                }
            }
        }

        public LanguageString CurrentLanguage
        {
            get
            {
                // Picks the system's current culture or its parent (en for en-GB), else the first
                // column's language; Init must have loaded at least one language or languages[0] throws.
                if (language == null)
                {
                    language = languages.FirstOrDefault(x => x.CultureInfo.Equals(System.Globalization.CultureInfo.CurrentCulture)
                        || x.CultureInfo.Equals(System.Globalization.CultureInfo.CurrentCulture.Parent));
                    if (language == null)
                        language = languages[0];
                }

                return language;
            }
        }

        public IEnumerable<System.Globalization.CultureInfo> SupportedCultures
        {
            get
            {
                return languages.Select(x => x.CultureInfo);
            }
        }

        /// <summary>
        /// Column 0 holds the key and each column from index 2 holds one language; column 1 is not
        /// read. Only the part of a column name before '-' or '_' picks the culture, so "de_DE"
        /// becomes "de". A key repeated across rows, ignoring case, makes Dictionary.Add throw.
        /// </summary>
        public void Init(NDataTable langTable)
        {
            languages = new List<LanguageString>();
            // Cleared so that the next CurrentLanguage read picks again from the new list.
            language = null;

            for (int i = 2; i < langTable.Columns.Count; i++)
            {
                var nameParts = langTable.Columns[i].Name.Split(new[] { '-', '_' });
                LanguageString lang = new LanguageString()
                {
                    CultureInfo = new System.Globalization.CultureInfo(nameParts[0])
                };

                langTable.Rows.ForEach(x =>
                {
                    lang.dict.Add(x.Items[0].ToString(), x.Items[i].ToString());
                });

                languages.Add(lang);
            }
        }
    }
}
