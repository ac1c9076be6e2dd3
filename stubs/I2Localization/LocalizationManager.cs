// Stand-in for the I2 Localization library (I2.Loc): LocalizationManager. Plain: GetTranslation looks a term up in the terms that the host or a test gives (AddLanguage, AddTerm: not in the library) and answers its translation for the current language, or null when it has none. Only what src/ calls.
using System.Collections.Generic;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		// language name -> language code, in the order added
		private static readonly List<KeyValuePair<string, string>> languages = new List<KeyValuePair<string, string>>();
		// term -> (language name -> translation)
		private static readonly Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>();
		private static string currentLanguage = string.Empty;
		private static string currentLanguageCode = string.Empty;

		/// <summary>Name of the current language ("" until a language is known); only a known language can be chosen.</summary>
		public static string CurrentLanguage
		{
			get { return currentLanguage; }
			set
			{
				int i = FindLanguage(value, false);
				if (i >= 0)
				{
					currentLanguage = languages[i].Key;
					currentLanguageCode = languages[i].Value;
				}
			}
		}

		/// <summary>Code of the current language (e.g. "en-US"); only a known code can be chosen.</summary>
		public static string CurrentLanguageCode
		{
			get { return currentLanguageCode; }
			set
			{
				int i = FindLanguage(value, true);
				if (i >= 0)
				{
					currentLanguage = languages[i].Key;
					currentLanguageCode = languages[i].Value;
				}
			}
		}

		/// <summary>The term's translation for the current language; null for a term or translation it lacks.</summary>
		public static string GetTranslation(string term)
		{
			Dictionary<string, string> translations;
			string translation;
			if (string.IsNullOrEmpty(term) || !terms.TryGetValue(term, out translations)
				|| !translations.TryGetValue(currentLanguage, out translation))
			{
				return null;
			}
			return translation;
		}

		/// <summary>Not in the library (its languages come from a source asset): makes a language known. The first one known becomes the current one.</summary>
		public static void AddLanguage(string language, string code)
		{
			int i = FindLanguage(language, false);
			if (i >= 0)
			{
				languages[i] = new KeyValuePair<string, string>(language, code);
				if (currentLanguage == language)
				{
					currentLanguageCode = code;
				}
				return;
			}
			languages.Add(new KeyValuePair<string, string>(language, code));
			if (languages.Count == 1)
			{
				currentLanguage = language;
				currentLanguageCode = code;
			}
		}

		/// <summary>Not in the library (its terms come from a source asset): gives a term's translation for a language, adding the language (without a code) if unknown.</summary>
		public static void AddTerm(string term, string language, string translation)
		{
			if (FindLanguage(language, false) < 0)
			{
				AddLanguage(language, string.Empty);
			}
			Dictionary<string, string> translations;
			if (!terms.TryGetValue(term, out translations))
			{
				translations = new Dictionary<string, string>();
				terms[term] = translations;
			}
			translations[language] = translation;
		}

		private static int FindLanguage(string nameOrCode, bool byCode)
		{
			for (int i = 0; i < languages.Count; i++)
			{
				if ((byCode ? languages[i].Value : languages[i].Key) == nameOrCode)
				{
					return i;
				}
			}
			return -1;
		}
	}
}
