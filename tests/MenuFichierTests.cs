/*
 * Tests of the Fichier menu run through Utilisateur on a real window. Files are created in their
 * own temporary folders, and Open and Save As are answered by Chemin, which types the path into
 * the dialog. The tests check the bytes on disk, the text box, the title with its asterisk, and
 * the end of the status bar, which shows line endings and encoding. Recent files are seeded
 * through reglages.json and read back with Reglages.Charger.
 */
using System.Text;

namespace BlocNotesFacile.Tests;

/// <summary>Le menu Fichier : nouveau, nouvelle fenêtre, ouvrir, récents, enregistrer.</summary>
public class MenuFichierTests
{
    /// <summary>Dans la boîte Ouvrir ou Enregistrer sous, tape le chemin du fichier.</summary>
    private static Action<Form> Chemin(string c) => f => Utilisateur.Trouver<ComboBox>(f, b => b.DropDownStyle == ComboBoxStyle.DropDown).Text = c;

    /// <summary>
    /// Yes saves the typed "x" and keeps the file's LF ending, and No leaves the file untouched.
    /// Cancel keeps the edited text, shown with CRLF, and the title keeps its asterisk.
    /// </summary>
    [Theory]
    [InlineData("Yes", "xun\n", "")]
    [InlineData("No", "un\n", "")]
    [InlineData("Cancel", "un\n", "xun\r\n")]
    public void Nouveau_demande_d_enregistrer_puis_vide_le_texte(string reponse, string fichier, string texte)
    {
        string c = Utilisateur.NouveauFichier("un\n");
        using var u = new Utilisateur(c);
        u.Taper("type x");
        u.Repondre(reponse);
        u.Taper("key ctrl+n");
        Assert.Equal("Voulez-vous enregistrer les modifications de « essai.txt » ?", Assert.Single(u.Messages));
        Assert.Equal(fichier, File.ReadAllText(c));
        Assert.Equal(texte, u.Zone.Text);
        Assert.Equal(texte == "" ? "Sans titre - Bloc-notes Facile" : "*essai.txt - Bloc-notes Facile", u.Fenetre.Text);
        // A new document reports Windows (CRLF) and UTF-8, while the kept one still reports the
        // file's LF.
        Assert.EndsWith(texte == "" ? "Windows (CRLF) | UTF-8" : "Unix (LF) | UTF-8", u.Barre);
    }

    [Fact]
    public void Nouvelle_fenetre_demarre_une_autre_copie_du_programme()
    {
        // Running copies are found by scanning /proc for numeric folders whose command line names
        // the program. An entry that cannot be read counts as no match.
        static int[] Copies() => Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(p => p.All(char.IsDigit))
            .Where(p => { try { return File.ReadAllText($"/proc/{p}/cmdline").Contains("BlocNotesFacile.exe"); } catch { return false; } })
            .Select(int.Parse).ToArray();
        // Taking the list first keeps copies that were already running out of the result.
        int[] avant = Copies();
        using var u = new Utilisateur();
        u.Taper("key ctrl+shift+n");
        int[] nouvelles = [];
        // The loop polls for up to about 5 s, 50 times 100 ms.
        for (int i = 0; i < 50 && nouvelles.Length == 0; i++, Utilisateur.Attendre(100)) nouvelles = Copies().Except(avant).ToArray();
        // Every new copy is killed before the assertion, so a failing count still leaves no extra
        // window running.
        foreach (int p in nouvelles) System.Diagnostics.Process.GetProcessById(p).Kill();
        Assert.Single(nouvelles);
    }

    [Fact]
    public void Ouvrir_lit_l_encodage_et_les_fins_de_ligne_du_fichier_choisi()
    {
        // The file is UTF-16 BE with its byte-order mark and a single CR ending.
        string c = Utilisateur.NouveauFichier(Encoding.BigEndianUnicode.GetPreamble().Concat(Encoding.BigEndianUnicode.GetBytes("été\rhiver")).ToArray(), "saisons.txt");
        using var u = new Utilisateur();
        // Open is the dialog's button, and Chemin types the path into the editable combo box.
        u.Repondre("Open", Chemin(c));
        u.Taper("key ctrl+o");
        Assert.Equal("été\r\nhiver", u.Zone.Text);
        Assert.Equal("saisons.txt - Bloc-notes Facile", u.Fenetre.Text);
        Assert.EndsWith("Macintosh (CR) | UTF-16 BE", u.Barre);
    }

    [Fact]
    public void Ouvrir_refuse_un_fichier_de_plus_de_200_Mo()
    {
        string c = Utilisateur.NouveauFichier("");
        // The length is set one byte over 200 MiB without writing data, which tests the limit at
        // its edge cheaply.
        using (var f = File.OpenWrite(c)) f.SetLength(200L * 1024 * 1024 + 1);
        using var u = new Utilisateur(c);
        Assert.Equal("Ce fichier est trop gros pour le bloc-notes (plus de 200 Mo).", Assert.Single(u.Messages));
        Assert.Equal("Sans titre - Bloc-notes Facile", u.Fenetre.Text);
    }

    [Fact]
    public void Recents_gardent_dix_fichiers_sans_doublon_ni_disparu_et_se_vident()
    {
        string c = Utilisateur.NouveauFichier("c");
        string[] autres = Enumerable.Range(1, 10).Select(i => Utilisateur.NouveauFichier(i.ToString())).ToArray();
        // Eleven recents with c first in upper case. Opening c puts it at the front and drops the
        // upper-case entry as a duplicate, which leaves c and autres[0..9], cut to ten.
        string json = System.Text.Json.JsonSerializer.Serialize(new { Recents = autres.Prepend(c.ToUpperInvariant()) });
        using var u = new Utilisateur(c, json);
        // The deletion happens after start-up, yet the expected menu skips autres[0], leaving c
        // plus autres[1..8], nine entries.
        File.Delete(autres[0]);
        ToolStripItem[] Liste() => u.Menu("Fichier", "Fichiers récents").DropDownItems.Cast<ToolStripItem>().ToArray();
        // Each entry reads "&N  path". A separator with empty text and Vider la liste follow.
        Assert.Equal(new[] { $"&1  {c}" }.Concat(autres.Skip(1).Take(8).Select((a, i) => $"&{i + 2}  {a}")).Concat(["", "Vider la liste"]), Liste().Select(i => i.Text));
        u.Cliquer("Fichier", "Fichiers récents", $"2  {autres[1]}");
        Assert.Equal("2", u.Zone.Text);
        // Opening a recent moves it to the front, and c becomes second.
        Assert.Equal(new[] { autres[1], c }, BlocNotesFacile.Reglages.Charger().Recents.Take(2));
        u.Cliquer("Fichier", "Fichiers récents", "Vider la liste");
        Assert.Equal("(aucun)", Assert.Single(Liste()).Text);
        Assert.Empty(BlocNotesFacile.Reglages.Charger().Recents);
    }

    [Fact]
    public void Enregistrer_garde_encodage_et_fins_de_ligne_et_Enregistrer_sous_change_de_fichier()
    {
        // The file is UTF-8 with a byte-order mark, LF endings and no final break.
        string c = Utilisateur.NouveauFichier([0xEF, 0xBB, 0xBF, (byte)'a', (byte)'\n', (byte)'b']);
        using var u = new Utilisateur(c);
        u.Taper("type x");
        Assert.Equal("*essai.txt - Bloc-notes Facile", u.Fenetre.Text);
        u.Taper("key ctrl+s");
        // Saving keeps the mark and the LF, and the typed "x" sits at the start.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'x', (byte)'a', (byte)'\n', (byte)'b' }, File.ReadAllBytes(c));
        Assert.Equal("essai.txt - Bloc-notes Facile", u.Fenetre.Text);
        string copie = Path.Combine(Path.GetDirectoryName(c), "copie.txt");
        u.Repondre("Save", Chemin(copie));
        u.Taper("key ctrl+shift+s");
        // Save As writes the same bytes, so the encoding and endings carry over to the new file.
        Assert.Equal(File.ReadAllBytes(c), File.ReadAllBytes(copie));
        Assert.Equal("copie.txt - Bloc-notes Facile", u.Fenetre.Text);
        // Exactly two files remain: Save As wrote a second file and left the original in place.
        Assert.Equal(new[] { copie, c }, Directory.GetFiles(Path.GetDirectoryName(c)).OrderBy(f => f));
    }

    /// <summary>
    /// The file holds a single ANSI byte, and the inserted "✓" lies outside Windows-1252, so saving
    /// asks. Yes switches to UTF-8, and No stays ANSI with that character written as '?'. Cancel
    /// leaves the original byte.
    /// </summary>
    [Theory]
    [InlineData("Yes", new byte[] { 0xE2, 0x9C, 0x93, 0xC3, 0xA9 }, "UTF-8")]
    [InlineData("No", new byte[] { (byte)'?', 0xE9 }, "ANSI")]
    [InlineData("Cancel", new byte[] { 0xE9 }, "ANSI")]
    public void Enregistrer_en_ANSI_un_caractere_hors_Windows_1252_propose_UTF8(string reponse, byte[] fichier, string encodage)
    {
        string c = Utilisateur.NouveauFichier([0xE9]);
        using var u = new Utilisateur(c);
        // With no selection, setting SelectedText inserts at the cursor, here position 0.
        u.Zone.SelectedText = "✓";
        u.Repondre(reponse);
        u.Cliquer("Fichier", "Enregistrer");
        Assert.StartsWith("Ce texte contient des caractères", Assert.Single(u.Messages));
        Assert.Equal(fichier, File.ReadAllBytes(c));
        Assert.EndsWith(encodage, u.Barre);
    }
}
