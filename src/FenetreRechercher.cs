namespace BlocNotesFacile;

/// <summary>
/// Fenetre de recherche et remplacement non modale.
/// Elle reste ouverte pendant la recherche, permettant de naviguer entre rechercher et remplacer.
/// </summary>
public class FenetreRechercher : Form
{
    private readonly FenetrePrincipale principale;
    private readonly TextBox txtCherche, txtRemplace;
    private readonly Label lblRemplace;
    private readonly CheckBox chkCasse, chkBoucle;
    private readonly RadioButton radHaut, radBas;
    private readonly Button btnSuivant, btnRemplacer, btnTout, btnFermer;

    public string Recherche => txtCherche.Text;
    public bool Casse => chkCasse.Checked;
    public bool Boucle => chkBoucle.Checked;
    public bool VersLeHaut => radHaut.Checked;

    public FenetreRechercher(FenetrePrincipale p)
    {
        principale = p;

        // Controles crees ici pour pouvoir etre references partout dans le constructeur.
        txtCherche = new TextBox { Width = 260 };
        txtRemplace = new TextBox { Width = 260 };
        lblRemplace = new Label { Text = "Remplacer par :", AutoSize = true };
        chkCasse = new CheckBox { Text = "Respecter la casse", AutoSize = true };
        chkBoucle = new CheckBox { Text = "Revenir au début", AutoSize = true, Checked = true };
        radHaut = new RadioButton { Text = "Vers le haut", AutoSize = true };
        radBas = new RadioButton { Text = "Vers le bas", AutoSize = true, Checked = true };
        btnSuivant = new Button { Text = "Suivant", Width = 120 };
        btnRemplacer = new Button { Text = "Remplacer", Width = 120 };
        btnTout = new Button { Text = "Remplacer tout", Width = 120 };
        btnFermer = new Button { Text = "Fermer", Width = 120 };

        Text = "Rechercher";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = MinimizeBox = false;
        ShowInTaskbar = false;
        // Manual placement is required for the Location set in Montrer to take effect.
        StartPosition = FormStartPosition.Manual;
        AutoScaleMode = AutoScaleMode.Dpi;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        Padding = new Padding(10);
        KeyPreview = true;

        // La rangee remplacer est masquee en mode recherche, le reste reste parfaitement aligne.
        var table = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, Dock = DockStyle.Fill };
        table.Controls.Add(new Label { Text = "Rechercher :", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        table.Controls.Add(txtCherche, 1, 0);
        table.Controls.Add(btnSuivant, 2, 0);
        lblRemplace.Anchor = AnchorStyles.Left;
        table.Controls.Add(lblRemplace, 0, 1);
        table.Controls.Add(txtRemplace, 1, 1);
        table.Controls.Add(btnRemplacer, 2, 1);

        var options = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
        options.Controls.Add(chkCasse);
        options.Controls.Add(chkBoucle);

        var sens = new GroupBox { Text = "Direction", AutoSize = true, Padding = new Padding(6) };
        var boutonsSens = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
        boutonsSens.Controls.Add(radHaut);
        boutonsSens.Controls.Add(radBas);
        sens.Controls.Add(boutonsSens);
        options.Controls.Add(sens);
        table.Controls.Add(options, 0, 2);
        table.SetColumnSpan(options, 2);

        var droite = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
        droite.Controls.Add(btnTout);
        droite.Controls.Add(btnFermer);
        table.Controls.Add(droite, 2, 2);

        Controls.Add(table);
        // Enter triggers Suivant, and Escape triggers Fermer, which hides the window rather than
        // closing it.
        AcceptButton = btnSuivant;
        CancelButton = btnFermer;

        btnSuivant.Click += (_, _) => principale.ChercherSuivant(VersLeHaut, false);
        btnRemplacer.Click += (_, _) => principale.Remplacer(txtRemplace.Text);
        btnTout.Click += (_, _) => principale.RemplacerTout(txtRemplace.Text);
        btnFermer.Click += (_, _) => Hide();
        txtCherche.TextChanged += (_, _) => MettreAJourBoutons();
        // On ne detruit jamais la fenetre : on la cache pour pouvoir la reutiliser.
        FormClosing += (_, e) =>
        {
            // Only a user close becomes a hide. Closes for other reasons, such as the owner
            // closing or the application exiting, go through so shutdown is not blocked.
            if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Hide(); }
        };

        MettreAJourBoutons();
    }

    private void MettreAJourBoutons()
    {
        // An empty search disables every action button, hidden replace ones included, so no
        // handler runs with nothing to look for.
        bool non_vide = txtCherche.Text.Length > 0;
        btnSuivant.Enabled = btnRemplacer.Enabled = btnTout.Enabled = non_vide;
    }

    /// <summary>Affiche la fenetre. remplacer=True pour le mode remplacer (ctrl+H). Si la selection est non vide et sur une seule ligne, elle remplit le champ recherche.</summary>
    public void Montrer(bool remplacer, string selection)
    {
        Text = remplacer ? "Remplacer" : "Rechercher";
        // With AutoSize and GrowAndShrink, hiding this row shrinks the window to the search-only
        // layout.
        btnRemplacer.Visible = btnTout.Visible = txtRemplace.Visible = lblRemplace.Visible = remplacer;

        // A selection spanning lines contains '\n' and leaves the previous search untouched.
        if (!string.IsNullOrEmpty(selection) && !selection.Contains('\n'))
            txtCherche.Text = selection;

        // Placed each time it goes from hidden to shown; while visible, it stays where the user
        // moved it.
        if (!Visible)
        {
            // Position a l'ouverture : a droite de la fenetre principale, sous la barre d'outils.
            Rectangle zone = principale.Bounds;
            // Example: a main window right edge of 1000 and a dialog width of 400 give X = 560.
            Location = new Point(zone.Right - Width - 40, zone.Top + 90);
            // Showing with an owner keeps the dialog above the main window and minimizes it along
            // with it.
            Show(principale);
        }
        Activate();
        txtCherche.Focus();
        // Selecting all lets the next keystrokes replace the previous search.
        txtCherche.SelectAll();
    }
}
