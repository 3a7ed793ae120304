/*
 * Start-up and shutdown tests that drive a real main window through Utilisateur. Each test writes
 * or deletes reglages.json, may pass a file path as if from the command line, and queues answers
 * for the modal boxes it expects. It then checks the window's bounds and font, the menu check
 * marks, the title and the message texts, or reloads settings with Reglages.Charger after the
 * window is gone.
 */
namespace BlocNotesFacile.Tests;

/// <summary>Démarrer, quitter, les réglages et À propos.</summary>
public class DemarrageTests
{
    [Fact]
    public void Demarrer_reprend_les_reglages_et_ouvre_le_fichier_de_la_ligne_de_commande()
    {
        // The file is written as UTF-8 with a bare LF, so the "un\r\ndeux" asserted below shows
        // that the text box receives CRLF line breaks.
        string c = Utilisateur.NouveauFichier("un\ndeux");
        // Every field is set away from the defaults asserted in the Theory below (Consolas 11,
        // wrap and status bar on, 900×600), so each assertion proves the value came from the file.
        using var u = new Utilisateur(c, """{"Police":"DejaVu Sans Mono","Taille":14,"Gras":true,"RetourLigne":false,"BarreEtat":false,"X":30,"Y":40,"Largeur":700,"Hauteur":500}""");
        Assert.Equal(new Rectangle(30, 40, 700, 500), u.Fenetre.Bounds);
        Assert.Equal(("DejaVu Sans Mono", 14f, true), (u.Zone.Font.Name, u.Zone.Font.SizeInPoints, u.Zone.Font.Bold));
        Assert.False(u.Zone.WordWrap);
        Assert.False(u.Menu("Format", "Retour automatique à la ligne").Checked);
        Assert.False(Utilisateur.Trouver<StatusStrip>(u.Fenetre).Visible);
        Assert.False(u.Menu("Affichage", "Barre d'état").Checked);
        Assert.Equal("un\r\ndeux", u.Zone.Text);
        // The title carries the file name alone, without its temporary directory, and has no
        // asterisk because nothing has been edited.
        Assert.Equal("essai.txt - Bloc-notes Facile", u.Fenetre.Text);
    }

    [Fact]
    public void Demarrer_avec_un_fichier_absent_propose_de_le_creer()
    {
        // A fresh folder is borrowed from NouveauFichier and a name absent from it is built, so
        // the program meets a missing path at start-up.
        string c = Path.Combine(Path.GetDirectoryName(Utilisateur.NouveauFichier("")), "nouveau.txt");
        // The Yes answer goes through the constructor because the question is shown while the
        // window is starting, before any later test line could queue it.
        using var u = new Utilisateur(c, null, ("Yes", null));
        Assert.Equal($"Le fichier « {c} » n'existe pas.\n\nVoulez-vous le créer ?", Assert.Single(u.Messages));
        Assert.True(File.Exists(c));
        Assert.Equal("nouveau.txt - Bloc-notes Facile", u.Fenetre.Text);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{ pas du json")]
    [InlineData("null")]
    [InlineData("""{"Taille":20}""")]
    public void Reglages_absents_casses_ou_null_donnent_les_defauts(string? contenu)
    {
        // The window is started with that reglages.json and disposed at once; Reglages.Charger
        // then reads whatever file remains.
        using (new Utilisateur(null, contenu)) { }
        var r = BlocNotesFacile.Reglages.Charger();
        Assert.Equal(("Consolas", true, true, 900, 600), (r.Police, r.RetourLigne, r.BarreEtat, r.Largeur, r.Hauteur));
        // Only the last row starts with {" and keeps its size of 20, while its other fields still
        // take the defaults. "{ pas du json" starts with "{ " instead, so it gives 11.
        Assert.Equal(contenu is null || !contenu.StartsWith("{\"") ? 11f : 20f, r.Taille);
    }

    [Fact]
    public void Quitter_demande_d_enregistrer_et_sauve_la_fenetre()
    {
        using (var u = new Utilisateur(null, """{"X":50,"Y":60,"Largeur":640,"Hauteur":480}"""))
        {
            u.Fenetre.Size = new Size(720, 520);
            // One typed character marks the document as modified, so Quitter has to ask about
            // saving.
            u.Taper("type x");
            // Cancel on the save question must abort the exit, so the window stays visible.
            u.Repondre("Cancel");
            u.Cliquer("Fichier", "Quitter");
            Assert.True(u.Fenetre.Visible);
            u.Repondre("No");
            u.Cliquer("Fichier", "Quitter");
            Assert.True(u.Fenetre.IsDisposed);
            // The question is asked twice, once for each Quitter.
            Assert.Equal(2, u.Messages.Count(m => m == "Voulez-vous enregistrer les modifications de « Sans titre » ?"));
        }
        var r = BlocNotesFacile.Reglages.Charger();
        // The saved position 50,60 comes from the settings, and the 720×520 size is the one set
        // above.
        Assert.Equal((false, 50, 60, 720, 520), (r.Agrandie, r.X, r.Y, r.Largeur, r.Hauteur));
    }

    [Fact]
    public void A_propos_montre_la_version()
    {
        using var u = new Utilisateur();
        u.Repondre("OK");
        u.Cliquer("Aide", "À propos de Bloc-notes Facile");
        Assert.StartsWith("Bloc-notes Facile\nVersion 1.0.0\n", Assert.Single(u.Messages));
    }
}
