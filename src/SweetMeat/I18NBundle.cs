/*
 * Turns keys into display text. The case and format variants both start from the plain lookup, so
 * they change whatever it returns, whether text or key.
 */
using System.Collections.Generic;

namespace SweetMeat
{
    /// <summary>
    /// The texts of one bundle in the current language. A missing key comes back as the key itself.
    /// </summary>
    public class I18NBundle
    {
        public enum CaseType
        {
            FIRST_LETTER_UPPER,
            ALL_UPPER
        }

        private Dictionary<string, string> texts;

        public I18NBundle(Dictionary<string, string> texts)
        {
            // A null dictionary, which I18N passes for a bundle its file lacks, becomes an empty
            // one, so lookups need no null check.
            this.texts = texts != null ? texts : new Dictionary<string, string>();
        }

        public string Get(string key)
        {
            string text;
            // TryGetValue throws on a null key, so a null key is returned as null instead.
            if (key != null && texts.TryGetValue(key, out text))
            {
                return text;
            }
            return key;
        }

        public string Get(string key, CaseType caseType)
        {
            string text = Get(key);
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            if (caseType == CaseType.ALL_UPPER)
            {
                return text.ToUpperInvariant();
            }
            // FIRST_LETTER_UPPER changes only the first character, so "play now" gives "Play now".
            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        public string Format(string key, params object[] args)
        {
            return string.Format(Get(key), args);
        }
    }
}
