/*
 * Checks the field validators against fresh DataEditor and Label pairs with the German texts
 * loaded, then checks BiDictionary and the document type codes. ValidationTests fills the
 * ResourceManager singleton from the embedded table before each test, so the expected
 * LanguageDefinitions texts are the German ones. Each validator is judged on its return value, the
 * last state its editor raised, and the texts it wrote into the error and format labels.
 */
using System;
using System.Globalization;
using System.Linq;
using CyneZo.Framework;
using CyneZo.Framework.Data;
using CyneZo.Framework.Resource;
using CyneZo.Framework.Utils;
using EvneTra.Capture;
using EvneTra.UI;
using EvneTra.UI.Controls;
using EvneTra.UI.Services;
using Xamarin.Forms;
using Xunit;

namespace EvneTra.Tests.App
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, which keeps the shared
    /// ResourceManager from being re-initialised or switched to another culture mid-test.
    /// </summary>
    [Collection("ResourceManager")]
    public class ValidationTests
    {
        public ValidationTests()
        {
            Unique.GetInstance<ResourceManager>(false).Init(XmlSerializerUtils.FromXml<NDataTable>(typeof(LanguageDefinitions).Assembly.GetManifestResourceStream("EvneTra.Resources.EvneTra.nvl")));
            LanguageDefinitions.RM.CurrentCulture = new CultureInfo("de");
        }

        // Runs one check on fresh editors; returns its result, the editor's last verify state and both labels.
        static Tuple<bool, bool?, string, string> Check(Func<DataEditor, Label, Label, bool> check, string text, Label format = null)
        {
            var editor = new DataEditor { Text = text, Placeholder = "VORNAME" };
            bool? state = null;
            // The sender of StateChanged carries the verify result as a bool; state stays null if
            // the validator never raises the event.
            editor.StateChanged += (s, e) => state = (bool)s;
            var err = new Label();
            // Item4 is null when no format label was passed, so the result of a validator that
            // only fills the error label can still be compared whole.
            return Tuple.Create(check(editor, err, format), state, err.Text, format == null ? null : format.Text);
        }

        static Tuple<bool, bool?, string, string> Phone(string prefix, string number)
        {
            // The prefix goes in its own editor; the number editor is the one whose state and
            // labels are returned.
            return Check((ed, err, f) => ValidationService.VerifyHandyNummer(new DataEditor { Text = prefix }, ed, err, f), number, new Label());
        }

        [Fact]
        public void PhoneNeedsCountryCodeAndNumberWithoutLeadingZero()
        {
            // Spaces around the number are accepted and leave both labels untouched.
            Assert.Equal(Tuple.Create(true, (bool?)true, (string)null, (string)null), Phone("+49", " 1701234567 "));
            Assert.Equal(Tuple.Create(false, (bool?)false, LanguageDefinitions.Handynummer, LanguageDefinitions.LoginDialogHandyNummer), Phone("+49", ""));
            Assert.False(Phone("+49", "01701234567").Item1);
            Assert.False(Phone("+49", "170 1234567").Item1);
            // Without a plus in the prefix the call fails without raising the number editor's
            // state, yet both labels still get their texts.
            Assert.Equal(Tuple.Create(false, (bool?)null, LanguageDefinitions.Handynummer, LanguageDefinitions.LoginDialogHandyNummer), Phone("49", "1701234567"));
        }

        [Fact]
        public void InsuranceNumberIsALetterAndNineDigits()
        {
            Func<DataEditor, Label, Label, bool> kv = ValidationService.VerifyVersicherungsNummer;
            Assert.Equal(Tuple.Create(true, (bool?)true, (string)null, (string)null), Check(kv, "A123456789", new Label()));
            // A null text fails like a wrong one and fills both labels.
            Assert.Equal(Tuple.Create(false, (bool?)false, LanguageDefinitions.Versichertennummer, LanguageDefinitions.LoginDialogVerifyVersicherungsNummer), Check(kv, null, new Label()));
            // Nine digits are one short; ten digits with no leading letter fail as well.
            Assert.False(Check(kv, "A12345678", new Label()).Item1);
            Assert.False(Check(kv, "1234567890", new Label()).Item1);
        }

        [Fact]
        public void NamesAndEmailAreOptionalButMustBeWellFormed()
        {
            Func<DataEditor, Label, Label, bool> name = ValidationService.VerifyName, mail = ValidationService.VerifyEmail;
            Assert.True(Check(name, "Anna-Lena O'Neill").Item1);
            // A blank or whitespace-only name counts as left out and passes.
            Assert.Equal(Tuple.Create(true, (bool?)true, (string)null, (string)null), Check(name, "  "));
            // A digit fails the name; the error label takes the editor's own placeholder and the
            // format label takes the optional-field hint.
            Assert.Equal(Tuple.Create(false, (bool?)false, "VORNAME", LanguageDefinitions.Login2Optional), Check(name, "Anna2", new Label()));
            Assert.True(Check(mail, "anna@example.de").Item1);
            Assert.True(Check(mail, "").Item1);
            // A missing top-level domain fails; only the error label is checked, since no format
            // label is passed.
            Assert.Equal(Tuple.Create(false, (bool?)false, LanguageDefinitions.Login2EMailAdresse, (string)null), Check(mail, "anna@example"));
            Assert.False(Check(mail, "anna example@x.de").Item1);
        }
    }

    public class AppLogicTests
    {
        [Fact]
        public void BiDictionaryMapsBothWays()
        {
            // Each key maps to one value and each value back to its key through GetKey.
            var map = new BiDictionary<DocumentType, string>();
            map.Add(DocumentType.Alle, "Alle");
            map.Add(DocumentType.Krankmeldung, "AU");
            Assert.Equal(2, map.Count);
            // Values keeps insertion order.
            Assert.Equal(new[] { "Alle", "AU" }, map.Values);
            Assert.Equal("AU", map[DocumentType.Krankmeldung]);
            Assert.Equal(DocumentType.Krankmeldung, map.GetKey("AU"));
            // A value already mapped to another key is refused with ArgumentException, and the
            // unchanged count shows that nothing was added.
            Assert.Throws<ArgumentException>(() => map.Add(DocumentType.Studienbescheinigung, "AU"));
            Assert.Equal(2, map.Count);
        }

        [Fact]
        public void EachDocumentTypeHasItsOwnCode()
        {
            // Enum.GetValues lists members by value, so this requires DocumentType to have exactly
            // three members whose codes, in value order, are ALL, AU and IM.
            Assert.Equal(new[] { "ALL", "AU", "IM" }, Enum.GetValues(typeof(DocumentType)).Cast<DocumentType>().Select(DocCode.GetCode));
        }
    }
}
