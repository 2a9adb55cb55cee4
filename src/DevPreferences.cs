/*
 * Provides two helpers for the mod's preference category. The first makes debug entries that are
 * hidden from the settings menu and forced to a fixed value, whatever the player's file loaded.
 * The second publishes the category's names and descriptions as terms in the game's first I2
 * localization source. French text goes to the French language and the English text to every other
 * language.
 */
using MelonLoader;

/// <summary>
/// Paramètre de mise au point, masqué dans les réglages et jamais écrit
/// avec sa valeur par défaut dans le fichier du joueur.
/// </summary>
internal static class DevPreferences
{
    public static MelonPreferences_Entry<T> CreateDevEntry<T>(
        this MelonPreferences_Category category, string identifier,
        T value, string description = null)
    {
        // The single value serves as both the default and the value in force, so the player's file
        // can never change it.
        return CreateDevEntry(category, identifier, value, value, description);
    }

    /// <summary>
    /// Paramètre de mise au point : la valeur utilisée reste release, quelle
    /// que soit celle du fichier du joueur.
    /// </summary>
    public static MelonPreferences_Entry<T> CreateDevEntry<T>(
        this MelonPreferences_Category category, string identifier,
        T value, T release, string description = null)
    {
        // The entry is created with release as its default, and MelonLoader's dont_save_default
        // keeps it out of the file while it equals that default.
        var entry = category.CreateEntry(identifier, release, description: description,
            is_hidden: true, dont_save_default: true);

        // Le fichier du joueur a pu charger une autre valeur : on impose release.
        entry.Value = release;

        return entry;
    }
}

/// <summary>
/// Traductions des paramètres d'un mod, ajoutées à la première source I2 du jeu.
/// </summary>
internal static class PreferenceTexts
{
    /// <summary>
    /// Ajoute les termes de la catégorie. entries : une ligne par paramètre,
    /// le nom français en Name, puis le nom et la description pour les
    /// autres langues.
    /// </summary>
    public static void Register(
        MelonPreferences_Category category,
        string english,
        IReadOnlyDictionary<string, (string Name, string EnglishName, string EnglishDescription)> entries,
        IReadOnlyDictionary<string, string> groups = null)
    {
        try
        {
            var sources = Il2CppI2.Loc.LocalizationManager.Sources;
            // An empty or missing source list returns without writing anything, so a later call
            // can publish once localization is loaded.
            if (sources == null || sources.Count == 0) return;
            var source = sources[0];
            var prefix = $"Mods/{category.Identifier}";
            // The category Name term is written after everything else. If a call threw partway
            // through, this term is absent, and the next call fills the gaps because Term skips
            // terms that already exist.
            if (source.ContainsTerm($"{prefix}/Name")) return; // déjà publié

            // A null groups map is treated as empty. Each key is both the last segment of the term
            // and its French text, and the value is used for all other languages.
            foreach (var (caption, french) in groups
                         ?? new Dictionary<string, string>())
                Term($"{prefix}/Group/{caption}", caption, french);

            // Only entries that have a row in the map get terms, and rows for unknown identifiers
            // are ignored. The French description comes from the entry itself, with a null
            // description becoming an empty string.
            foreach (var entry in category.Entries)
                if (entries.TryGetValue(entry.Identifier, out var texts))
                {
                    Term($"{prefix}/{entry.Identifier}/Name",
                        texts.Name, texts.EnglishName);
                    Term($"{prefix}/{entry.Identifier}/Description",
                        entry.Description ?? "", texts.EnglishDescription);
                }

            // En dernier : sa présence marque la catégorie comme déjà publiée.
            Term($"{prefix}/Name", category.DisplayName ?? category.Identifier,
                english);

            // Terms that already exist are left untouched. For languages [English, French,
            // German], indexes 0, 1 and 2 receive other, french and other.
            void Term(string term, string french, string other)
            {
                if (source.ContainsTerm(term)) return;
                var data = source.AddTerm(term, Il2CppI2.Loc.eTermType.Text, true);
                var languages = source.mLanguages;
                for (var i = 0; i < languages.Count; i++)
                    data.SetTranslation(i,
                        languages[i].Name == "French" ? french : other, null);
            }
        }
        catch (Exception e)
        {
            // Non bloquant.
            MelonLogger.Warning($"Traductions de '{category.Identifier}' : {e.Message}");
        }
    }
}
