/*
 * Holds the notepad's preferences and stores them as indented JSON in a folder under the user's
 * application data. Loading and saving swallow every exception, so a missing, unreadable or
 * malformed file just yields the defaults.
 */
using System.Text.Json;

namespace BlocNotesFacile;

/// <summary>Preferences du bloc-notes, sauvegardees dans %AppData%.</summary>
public class Reglages
{
    public string Police { get; set; } = "Consolas";
    public float Taille { get; set; } = 11f;
    public bool Gras { get; set; }
    public bool Italique { get; set; }
    public bool Agrandie { get; set; }
    public bool RetourLigne { get; set; } = true;
    public bool BarreEtat { get; set; } = true;
    public int X { get; set; } = -1;
    public int Y { get; set; } = -1;
    public int Largeur { get; set; } = 900;
    public int Hauteur { get; set; } = 600;
    public List<string> Recents { get; set; } = new();

    private static string Dossier =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Bloc-notes Facile");
    private static string Fichier => Path.Combine(Dossier, "reglages.json");

    public static Reglages Charger()
    {
        try
        {
            // A file containing the JSON literal null deserializes to null, hence the fallback to
            // a fresh instance with defaults.
            if (File.Exists(Fichier)) return JsonSerializer.Deserialize<Reglages>(File.ReadAllText(Fichier)) ?? new Reglages();
        }
        catch { }
        return new Reglages();
    }

    public void Enregistrer()
    {
        try
        {
            // CreateDirectory does nothing when the folder already exists, so the first save
            // creates it.
            Directory.CreateDirectory(Dossier);
            File.WriteAllText(Fichier, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { /* reglages non sauvegardables : on ignore */ }
    }
}
