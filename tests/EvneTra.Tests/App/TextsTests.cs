/*
 * Checks the embedded text table against LanguageDefinitions, and that every culture's texts
 * format correctly and name existing HTML pages. LoadTable reads the embedded table and hands it
 * to the ResourceManager singleton, which LanguageDefinitions reads through RM, so each test calls
 * it before switching cultures.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CyneZo.Framework;
using CyneZo.Framework.Data;
using CyneZo.Framework.Resource;
using EvneTra.Capture;
using EvneTra.UI;
using Xunit;

namespace EvneTra.Tests.App
{
    [Collection("ResourceManager")]
    public class TextsTests
    {
        /// <summary>
        /// These are the names of all string properties of LanguageDefinitions; they must match the
        /// table's keys one to one.
        /// </summary>
        static readonly string[] Texts = typeof(LanguageDefinitions).GetProperties().Where(p => p.PropertyType == typeof(string)).Select(p => p.Name).ToArray();

        // As Module.Init: the table embedded beside LanguageDefinitions, read by the framework into RM.
        static NDataTable LoadTable()
        {
            var table = XmlSerializerUtils.FromXml<NDataTable>(typeof(LanguageDefinitions).Assembly.GetManifestResourceStream("EvneTra.Resources.EvneTra.nvl"));
            Unique.GetInstance<ResourceManager>(false).Init(table);
            return table;
        }

        [Fact]
        public void TableLoadsAndTextsFollowTheCulture()
        {
            var table = LoadTable();
            var rm = LanguageDefinitions.RM;
            Assert.Equal(87, Texts.Length);
            // Both sides are sorted before the comparison, so row order doesn't matter, but a
            // missing, extra or doubled key fails.
            Assert.Equal(Texts.OrderBy(x => x), table.Rows.Select(r => (string)r.Items[0]).OrderBy(x => x));
            // Every item from the third on, which holds the per-culture texts, must be non-blank.
            Assert.All(table.Rows, r => Assert.All(r.Items.Skip(2), x => Assert.False(string.IsNullOrWhiteSpace((string)x))));
            var when = new DateTime(2024, 5, 3, 14, 7, 0);

            rm.CurrentCulture = new CultureInfo("de");
            Assert.Equal("Abbrechen", LanguageDefinitions.ButtonCancel);
            Assert.Equal(Enum.GetNames(typeof(DocumentType)), LanguageDefinitions.DocTypMap.Split(',').Select(x => x.Trim()));
            // The German format string renders 3 May 2024 14:07 as 03.05.2024 14:07; the English
            // one below gives 2024-05-03 14:07.
            Assert.Equal("Gesendet am 03.05.2024 14:07", string.Format(LanguageDefinitions.ArchiveItemFormatString, when));
            Assert.Equal("Erfasst am 03.05.2024 14:07", string.Format(LanguageDefinitions.OutboxItemFormatString, when));

            rm.CurrentCulture = new CultureInfo("en");
            Assert.Equal("Cancel", LanguageDefinitions.ButtonCancel);
            // The English list may use other words, but it must still have one entry per document
            // type.
            Assert.Equal(3, LanguageDefinitions.DocTypMap.Split(',').Length);
            Assert.Equal("Sent on 2024-05-03 14:07", string.Format(LanguageDefinitions.ArchiveItemFormatString, when));
        }

        [Fact]
        public void EveryHtmlPageLoadsAsStylesLoadsIt()
        {
            LoadTable();
            var rm = LanguageDefinitions.RM;
            foreach (var culture in rm.SupportedCultures.ToArray())
            {
                rm.CurrentCulture = culture;
                foreach (var page in Texts.Where(x => x.StartsWith("HTML_")))
                {
                    // Styles.LoadHtml: the resource named by the page's text + HtmlExt in the app's assembly
                    using (var reader = new StreamReader(typeof(Styles).Assembly.GetManifestResourceStream(rm.CurrentLanguage.GetString(page) + LanguageDefinitions.HtmlExt)))
                    {
                        var html = reader.ReadToEnd();
                        Assert.StartsWith("<", html);
                        // The HTML_ASS page must also carry a phone link.
                        if (page == "HTML_ASS")
                            Assert.Contains("href=\"tel:", html);
                    }
                }
            }
        }
    }
}
