/*
 * Stand-in for I2 Localization, the game's text store: a small working replacement. Sources hold
 * their languages and terms, and each term really stores its translations, so they can be read back.
 */
namespace Il2CppI2.Loc
{
    public enum eTermType { Text }

    public static class LocalizationManager
    {
        public static List<LanguageSourceData> Sources { get; } = new();
    }

    public sealed class LanguageData
    {
        public string Name;
    }

    public sealed class TermData
    {
        public string Term;
        public eTermType TermType;
        public string[] Languages;

        public void SetTranslation(int idx, string translation, string specialization)
        {
            Languages[idx] = translation;
        }
    }

    public sealed class LanguageSourceData
    {
        public List<LanguageData> mLanguages = new();
        public List<TermData> mTerms = new();

        public bool ContainsTerm(string term) => GetTermData(term) != null;

        public TermData GetTermData(string term) => mTerms.Find(data => data.Term == term);

        public TermData AddTerm(string term, eTermType termType, bool saveSource)
        {
            var data = GetTermData(term);
            if (data == null)
            {
                data = new TermData { Term = term, TermType = termType, Languages = new string[mLanguages.Count] };
                mTerms.Add(data);
            }
            return data;
        }
    }
}
