// Stand-in for I2 Localization's LocalizationManager (I2.Loc): one language of terms that the host gives, global parameters, and term lookup that applies them ("{[NAME]}" replaced by the parameter's value, itself translated when it names a term). Plain stand-in, not the product; no language sources, plurals or right-to-left fixes.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static readonly Dictionary<string, string> Terms = new Dictionary<string, string>();
        static readonly Regex Placeholder = new Regex(@"\{\[([^\[\]{}]+)\]\}");

        public static LocalizationGlobalParams GlobalParams { get; } = new LocalizationGlobalParams();

        /// <summary>Stand-in only: gives (or replaces) the translation of a term, as a language source would.</summary>
        public static void AddTerm(string term, string translation) => Terms[term] = translation;

        /// <summary>The term's translation, or null when no term of that name exists; with applyParameters, each "{[NAME]}" takes the global parameter's value, left as written when the parameter is unset.</summary>
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false)
        {
            // FixForRTL, maxLineLengthForRTL and ignoreRTLnumbers are ignored here; I2 uses them
            // to reorder right-to-left text.
            if (string.IsNullOrEmpty(Term) || !Terms.TryGetValue(Term, out var translation))
            {
                return null;
            }
            if (applyParameters)
            {
                translation = WithGlobalParams(translation);
            }
            return translation;
        }

        // Each {[NAME]} whose global parameter is set becomes the parameter's value, or that value's translation when the value is itself a term.
        static string WithGlobalParams(string translation) => Placeholder.Replace(translation, placeholder =>
        {
            var value = GlobalParams.GetVariable(placeholder.Groups[1].Value);
            if (value == null)
            {
                return placeholder.Value;
            }
            return Terms.TryGetValue(value, out var term) ? term : value;
        });
    }

    /// <summary>The global parameters behind LocalizationManager.GlobalParams: named values that term lookups apply.</summary>
    public class LocalizationGlobalParams
    {
        readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

        public void SetVariable(string name, string value) => Variables[name] = value;

        internal string GetVariable(string name) => Variables.TryGetValue(name, out var value) ? value : null;
    }
}
