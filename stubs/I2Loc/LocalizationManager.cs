// Stand-in for I2 Localization's LocalizationManager (I2.Loc): one language of terms that the host gives, global parameters, and term lookup that applies them as I2 does ("{[NAME]}" replaced by the parameter's value, itself translated when it names a term). Plain stand-in, not the product; no language sources, plurals or right-to-left fixes.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        static readonly Dictionary<string, string> Terms = new Dictionary<string, string>();

        public static LocalizationGlobalParams GlobalParams { get; } = new LocalizationGlobalParams();

        /// <summary>Stand-in only: gives (or replaces) the translation of a term, as a language source would.</summary>
        public static void AddTerm(string term, string translation) => Terms[term] = translation;

        /// <summary>The term's translation, or null when no term of that name exists (as I2 does); with applyParameters, "{[NAME]}" and "{[#NAME]}" take the global parameter's value, left as written when the parameter is unset.</summary>
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false)
        {
            if (string.IsNullOrEmpty(Term) || !Terms.TryGetValue(Term, out var translation))
            {
                return null;
            }
            if (applyParameters)
            {
                translation = ApplyLocalizationParams(translation);
            }
            return translation;
        }

        // I2's ApplyLocalizationParams with the global parameters as the only source.
        static string ApplyLocalizationParams(string translation)
        {
            int index = 0;
            while (index >= 0 && index < translation.Length)
            {
                int paramStart = translation.IndexOf("{[", index, StringComparison.Ordinal);
                if (paramStart < 0)
                {
                    break;
                }
                int paramEnd = translation.IndexOf("]}", paramStart, StringComparison.Ordinal);
                if (paramEnd < 0)
                {
                    break;
                }
                int subParam = translation.IndexOf("{[", paramStart + 1, StringComparison.Ordinal);
                if (subParam > 0 && subParam < paramEnd)
                {
                    index = subParam;
                    continue;
                }
                int offset = translation[paramStart + 2] == '#' ? 3 : 2;
                var name = translation.Substring(paramStart + offset, paramEnd - paramStart - offset);
                var result = GlobalParams.GetVariable(name);
                if (result != null)
                {
                    if (Terms.TryGetValue(result, out var localized))
                    {
                        result = localized;
                    }
                    var tag = translation.Substring(paramStart, paramEnd - paramStart + 2);
                    translation = translation.Replace(tag, result);
                    index = paramStart + result.Length;
                }
                else
                {
                    index = paramEnd + 2;
                }
            }
            return translation;
        }
    }

    /// <summary>The global parameters behind LocalizationManager.GlobalParams: named values that term lookups apply.</summary>
    public class LocalizationGlobalParams
    {
        readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

        public void SetVariable(string name, string value) => Variables[name] = value;

        internal string GetVariable(string name) => Variables.TryGetValue(name, out var value) ? value : null;
    }
}
