/*
 * Tests of the Édition menu and its shortcuts, run through Utilisateur on a real window. They
 * select text directly on the ZoneTexte and then trigger items by click or key. They check the
 * resulting text, selection, clipboard and message texts. The find and replace tests share
 * Montrer, which opens the dialog and sets its case, wrap and direction options before a button is
 * clicked.
 */
namespace BlocNotesFacile.Tests;

/// <summary>Le menu Édition : presse-papiers, web, rechercher, remplacer, atteindre.</summary>
public class MenuEditionTests
{
    [Fact]
    public void Edition_active_ses_elements_selon_la_selection_et_l_annulation()
    {
        using var u = new Utilisateur(Utilisateur.NouveauFichier("un deux"));
        // Menu opens Édition before each item is read, as a click would, and only the enabled
        // names are kept.
        string[] actifs() => new[] { "Annuler", "Couper", "Copier", "Supprimer", "Rechercher sur le Web" }.Where(n => u.Menu("Édition", n).Enabled).ToArray();
        // With no selection and nothing to undo, all five items are disabled.
        Assert.Empty(actifs());
        u.Zone.Select(3, 4);
        Assert.Equal(["Couper", "Copier", "Supprimer", "Rechercher sur le Web"], actifs());
        u.Taper("key ctrl+x");
        Assert.Equal(("un ", "deux"), (u.Zone.Text, Clipboard.GetText()));
        // After the cut the selection is empty but the cut can be undone, so Annuler is the only
        // item enabled.
        Assert.Equal(["Annuler"], actifs());
        u.Cliquer("Édition", "Annuler");
        Assert.Equal("un deux", u.Zone.Text);
    }

    [Fact]
    public void Edition_copie_colle_en_CRLF_supprime_date_et_efface_le_mot_a_gauche()
    {
        using var u = new Utilisateur(Utilisateur.NouveauFichier("un deux"));
        u.Zone.Select(0, 2);
        u.Cliquer("Édition", "Copier");
        Assert.Equal("un", Clipboard.GetText());
        // The clipboard holds a bare LF and a bare CR, so the paste shows both of them turned into
        // CRLF.
        Clipboard.SetText("a\nb\rc d");
        // Position 7 is the end of "un deux", so the paste is appended.
        u.Zone.Select(7, 0);
        u.Taper("key ctrl+v");
        Assert.Equal("un deuxa\r\nb\r\nc d", u.Zone.Text);
        // Ctrl+Backspace removes the word "d" to the left of the cursor and keeps the space before
        // it.
        u.Taper("key ctrl+BackSpace");
        Assert.Equal("un deuxa\r\nb\r\nc ", u.Zone.Text);
        u.Taper("key ctrl+a");
        u.Cliquer("Édition", "Supprimer");
        Assert.Equal("", u.Zone.Text);
        u.Taper("key F5");
        // F5 inserts the time and then the date, checked by shape alone because the value depends
        // on the clock.
        Assert.Matches(@"^\d\d:\d\d \d{4}-\d\d-\d\d$", u.Zone.Text);
    }

    [Fact]
    public void Rechercher_sur_le_Web_ouvre_la_recherche_Google_et_rien_pour_des_blancs()
    {
        string journal = Path.Combine(Path.GetDirectoryName(Utilisateur.NouveauFichier("")), "adresses.txt");
        // The stub folder goes first on PATH. The assertion below expects every address the
        // program opens to be recorded in the file named by XDG_OPEN_JOURNAL.
        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("XDG_OPEN_JOURNAL", journal);
        using var u = new Utilisateur(Utilisateur.NouveauFichier("   \nété à Paris "));
        // The first search covers only three spaces and must open nothing.
        u.Zone.Select(0, 3);
        u.Cliquer("Édition", "Rechercher sur le Web");
        // Start 5 skips the three spaces plus the CRLF the box holds, and the 11 characters span
        // "été à Paris" without the trailing space.
        u.Zone.Select(5, 11);
        u.Taper("key ctrl+e");
        for (int i = 0; i < 50 && !File.Exists(journal); i++) Utilisateur.Attendre(100);
        // A single line shows that the blank search opened nothing. The query is UTF-8
        // percent-encoded, with spaces as %20.
        Assert.Equal(["https://www.google.com/search?q=%C3%A9t%C3%A9%20%C3%A0%20Paris"], File.ReadAllLines(journal));
    }

    [Fact]
    public void Rechercher_part_de_la_selection_et_dit_quand_rien_n_est_trouve()
    {
        using var u = new Utilisateur(Utilisateur.NouveauFichier("abc Abc\nABC"));
        // F3 with nothing searched yet opens the find dialog empty and shows no message.
        u.Taper("key F3");
        var dialogue = Application.OpenForms.OfType<FenetreRechercher>().Single();
        Assert.Equal(("Rechercher", "", 0), (dialogue.Text, dialogue.Recherche, u.Messages.Count));
        u.Zone.Select(0, 3);
        u.Taper("key ctrl+f");
        Assert.Equal("abc", dialogue.Recherche);
        u.Taper("key F3");
        // F3 moves on to the next match, "Abc" at 4, because case is not matched here; Shift+F3
        // below goes back up to 0.
        Assert.Equal(4, u.Zone.SelectionStart);
        u.Taper("key shift+F3");
        Assert.Equal(0, u.Zone.SelectionStart);
        // The dialog's first text box holds the search term, so writing into it changes what F3
        // looks for.
        Utilisateur.Trouver<TextBox>(dialogue).Text = "zzz";
        u.Repondre("OK");
        u.Taper("key F3");
        Assert.Equal("Impossible de trouver « zzz ».", Assert.Single(u.Messages));
    }

    /// <summary>
    /// The keys open the find or replace dialog, which takes the current selection as its term. The
    /// three options are then set on the controls, found by their captions.
    /// </summary>
    private static FenetreRechercher Montrer(Utilisateur u, string touches, bool casse, bool boucle = true, bool haut = false)
    {
        u.Taper(touches);
        var dialogue = Application.OpenForms.OfType<FenetreRechercher>().Single();
        Utilisateur.Trouver<CheckBox>(dialogue, c => c.Text == "Respecter la casse").Checked = casse;
        Utilisateur.Trouver<CheckBox>(dialogue, c => c.Text == "Revenir au début").Checked = boucle;
        Utilisateur.Trouver<RadioButton>(dialogue, c => c.Text == (haut ? "Vers le haut" : "Vers le bas")).Checked = true;
        return dialogue;
    }

    /// <summary>
    /// In the box the text is "abc Abc\r\nABC", with matches at 0, 4 and 9. Searching down from 5
    /// without case finds 9. With case on, only 0 matches, reached by wrapping or not at all.
    /// Searching up from 5 finds 0, since "Abc" ends past the cursor, and searching up from 0 wraps
    /// to 9.
    /// </summary>
    [Theory]
    [InlineData(false, true, false, 5, 9)]
    [InlineData(true, true, false, 5, 0)]
    [InlineData(true, false, false, 5, -1)]
    [InlineData(false, true, true, 5, 0)]
    [InlineData(false, true, true, 0, 9)]
    [InlineData(false, false, true, 0, -1)]
    public void Suivant_suit_la_casse_le_sens_et_le_retour_au_debut(bool casse, bool boucle, bool haut, int depart, int trouve)
    {
        using var u = new Utilisateur(Utilisateur.NouveauFichier("abc Abc\nABC"));
        u.Zone.Select(0, 3);
        var dialogue = Montrer(u, "key ctrl+f", casse, boucle, haut);
        // The cursor moves after the dialog has taken "abc" as its term, so the search starts from
        // depart.
        u.Zone.Select(depart, 0);
        u.Repondre("OK");
        Utilisateur.Trouver<Button>(dialogue, b => b.Text == "Suivant").PerformClick();
        Utilisateur.Attendre();
        // When nothing is found the cursor stays at depart with no selection, and exactly one
        // message appears.
        Assert.Equal(trouve < 0 ? (depart, 0) : (trouve, 3), (u.Zone.SelectionStart, u.Zone.SelectionLength));
        Assert.Equal(trouve < 0 ? 1 : 0, u.Messages.Count);
    }

    [Fact]
    public void Remplacer_ne_remplace_que_la_selection_qui_correspond_puis_va_au_suivant()
    {
        using var u = new Utilisateur(Utilisateur.NouveauFichier("abc Abc abc"));
        u.Zone.Select(0, 3);
        var dialogue = Montrer(u, "key ctrl+h", casse: true);
        Assert.Equal("Remplacer", dialogue.Text);
        // The replacement field is the dialog's only empty text box.
        Utilisateur.Trouver<TextBox>(dialogue, t => t.Text == "").Text = "x";
        var remplacer = Utilisateur.Trouver<Button>(dialogue, b => b.Text == "Remplacer");
        remplacer.PerformClick();
        // The first click replaces the selected "abc" and selects the next case-sensitive match,
        // which is 6 in "x Abc abc".
        Assert.Equal(("x Abc abc", 6, 3), (u.Zone.Text, u.Zone.SelectionStart, u.Zone.SelectionLength));
        // "Abc" at 2 differs in case, so this click only moves on to 6 and replaces nothing.
        u.Zone.Select(2, 3);
        remplacer.PerformClick();
        Assert.Equal(("x Abc abc", 6, 3), (u.Zone.Text, u.Zone.SelectionStart, u.Zone.SelectionLength));
        u.Repondre("OK");
        // The third click replaces "abc" at 6, finds no further match and reports it.
        remplacer.PerformClick();
        Utilisateur.Attendre();
        Assert.Equal("x Abc x", u.Zone.Text);
        Assert.Equal(["Impossible de trouver « abc »."], u.Messages);
    }

    /// <summary>
    /// Case off turns all three forms into "x". In the last row "ABC" is searched as "abc" with
    /// case on and nothing matches; an expected "" marks that row.
    /// </summary>
    [Theory]
    [InlineData(false, "x x\r\nx")]
    [InlineData(true, "x Abc\r\nABC")]
    [InlineData(true, "")]
    public void Remplacer_tout_suit_la_casse_et_remet_le_curseur_en_haut(bool casse, string attendu)
    {
        using var u = new Utilisateur(Utilisateur.NouveauFichier(attendu == "" ? "ABC" : "abc Abc\nABC"));
        u.Zone.Select(0, 3);
        var dialogue = Montrer(u, "key ctrl+h", casse);
        if (attendu == "") Utilisateur.Trouver<TextBox>(dialogue).Text = "abc";
        Utilisateur.Trouver<TextBox>(dialogue, t => t.Text == "").Text = "x";
        u.Repondre("OK");
        Utilisateur.Trouver<Button>(dialogue, b => b.Text == "Remplacer tout").PerformClick();
        Utilisateur.Attendre();
        Assert.Equal(attendu == "" ? "ABC" : attendu, u.Zone.Text);
        // After replacements the cursor goes to 0 with no selection. When nothing matched, the
        // selection (0,3) is kept.
        Assert.Equal(attendu == "" ? (0, 3) : (0, 0), (u.Zone.SelectionStart, u.Zone.SelectionLength));
        Assert.Equal(attendu == "" ? ["Impossible de trouver « abc »."] : new string[0], u.Messages);
    }

    [Fact]
    public void Atteindre_met_le_curseur_au_debut_de_la_ligne_et_s_arrete_a_la_derniere()
    {
        using var u = new Utilisateur(Utilisateur.NouveauFichier("un\ndeux\ntrois"));
        // The Atteindre box is answered with its Atteindre button after its number field is set to
        // 2.
        u.Repondre("Atteindre", f => Utilisateur.Trouver<NumericUpDown>(f).Value = 2);
        u.Taper("key ctrl+g");
        Assert.Equal(4, u.Zone.SelectionStart);
        u.Repondre("Atteindre", f => Utilisateur.Trouver<NumericUpDown>(f).Text = "9");
        u.Cliquer("Édition", "Atteindre…");
        Assert.Equal((10, "Atteindre la ligne"), (u.Zone.SelectionStart, u.Messages[1]));
    }
}
