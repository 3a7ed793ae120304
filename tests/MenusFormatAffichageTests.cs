/*
 * Tests of the Format and Affichage menus and the status bar. Each test changes a setting through
 * a menu, a key or the mouse wheel, then checks the text box, the menu check marks, the status bar
 * read through Barre, and what Reglages.Charger reads back.
 */
namespace BlocNotesFacile.Tests;

/// <summary>Les menus Format et Affichage, et la barre d'état.</summary>
public class MenusFormatAffichageTests
{
    [Fact]
    public void Retour_a_la_ligne_garde_la_selection_et_Police_s_ajoute_au_zoom_toutes_deux_sauvees()
    {
        using var u = new Utilisateur(Utilisateur.NouveauFichier("un deux"));
        u.Zone.Select(3, 4);
        u.Cliquer("Format", "Retour automatique à la ligne");
        // Turning wrap off must keep the selection at 3,4, "deux".
        Assert.Equal((false, false, 3, 4), (u.Zone.WordWrap, u.Menu("Format", "Retour automatique à la ligne").Checked, u.Zone.SelectionStart, u.Zone.SelectionLength));
        Assert.False(BlocNotesFacile.Reglages.Charger().RetourLigne);
        // Two zoom steps of 10 % bring the zoom to 120 %.
        u.Taper("key ctrl+equal ctrl+equal");
        // The font box is answered with OK after 20 is picked in the size list that offers it.
        u.Repondre("OK", f => Utilisateur.Trouver<ListBox>(f, l => l.Items.Contains("20")).SelectedItem = "20");
        u.Cliquer("Format", "Police…");
        // 24 = 20 × 120 %: the zoom stays applied on top of the new size, while the settings store
        // the unzoomed 20.
        Assert.Equal(24f, u.Zone.Font.SizeInPoints);
        Assert.Equal(20f, BlocNotesFacile.Reglages.Charger().Taille);
    }

    [Fact]
    public void Encodage_et_fins_de_ligne_changent_ce_qu_ecrit_le_prochain_enregistrement()
    {
        string c = Utilisateur.NouveauFichier("a\nb");
        using var u = new Utilisateur(c);
        u.Cliquer("Format", "Encodage", "UTF-16 LE");
        u.Cliquer("Format", "Fins de ligne", "Windows (CRLF)");
        // Changing the encoding or the line ending counts as a modification, so the title gains
        // its asterisk.
        Assert.Equal("*essai.txt - Bloc-notes Facile", u.Fenetre.Text);
        Assert.EndsWith("Windows (CRLF) | UTF-16 LE", u.Barre);
        Assert.True(u.Menu("Format", "Encodage", "UTF-16 LE").Checked);
        Assert.False(u.Menu("Format", "Encodage", "UTF-8").Checked);
        u.Taper("key ctrl+s");
        // The saved bytes are UTF-16 LE with its byte-order mark and CRLF between a and b.
        Assert.Equal(new byte[] { 0xFF, 0xFE, (byte)'a', 0, 13, 0, 10, 0, (byte)'b', 0 }, File.ReadAllBytes(c));
    }

    [Fact]
    public void Zoom_par_menu_touches_et_molette_entre_10_et_500_pour_cent()
    {
        using var u = new Utilisateur();
        // Barre lists its items reversed, so the zoom is the third field, as the full bar at the
        // end of the file shows.
        string Zoom() => u.Barre.Split('|')[2].Trim();
        u.Taper("key ctrl+equal ctrl+KP_Add");
        // 11 pt × 1.2 = 13.2.
        Assert.Equal(("120 %", 13.2), (Zoom(), Math.Round(u.Zone.Font.SizeInPoints, 1)));
        u.Taper("key ctrl+minus ctrl+KP_Subtract ctrl+KP_Subtract");
        Assert.Equal("90 %", Zoom());
        // Button 4 is one wheel notch up in X. Two notches with Ctrl held go from 90 to 110 %
        // instead of scrolling.
        u.Taper($"mousemove --window {u.Zone.Handle} 50 50 keydown ctrl click 4 click 4 keyup ctrl");
        Assert.Equal("110 %", Zoom());
        u.Taper("key ctrl+0");
        Assert.Equal(("100 %", 11f), (Zoom(), u.Zone.Font.SizeInPoints));
        var avant = u.Menu("Affichage", "Zoom", "Zoom avant");
        // Forty-five steps from 100 % would reach 550 %, so the zoom stops at 500 %.
        for (int i = 0; i < 45; i++) avant.PerformClick();
        Assert.Equal("500 %", Zoom());
        var arriere = u.Menu("Affichage", "Zoom", "Zoom arrière");
        // Fifty steps down from 500 % would reach 0 %, so the zoom stops at 10 %.
        for (int i = 0; i < 50; i++) arriere.PerformClick();
        Assert.Equal("10 %", Zoom());
    }

    [Fact]
    public void Barre_d_etat_montre_position_et_selection_se_cache_et_reste_cachee()
    {
        using (var u = new Utilisateur(Utilisateur.NouveauFichier("un\r\ndeux")))
        {
            u.Zone.Select(6, 2);
            Assert.Equal("Ligne 2, colonne 3 | 2 sélectionnés sur 7 caractères | 100 % | Windows (CRLF) | UTF-8", u.Barre);
            Assert.True(u.Menu("Affichage", "Barre d'état").Checked);
            u.Cliquer("Affichage", "Barre d'état");
            Assert.False(Utilisateur.Trouver<StatusStrip>(u.Fenetre).Visible);
            Assert.False(u.Menu("Affichage", "Barre d'état").Checked);
            // Nothing was edited, so Quitter asks nothing and closes the window.
            u.Cliquer("Fichier", "Quitter");
        }
        // The hidden status bar is read back as saved once the window has been quit.
        Assert.False(BlocNotesFacile.Reglages.Charger().BarreEtat);
    }
}
