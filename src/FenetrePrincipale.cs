/*
 * Hosts a plain-text editor window built entirely in code: a docked text zone, a menu bar whose
 * items call private methods, and a right-aligned status bar. The fields chemin, modifie, encodage
 * and finLigne hold the current document's state; every action that would discard text goes
 * through DemanderEnregistrer first, and Ouvrir, Nouveau and EcrireVers are the only places that
 * reset modifie. The chargement flag must wrap any programmatic text load so the TextChanged
 * handler does not mark the document as modified. A 120 ms timer polls MettreAJourEtat, which
 * refreshes the status bar only when texteChange or the caret position or length has moved.
 * Settings from Reglages are read in the constructor and written back as they change and on close.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace BlocNotesFacile;

/// <summary>
/// Fenêtre principale : menus, barre d'état et la zone de texte.
/// </summary>
public class FenetrePrincipale : Form
{
    private const string NomProgramme = "Bloc-notes Facile";

    /// <summary>
    /// Loaded once in the constructor and written back piecemeal (recent files, wrap, font, status
    /// bar) and in full on close.
    /// </summary>
    private readonly Reglages reglages;
    private readonly ZoneTexte zone;
    private readonly MenuStrip menu;
    private readonly StatusStrip barre;
    private readonly ToolStripStatusLabel etatPosition;
    private readonly ToolStripStatusLabel etatCaracteres;
    private readonly ToolStripStatusLabel etatZoom;
    private readonly ToolStripStatusLabel etatFin;
    private readonly ToolStripStatusLabel etatEncodage;
    /// <summary>
    /// Drives status-bar refresh by polling instead of reacting to every caret event.
    /// </summary>
    private readonly System.Windows.Forms.Timer minuterie;
    private ToolStripMenuItem mRetour = null!;
    private ToolStripMenuItem mBarre = null!;
    private ToolStripMenuItem mRecents = null!;
    private ToolStripMenuItem mAnnuler = null!;
    private ToolStripMenuItem mCouper = null!;
    private ToolStripMenuItem mCopier = null!;
    private ToolStripMenuItem mSupprimer = null!;
    private ToolStripMenuItem mRechercherWeb = null!;
    /// <summary>
    /// Map each enum value to its menu item so MettreAJourMenusFormat can set exactly one check
    /// mark per group.
    /// </summary>
    private readonly Dictionary<TypeEncodage, ToolStripMenuItem> mEncodages = [];
    private readonly Dictionary<FinLigne, ToolStripMenuItem> mFins = [];
    private FenetreRechercher? fenetreRechercher;

    /// <summary>
    /// Null means the document has never been saved, which makes Enregistrer fall back to Save As
    /// and the title read "Sans titre".
    /// </summary>
    private string? chemin;
    private bool modifie;
    /// <summary>
    /// Set around programmatic text replacement so the TextChanged handler skips marking the
    /// document as modified.
    /// </summary>
    private bool chargement;
    /// <summary>
    /// Zoom percentage, kept between 10 and 500 by ChangerZoom; it scales policeBase and is never
    /// persisted.
    /// </summary>
    private int zoom = 100;
    private TypeEncodage encodage = TypeEncodage.Utf8;
    private FinLigne finLigne = FinLigne.Windows;
    /// <summary>
    /// The unzoomed font; zone.Font is a scaled copy of it whenever zoom is not applied through
    /// policeBase itself.
    /// </summary>
    private Font policeBase;

    // Impression
    private string texteAImprimer = "";
    /// <summary>
    /// One-based page counter, reset by Imprimer before each print job and advanced by
    /// ImprimerPage.
    /// </summary>
    private int pageImprimee;
    /// <summary>
    /// Margins are in hundredths of an inch, so 75 gives three-quarter-inch margins; the same
    /// object is edited by MiseEnPage and reused by Imprimer.
    /// </summary>
    private readonly System.Drawing.Printing.PageSettings pageReglages = new() { Margins = new System.Drawing.Printing.Margins(75, 75, 75, 75) };

    // Détection d'un vrai changement de position (voir MettreAJourEtat)
    private int dernierePos = -1;
    /// <summary>
    /// Starting at -1 guarantees the first timer tick never matches and always fills the status
    /// bar.
    /// </summary>
    private int derniereLongueur = -1;
    /// <summary>
    /// Starts true so the first tick computes the status text even before any edit.
    /// </summary>
    private bool texteChange = true;
    /// <summary>
    /// UTC time of the last text change, used to throttle status updates on very large texts.
    /// </summary>
    private DateTime derniereFrappe = DateTime.MinValue;

    public FenetrePrincipale(string? fichierAOuvrir)
    {
        // Settings must be loaded before anything else because font, wrap, status-bar visibility
        // and window geometry all derive from them.
        reglages = Reglages.Charger();

        zone = new ZoneTexte
        {
            Multiline = true,
            AcceptsTab = true,
            AcceptsReturn = true,
            MaxLength = 0,
            HideSelection = false,
            BorderStyle = BorderStyle.None,
            Dock = DockStyle.Fill,
        };

        menu = new MenuStrip();
        barre = new StatusStrip();

        etatPosition = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.Left, Padding = new Padding(8, 0, 8, 0) };
        etatCaracteres = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.Left, Padding = new Padding(8, 0, 8, 0) };
        etatZoom = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.Left, Padding = new Padding(8, 0, 8, 0) };
        etatFin = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.Left, Padding = new Padding(8, 0, 8, 0) };
        etatEncodage = new ToolStripStatusLabel { BorderSides = ToolStripStatusLabelBorderSides.Left, Padding = new Padding(8, 0, 8, 0) };

        minuterie = new System.Windows.Forms.Timer { Interval = 120 };
        Text = NomProgramme;
        AutoScaleMode = AutoScaleMode.Dpi;
        AllowDrop = true;
        KeyPreview = true;
        try
        {
            // A missing or unreadable embedded icon leaves the default icon; the empty catch keeps
            // startup going.
            using var f = typeof(FenetrePrincipale).Assembly.GetManifestResourceStream("logo.ico");
            if (f is not null) Icon = new Icon(f);
        }
        catch { }
        policeBase = CreerPolice(reglages.Police, reglages.Taille, reglages.Gras, reglages.Italique);
        zone.Font = policeBase;
        zone.WordWrap = reglages.RetourLigne;
        // Horizontal scrolling is only useful without wrapping, so the scrollbars follow the wrap
        // setting.
        zone.ScrollBars = reglages.RetourLigne ? ScrollBars.Vertical : ScrollBars.Both;

        ConstruireMenu();

        barre.SizingGrip = true;
        barre.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
        // Right-aligned items stack from the right edge in the order added, so this reversed array
        // shows position leftmost and encoding rightmost.
        foreach (var lab in new[] { etatEncodage, etatFin, etatZoom, etatCaracteres, etatPosition })
        {
            lab.Alignment = ToolStripItemAlignment.Right;
            barre.Items.Add(lab);
        }
        barre.Visible = reglages.BarreEtat;

        // The Fill-docked zone is added first so the menu and status bar, added after it, claim
        // their edges before the zone fills what remains.
        Controls.Add(zone);
        Controls.Add(barre);
        Controls.Add(menu);
        MainMenuStrip = menu;

        // Saved sizes below 400×300 are raised to that minimum.
        Size = new Size(Math.Max(400, reglages.Largeur), Math.Max(300, reglages.Hauteur));
        // S'assurer que la fenêtre garde une taille d'origine et s'ouvre bien à la dernière position connue
        if (reglages.X >= 0 && reglages.Y >= 0 && EstVisibleSurUnEcran(new Rectangle(reglages.X, reglages.Y, Width, Height)))
        {
            StartPosition = FormStartPosition.Manual;
            Location = new Point(reglages.X, reglages.Y);
        }
        else
        {
            StartPosition = FormStartPosition.CenterScreen;
        }
        if (reglages.Agrandie) WindowState = FormWindowState.Maximized;

        zone.TextChanged += (_, _) =>
        {
            // Any text change, including programmatic ones, forces the next status refresh and
            // restarts the large-file throttle window.
            texteChange = true;
            derniereFrappe = DateTime.UtcNow;
            if (!chargement && !modifie)
            {
                modifie = true;
                MettreAJourTitre();
            }
        };
        // Each wheel notch direction moves zoom by 10 points; ChangerZoom clamps the result.
        zone.ZoomMolette += d => ChangerZoom(d > 0 ? zoom + 10 : zoom - 10);
        zone.KeyDown += ZoneKeyDown;
        minuterie.Tick += (_, _) => MettreAJourEtat();
        minuterie.Start();

        DragEnter += (_, e) => { if (e.Data?.GetDataPresent(DataFormats.FileDrop) == true) e.Effect = DragDropEffects.Copy; };
        DragDrop += (_, e) =>
        {
            // Only the first dropped file is opened, and only if the user does not cancel the save
            // prompt.
            if (e.Data?.GetData(DataFormats.FileDrop) is string[] f && f.Length > 0 && DemanderEnregistrer())
                Ouvrir(f[0]);
        };
        FormClosing += (_, e) =>
        {
            // Cancelling the save prompt cancels closing; window geometry is saved only when the
            // close goes ahead.
            if (!DemanderEnregistrer()) { e.Cancel = true; return; }
            SauverReglagesFenetre();
        };

        MettreAJourMenusFormat();
        MettreAJourTitre();
        // Opening is deferred to Load so it runs after menus and state are built.
        if (fichierAOuvrir is not null) Load += (_, _) => Ouvrir(fichierAOuvrir);
    }

    #region Menus

    private void ConstruireMenu()
    {
        // --- Fichier ---
        var mFichier = new ToolStripMenuItem("&Fichier");
        mRecents = new ToolStripMenuItem("Fichiers &récents");
        mFichier.DropDownItems.AddRange(
        [
            Element("&Nouveau", Keys.Control | Keys.N, (_, _) => Nouveau()),
            Element("Nouvelle &fenêtre", Keys.Control | Keys.Shift | Keys.N, (_, _) => NouvelleFenetre()),
            Element("&Ouvrir…", Keys.Control | Keys.O, (_, _) => OuvrirDialogue()),
            mRecents,
            Element("&Enregistrer", Keys.Control | Keys.S, (_, _) => Enregistrer()),
            Element("Enregistrer &sous…", Keys.Control | Keys.Shift | Keys.S, (_, _) => EnregistrerSous()),
            new ToolStripSeparator(),
            Element("Mise en pa&ge…", Keys.None, (_, _) => MiseEnPage()),
            Element("&Imprimer…", Keys.Control | Keys.P, (_, _) => Imprimer()),
            new ToolStripSeparator(),
            Element("&Quitter", Keys.None, (_, _) => Close()),
        ]);
        // The recent list is rebuilt each time the File menu opens, so deleted files disappear
        // from it.
        mFichier.DropDownOpening += (_, _) => RemplirRecents();

        // --- Édition ---
        var mEdition = new ToolStripMenuItem("É&dition");
        mAnnuler = Element("&Annuler", Keys.Control | Keys.Z, (_, _) => zone.Undo());
        mCouper = Element("Co&uper", Keys.Control | Keys.X, (_, _) => zone.Cut());
        mCopier = Element("&Copier", Keys.Control | Keys.C, (_, _) => zone.Copy());
        mSupprimer = Element("&Supprimer", Keys.None, (_, _) => zone.SelectedText = "");
        mSupprimer.ShortcutKeyDisplayString = "Suppr";
        mRechercherWeb = Element("Rechercher sur le &Web", Keys.Control | Keys.E, (_, _) => RechercherWeb());
        mEdition.DropDownItems.AddRange(
        [
            mAnnuler,
            new ToolStripSeparator(),
            mCouper,
            mCopier,
            Element("C&oller", Keys.Control | Keys.V, (_, _) => Coller()),
            mSupprimer,
            new ToolStripSeparator(),
            mRechercherWeb,
            Element("&Rechercher…", Keys.Control | Keys.F, (_, _) => MontrerRecherche(false)),
            Element("Rechercher le &suivant", Keys.F3, (_, _) => ChercherSuivant(false)),
            Element("Rechercher le &précédent", Keys.Shift | Keys.F3, (_, _) => ChercherSuivant(true)),
            Element("R&emplacer…", Keys.Control | Keys.H, (_, _) => MontrerRecherche(true)),
            Element("A&tteindre…", Keys.Control | Keys.G, (_, _) => Atteindre()),
            new ToolStripSeparator(),
            Element("Sélectionner &tout", Keys.Control | Keys.A, (_, _) => zone.SelectAll()),
            Element("&Heure/Date", Keys.F5, (_, _) => zone.SelectedText = DateTime.Now.ToString("HH:mm yyyy-MM-dd")),
        ]);
        // Enablement is computed on opening rather than kept up to date, so it reflects the
        // selection at that moment.
        mEdition.DropDownOpening += (_, _) =>
        {
            bool selection = zone.SelectionLength > 0;
            mAnnuler.Enabled = zone.CanUndo;
            mCouper.Enabled = mCopier.Enabled = mSupprimer.Enabled = mRechercherWeb.Enabled = selection;
        };

        // --- Format ---
        var mFormat = new ToolStripMenuItem("F&ormat");
        mRetour = Element("&Retour automatique à la ligne", Keys.None, (_, _) => ChangerRetour(!zone.WordWrap));
        var mPolice = Element("&Police…", Keys.None, (_, _) => ChoisirPolice());

        var sEncodage = new ToolStripMenuItem("&Encodage");
        // The foreach variable is fresh per iteration, so each lambda captures its own encoding
        // value.
        foreach (TypeEncodage enc in Enum.GetValues(typeof(TypeEncodage)))
        {
            var it = Element(Fichier.Nom(enc), Keys.None, (_, _) =>
            {
                encodage = enc;
                // Changing the encoding counts as a modification so the user is asked to save the
                // new format.
                Marquer();
            });
            mEncodages[enc] = it;
            sEncodage.DropDownItems.Add(it);
        }
        var sFins = new ToolStripMenuItem("Fins de &ligne");
        foreach (FinLigne fin in Enum.GetValues(typeof(FinLigne)))
        {
            var it = Element(Fichier.Nom(fin), Keys.None, (_, _) =>
            {
                finLigne = fin;
                Marquer();
            });
            mFins[fin] = it;
            sFins.DropDownItems.Add(it);
        }
        mFormat.DropDownItems.AddRange(
        [
            mRetour,
            mPolice,
            new ToolStripSeparator(),
            sEncodage,
            sFins,
        ]);

        // --- Affichage ---
        var mAffichage = new ToolStripMenuItem("&Affichage");
        var mZoom = new ToolStripMenuItem("&Zoom");
        // These menu shortcuts handle the main-keyboard plus and minus; the numeric keypad keys
        // are handled in ZoneKeyDown.
        var zAv = Element("Zoom a&vant", Keys.Control | Keys.Oemplus, (_, _) => ChangerZoom(zoom + 10));
        zAv.ShortcutKeyDisplayString = "Ctrl+Plus";
        var zAr = Element("Zoom a&rrière", Keys.Control | Keys.OemMinus, (_, _) => ChangerZoom(zoom - 10));
        zAr.ShortcutKeyDisplayString = "Ctrl+Moins";
        mZoom.DropDownItems.AddRange(
        [
            zAv, zAr,
            Element("&Restaurer le zoom par défaut", Keys.Control | Keys.D0, (_, _) => ChangerZoom(100)),
        ]);
        // Toggling the status bar updates the setting in memory; it is written to disk with the
        // other settings later.
        mBarre = Element("&Barre d'état", Keys.None, (_, _) =>
        {
            barre.Visible = !barre.Visible;
            reglages.BarreEtat = barre.Visible;
            MettreAJourMenusFormat();
        });
        mAffichage.DropDownItems.AddRange([mZoom, mBarre]);

        // --- Aide ---
        var mAide = new ToolStripMenuItem("A&ide");
        mAide.DropDownItems.Add(Element("À &propos de Bloc-notes Facile", Keys.None, (_, _) => APropos()));

        menu.Items.AddRange([mFichier, mEdition, mFormat, mAffichage, mAide]);
    }

    /// <summary>
    /// Keys.None means no shortcut; assigning it is skipped so the item shows none.
    /// </summary>
    private static ToolStripMenuItem Element(string texte, Keys raccourci, EventHandler action)
    {
        var it = new ToolStripMenuItem(texte, null, action);
        if (raccourci != Keys.None) it.ShortcutKeys = raccourci;
        return it;
    }

    private void MettreAJourMenusFormat()
    {
        mRetour.Checked = zone.WordWrap;
        mBarre.Checked = barre.Visible;
        foreach (var k in mEncodages) k.Value.Checked = k.Key == encodage;
        foreach (var k in mFins) k.Value.Checked = k.Key == finLigne;
    }

    /// <summary>
    /// Shared by encoding and line-ending changes: flags the document modified once, refreshes
    /// check marks and forces the status bar to show the new names.
    /// </summary>
    private void Marquer()
    {
        if (!modifie)
        {
            modifie = true;
            MettreAJourTitre();
        }
        MettreAJourMenusFormat();
        texteChange = true;
    }

    private void RemplirRecents()
    {
        mRecents.DropDownItems.Clear();
        // Entries whose file no longer exists are pruned from the in-memory list before display.
        reglages.Recents.RemoveAll(r => !File.Exists(r));
        if (reglages.Recents.Count == 0)
        {
            var aucun = new ToolStripMenuItem("(aucun)") { Enabled = false };
            mRecents.DropDownItems.Add(aucun);
            return;
        }
        int n = 1;
        foreach (var r in reglages.Recents)
        {
            // The leading ampersand makes the number an access key, so "&1" lets the first entry
            // be chosen with the 1 key.
            mRecents.DropDownItems.Add(new ToolStripMenuItem($"&{n++}  {r}", null, (_, _) =>
            {
                if (DemanderEnregistrer()) Ouvrir(r);
            }));
        }
        mRecents.DropDownItems.Add(new ToolStripSeparator());
        mRecents.DropDownItems.Add(new ToolStripMenuItem("Vider la liste", null, (_, _) =>
        {
            reglages.Recents.Clear();
            // Clearing is saved immediately; the submenu is rebuilt on the next opening.
            reglages.Enregistrer();
        }));
    }

    private void AjouterRecent(string c)
    {
        // Duplicates are removed ignoring case, then the path goes to the front; for example
        // re-opening the third entry moves it to first.
        reglages.Recents.RemoveAll(r => string.Equals(r, c, StringComparison.OrdinalIgnoreCase));
        reglages.Recents.Insert(0, c);
        // The list is capped at 10: an eleventh entry makes RemoveRange(10, 1) drop the oldest.
        if (reglages.Recents.Count > 10) reglages.Recents.RemoveRange(10, reglages.Recents.Count - 10);
        reglages.Enregistrer();
    }

    #endregion

    #region Titre et fichier

    private string NomAffiche => chemin is null ? "Sans titre" : Path.GetFileName(chemin);

    private void MettreAJourTitre() => Text = (modifie ? "*" : "") + NomAffiche + " - " + NomProgramme;

    /// <returns>True pour continuer (on peut jeter le contenu courant), false pour annuler.</returns>
    private bool DemanderEnregistrer()
    {
        // Unmodified documents can be discarded without asking.
        if (!modifie) return true;
        var rep = MessageBox.Show(this, $"Voulez-vous enregistrer les modifications de « {NomAffiche} » ?", NomProgramme, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        if (rep == DialogResult.Cancel) return false;
        // Yes defers to Enregistrer, so a cancelled Save As dialog or a failed write also stops
        // the pending action.
        if (rep == DialogResult.Yes) return Enregistrer();
        return true;
    }

    private void Nouveau()
    {
        if (!DemanderEnregistrer()) return;
        // The clear is wrapped in chargement so it does not mark the new blank document as
        // modified.
        chargement = true;
        zone.Clear();
        chargement = false;
        chemin = null;
        modifie = false;
        // A new document reverts to UTF-8 and Windows line endings regardless of the previous
        // file.
        encodage = TypeEncodage.Utf8;
        finLigne = FinLigne.Windows;
        MettreAJourMenusFormat();
        MettreAJourTitre();
    }

    private static void NouvelleFenetre()
    {
        // Starts another copy of this program's assembly file with no arguments; failures are
        // ignored.
        try { Process.Start(new ProcessStartInfo(typeof(FenetrePrincipale).Assembly.Location) { UseShellExecute = false }); } catch { }
    }

    private void OuvrirDialogue()
    {
        if (!DemanderEnregistrer()) return;
        using var d = new OpenFileDialog
        {
            Filter = "Documents texte (*.txt)|*.txt|Tous les fichiers (*.*)|*.*",
            Title = "Ouvrir",
        };
        if (chemin is not null)
            d.InitialDirectory = Path.GetDirectoryName(chemin);
        if (d.ShowDialog(this) == DialogResult.OK)
            Ouvrir(d.FileName);
    }

    private void Ouvrir(string c)
    {
        try
        {
            // Normalising to a full path keeps the title, recent list and duplicate check
            // consistent for relative command-line paths.
            c = Path.GetFullPath(c);
            if (!File.Exists(c))
            {
                if (MessageBox.Show(this, $"Le fichier « {c} » n'existe pas.\n\nVoulez-vous le créer ?", NomProgramme,
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                // Declining creation returns without touching the current document; accepting
                // writes an empty file and opens it.
                File.WriteAllText(c, "");
            }
            var info = new FileInfo(c);
            // 200 × 1024 × 1024 = 209,715,200 bytes is the largest size accepted.
            if (info.Length > 200L * 1024 * 1024)
            {
                MessageBox.Show(this, "Ce fichier est trop gros pour le bloc-notes (plus de 200 Mo).", NomProgramme, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            Cursor = Cursors.WaitCursor;
            // Fichier.Lire returns the text together with the detected encoding and line-ending
            // style, which replace the current ones below.
            var (contenu, enc, fin) = Fichier.Lire(c);
            chargement = true;
            zone.Text = contenu;
            zone.SelectionStart = 0;
            // The caret is put at the start and scrolled into view so a newly opened file shows
            // its top.
            zone.ScrollToCaret();
            chargement = false;
            // Undo history is cleared so Undo cannot bring back the previous document's text.
            zone.ClearUndo();

            chemin = c;
            encodage = enc;
            finLigne = fin;
            modifie = false;
            AjouterRecent(c);
            MettreAJourMenusFormat();
            MettreAJourTitre();
        }
        catch (Exception ex)
        {
            // Reset here because an exception inside the load would otherwise leave the flag set
            // and stop edits from marking the document modified.
            chargement = false;
            MessageBox.Show(this, $"Impossible d'ouvrir le fichier :\n\n{ex.Message}", NomProgramme, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Runs on every path, including the size-limit return and the declined-creation
            // return.
            Cursor = Cursors.Default;
        }
    }

    private bool Enregistrer()
    {
        if (chemin is null) return EnregistrerSous();
        return EcrireVers(chemin);
    }

    private bool EnregistrerSous()
    {
        using var d = new SaveFileDialog
        {
            Filter = "Documents texte (*.txt)|*.txt|Tous les fichiers (*.*)|*.*",
            Title = "Enregistrer sous",
            FileName = chemin is null ? "*.txt" : Path.GetFileName(chemin),
            DefaultExt = "txt",
            AddExtension = true,
        };
        if (chemin is not null)
            d.InitialDirectory = Path.GetDirectoryName(chemin);
        // Returning false on cancel lets DemanderEnregistrer abort the action that asked to save.
        if (d.ShowDialog(this) != DialogResult.OK) return false;
        return EcrireVers(d.FileName);
    }

    private bool EcrireVers(string c)
    {
        try
        {
            // Only ANSI needs this check; the prompt offers three outcomes: Yes switches to UTF-8,
            // No writes ANSI anyway, Cancel writes nothing.
            if (encodage == TypeEncodage.Ansi && !PeutEtreEnAnsi(zone.Text))
            {
                var rep = MessageBox.Show(this,
                    "Ce texte contient des caractères (émojis, autres alphabets…) qui seront perdus en ANSI.\n\n"
                    + "Voulez-vous plutôt l'enregistrer en UTF-8 ?", NomProgramme,
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (rep == DialogResult.Cancel) return false;
                // Switching encoding here also refreshes the status bar through texteChange.
                if (rep == DialogResult.Yes) { encodage = TypeEncodage.Utf8; texteChange = true; }
            }
            Fichier.Ecrire(c, zone.Text, encodage, finLigne);
            // The path, modified flag and recent list are updated only after Fichier.Ecrire
            // returns without throwing.
            chemin = c;
            modifie = false;
            AjouterRecent(c);
            MettreAJourMenusFormat();
            MettreAJourTitre();
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, $"Impossible d'enregistrer le fichier :\n\n{ex.Message}", NomProgramme, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }

    private static bool PeutEtreEnAnsi(string t)
    {
        // Code page 1252 with exception fallbacks makes GetByteCount throw on the first character
        // it cannot map, which turns into a false result.
        var enc = System.Text.Encoding.GetEncoding(1252, System.Text.EncoderFallback.ExceptionFallback, System.Text.DecoderFallback.ExceptionFallback);
        try { enc.GetByteCount(t); return true; } catch { return false; }
    }

    private void Coller()
    {
        if (!Clipboard.ContainsText()) return;
        // Every line-break form is normalised to CRLF: "a\rb\nc" becomes "a\r\nb\r\nc", and
        // existing "\r\n" pairs are first collapsed so they are not doubled.
        string t = Clipboard.GetText().Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
        zone.SelectedText = t;
    }

    /// <summary>Ctrl+Plus / Ctrl+Moins changent le zoom ; Ctrl+Retour arrière supprime le mot à gauche du curseur.</summary>
    private void ZoneKeyDown(object? s, KeyEventArgs e)
    {
        // Keys.Add and Keys.Subtract are the numeric keypad keys; SuppressKeyPress keeps the
        // character out of the text.
        if (e.Control && e.KeyCode == Keys.Add) { e.SuppressKeyPress = true; ChangerZoom(zoom + 10); return; }
        if (e.Control && e.KeyCode == Keys.Subtract) { e.SuppressKeyPress = true; ChangerZoom(zoom - 10); return; }
        if (e.KeyCode == Keys.Back && e.Control)
        {
            e.SuppressKeyPress = true;
            int p = zone.SelectionStart;
            // With a selection, Ctrl+Backspace deletes just the selection.
            if (zone.SelectionLength > 0) { zone.SelectedText = ""; return; }
            string t = zone.Text;
            int d = p;
            while (d > 0 && char.IsWhiteSpace(t[d - 1]) && t[d - 1] != '\n') d--;
            // If the caret sits right after a line break, two characters are removed, covering the
            // "\r\n" pair, so the lines join; otherwise the word is skipped, e.g. "foo bar  |"
            // ends with d at 4 and deletes "bar  ".
            if (d == p && d > 0 && t[d - 1] == '\n') d = Math.Max(0, d - 2);
            else while (d > 0 && !char.IsWhiteSpace(t[d - 1])) d--;
            zone.Select(d, p - d);
            zone.SelectedText = "";
        }
    }

    private void RechercherWeb()
    {
        // Trimmed so a selection of only whitespace does nothing.
        string sel = zone.SelectedText.Trim();
        if (sel.Length == 0) return;
        try
        {
            // EscapeDataString percent-encodes the selection so spaces, ampersands and non-ASCII
            // text survive as a single query value.
            string url = "https://www.google.com/search?q=" + Uri.EscapeDataString(sel);
            // Mono no longer hands a URL to the desktop's opener, so on Unix xdg-open is given it.
            if (Environment.OSVersion.Platform == PlatformID.Unix) Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false });
            else Process.Start(new ProcessStartInfo(url)
            {
                UseShellExecute = true,
            });
        }
        catch { }
    }

    #endregion

    #region Rechercher et atteindre

    private void MontrerRecherche(bool remplacer)
    {
        // One find window is created lazily and reused; it receives the current selection as its
        // starting text.
        fenetreRechercher ??= new FenetreRechercher(this);
        fenetreRechercher.Montrer(remplacer, zone.SelectedText);
    }

    public bool ChercherSuivant(bool versLeHaut, bool silencieux = false)
    {
        // With no search text yet, the find dialog is shown instead of searching.
        if (fenetreRechercher is null || fenetreRechercher.Recherche.Length == 0)
        {
            MontrerRecherche(false);
            return false;
        }
        string cherche = fenetreRechercher.Recherche;
        // Match case maps to an ordinal comparison; otherwise an ordinal case-insensitive one.
        var cmp = fenetreRechercher.Casse ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        string t = zone.Text;
        int trouve;
        if (versLeHaut)
        {
            int fin = zone.SelectionStart - 1;
            // Searching up, the match must end before the selection start: in "abcabc" with the
            // second "abc" selected, fin is 2 and the match at 0 is found.
            trouve = fin < 0 ? -1 : t.LastIndexOf(cherche, fin, cmp);
            // Wrapping restarts from the last character; the length check avoids an invalid start
            // index on empty text.
            if (trouve < 0 && fenetreRechercher.Boucle && t.Length > 0) trouve = t.LastIndexOf(cherche, t.Length - 1, cmp);
        }
        else
        {
            int debut = zone.SelectionStart + zone.SelectionLength;
            // Searching down starts after the current selection so a selected match is not found
            // again; Math.Min keeps the start within the text.
            trouve = t.IndexOf(cherche, Math.Min(debut, t.Length), cmp);
            if (trouve < 0 && fenetreRechercher.Boucle) trouve = t.IndexOf(cherche, 0, cmp);
        }
        if (trouve < 0)
        {
            // silencieux suppresses the not-found message; otherwise the message is owned by the
            // find window when it is visible.
            if (!silencieux) MessageBox.Show(fenetreRechercher.Visible ? fenetreRechercher : this, $"Impossible de trouver « {cherche} ».", NomProgramme, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return false;
        }
        zone.Select(trouve, cherche.Length);
        zone.ScrollToCaret();
        return true;
    }

    public void Remplacer(string par)
    {
        if (fenetreRechercher is null) return;
        var cmp = fenetreRechercher.Casse ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        // The selection is replaced only if it equals the search text under the current case rule,
        // so the first click just moves to a match and the next one replaces it.
        if (zone.SelectionLength > 0 && string.Equals(zone.SelectedText, fenetreRechercher.Recherche, cmp))
            zone.SelectedText = par;
        ChercherSuivant(false);
    }

    public void RemplacerTout(string par)
    {
        if (fenetreRechercher is null || fenetreRechercher.Recherche.Length == 0) return;
        var cmp = fenetreRechercher.Casse ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        string t = zone.Text;
        // The case-insensitive path escapes the search text so it matches literally, and uses an
        // evaluator so "$" in the replacement is not read as a group reference.
        string n = cmp == StringComparison.Ordinal ? t.Replace(fenetreRechercher.Recherche, par) : Regex.Replace(t, Regex.Escape(fenetreRechercher.Recherche), _ => par, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        // Identical output means nothing matched.
        if (n == t)
        {
            MessageBox.Show(fenetreRechercher, $"Impossible de trouver « {fenetreRechercher.Recherche} ».", NomProgramme, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // The whole text is replaced through the selection, which raises TextChanged and so marks
        // the document modified; the caret then goes back to the start.
        zone.SelectAll();
        zone.SelectedText = n;
        zone.SelectionStart = 0;
        zone.ScrollToCaret();
    }

    private void Atteindre()
    {
        // An empty text still counts as one line so the numeric field has a valid range.
        int nbLignes = zone.Lines.Length == 0 ? 1 : zone.Lines.Length;
        int actuelle = LigneLogique(zone.Text, zone.SelectionStart);
        using var dlg = new Form
        {
            Text = "Atteindre la ligne",
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MaximizeBox = false,
            MinimizeBox = false,
            ShowInTaskbar = false,
            StartPosition = FormStartPosition.CenterParent,
            AutoScaleMode = AutoScaleMode.Dpi,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = new Padding(12),
        };
        var panneau = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
        // The current line is clamped to the range in case it counts past zone.Lines.
        var champ = new NumericUpDown { Minimum = 1, Maximum = nbLignes, Value = Math.Min(actuelle, nbLignes), Width = 220 };
        var lignes = new FlowLayoutPanel { AutoSize = true };
        var ok = new Button { Text = "Atteindre", DialogResult = DialogResult.OK, Width = 100 };
        var ko = new Button { Text = "Annuler", DialogResult = DialogResult.Cancel, Width = 100 };
        lignes.Controls.Add(ok);
        lignes.Controls.Add(ko);
        panneau.Controls.Add(new Label { Text = $"Numéro de ligne (1 à {nbLignes}) :", AutoSize = true });
        panneau.Controls.Add(champ);
        panneau.Controls.Add(lignes);
        dlg.Controls.Add(panneau);
        dlg.AcceptButton = ok;
        dlg.CancelButton = ko;
        dlg.Shown += (_, _) => { champ.Select(0, champ.Text.Length); champ.Focus(); };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        int n = (int)champ.Value;
        string t = zone.Text;
        int p = 0;
        // Advances past n − 1 line breaks: for "a\nb\nc" and n = 3, p goes 2 then 4, landing on
        // "c".
        for (int i = 1; i < n && p >= 0; i++)
        {
            p = t.IndexOf('\n', p);
            if (p >= 0) p++;
        }
        // Math.Max guards against p being -1 from a missing line break.
        zone.Select(Math.Max(0, p), 0);
        zone.ScrollToCaret();
    }

    #endregion

    #region Affichage et format

    private void ChangerRetour(bool actif)
    {
        // Attention : activer WordWrap recrée le handle du contrôle (l'OS le reconstruit avec le nouveau style)
        // et remet la position à zéro — c'est pour ça qu'on sauvegarde, restaure et fait défiler.
        int pos = zone.SelectionStart;
        int sel = zone.SelectionLength;
        zone.WordWrap = actif;
        zone.ScrollBars = actif ? ScrollBars.Vertical : ScrollBars.Both;
        zone.Select(pos, sel);
        zone.ScrollToCaret();
        // The wrap setting is saved to disk immediately.
        reglages.RetourLigne = actif;
        reglages.Enregistrer();
        MettreAJourMenusFormat();
    }

    private void ChoisirPolice()
    {
        using var d = new FontDialog { Font = policeBase, ShowEffects = false, AllowVerticalFonts = false };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        // The chosen font becomes the new unzoomed base and is saved; AppliquerZoom then rebuilds
        // the displayed font at the current zoom.
        policeBase = d.Font;
        reglages.Police = policeBase.FontFamily.Name;
        reglages.Taille = policeBase.SizeInPoints;
        reglages.Gras = policeBase.Bold;
        reglages.Italique = policeBase.Italic;
        reglages.Enregistrer();
        AppliquerZoom();
    }

    private static Font CreerPolice(string nom, float taille, bool gras, bool italique)
    {
        var style = (gras ? FontStyle.Bold : 0) | (italique ? FontStyle.Italic : 0);
        try
        {
            return new Font(nom, taille, style, GraphicsUnit.Point);
        }
        catch
        {
            // Any failure to build the configured font falls back to this fixed font.
            return new Font("Consolas", 11);
        }
    }

    private void ChangerZoom(int z)
    {
        // Clamped to 10–500 %, so repeated zoom steps stop at the limits.
        zoom = Math.Min(500, Math.Max(10, z));
        AppliquerZoom();
    }

    private void AppliquerZoom()
    {
        // The displayed size is base points × zoom / 100, never under 1 point: an 11 pt base at
        // 150 % gives 16.5 pt.
        float taille = Math.Max(1f, policeBase.SizeInPoints * zoom / 100f);
        var ancienne = zone.Font;
        zone.Font = new Font(policeBase.FontFamily, taille, policeBase.Style, GraphicsUnit.Point);
        // The previous displayed font is disposed unless it is the base font, which remains in
        // use.
        if (!ReferenceEquals(ancienne, policeBase)) ancienne.Dispose();
        texteChange = true;
    }

    #endregion

    #region Barre d'état

    private static int LigneLogique(string t, int pos)
    {
        // Lines are 1-based and counted by the "\n" characters before pos, so "\r\n" counts once.
        int ligne = 1;
        for (int i = 0; i < pos && i < t.Length; i++)
            if (t[i] == '\n') ligne++;
        return ligne;
    }

    private void MettreAJourEtat()
    {
        // Nothing is computed while the status bar is hidden; texteChange stays set so the next
        // visible tick refreshes.
        if (!barre.Visible) return;
        int pos = zone.SelectionStart;
        int longueur = zone.TextLength;
        // Ne recalcule pas tout à chaque tic si rien n'a bougé ; sur très gros fichiers recalcule moins souvent
        if (!texteChange && pos == dernierePos && longueur == derniereLongueur) return;
        // Above one million characters, updates wait until 400 ms have passed since the last text
        // change.
        if (longueur > 1_000_000 && (DateTime.UtcNow - derniereFrappe).TotalMilliseconds < 400) return;
        dernierePos = pos;
        derniereLongueur = longueur;
        texteChange = false;

        // Position : un \n algorithmique par tic seulement, pas de LINQ sur tout le texte (lent)
        var t = zone.Text;
        int ligne = LigneLogique(t, pos);
        int debutLigne = pos == 0 ? 0 : t.LastIndexOf('\n', Math.Min(pos, t.Length) - 1) + 1;
        int col = pos - debutLigne + 1;
        etatPosition.Text = $"Ligne {ligne}, colonne {col}";
        // Collapsing "\r\n" makes each line break count as one character in the total.
        int nb = t.Replace("\r\n", "\n").Length;
        etatCaracteres.Text = zone.SelectionLength > 0
            ? $"{zone.SelectionLength:N0} sélectionnés sur {nb:N0} caractères"
            : $"{nb:N0} caractères";
        etatZoom.Text = $"{zoom} %";
        etatFin.Text = Fichier.Nom(finLigne);
        etatEncodage.Text = Fichier.Nom(encodage);
        // Forces the strip to re-lay out since the label widths change with their text.
        barre.PerformLayout();
    }

    #endregion

    #region Impression

    private void MiseEnPage()
    {
        using var d = new PageSetupDialog
        {
            PageSettings = pageReglages,
            EnableMetric = true,
        };
        // The dialog edits pageReglages in place, so its margins and paper apply to later prints;
        // its result is not checked.
        d.ShowDialog(this);
    }

    private void Imprimer()
    {
        using var doc = new System.Drawing.Printing.PrintDocument { DocumentName = NomAffiche, DefaultPageSettings = pageReglages };
        using var pd = new PrintDialog { Document = doc, UseEXDialog = true };
        if (pd.ShowDialog(this) != DialogResult.OK) return;
        // A snapshot of the text is taken so ImprimerPage can consume it page by page.
        texteAImprimer = zone.Text;
        pageImprimee = 0;
        // The handler is attached to this job's document only; the document is disposed when the
        // method ends.
        doc.PrintPage += ImprimerPage;
        try
        {
            doc.Print();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, $"L'impression a échoué :\n\n{ex.Message}", NomProgramme, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void ImprimerPage(object? s, System.Drawing.Printing.PrintPageEventArgs e)
    {
        if (e.Graphics is null) return;
        pageImprimee++;
        // The page's margin rectangle, in points: Mono places text in points whatever the page
        // unit, so the page is drawn in points throughout.
        e.Graphics.PageUnit = GraphicsUnit.Point;
        // MarginBounds are in hundredths of an inch; multiplying by 0.72 gives points, so a 75
        // margin becomes 54 pt.
        var cadre = new RectangleF(e.MarginBounds.X * 0.72f, e.MarginBounds.Y * 0.72f, e.MarginBounds.Width * 0.72f, e.MarginBounds.Height * 0.72f);
        // Nom du document en haut et numéro de page en bas, hors de la zone du texte
        using var police = new Font("Segoe UI", 9);
        var fmt = new StringFormat { Alignment = StringAlignment.Center };
        // The title sits 40 points above the text frame and the page number 20 points below it.
        e.Graphics.DrawString(NomAffiche, police, Brushes.Black, new RectangleF(cadre.Left, cadre.Top - 40, cadre.Width, 20), fmt);
        e.Graphics.DrawString($"Page {pageImprimee}", police, Brushes.Black, new RectangleF(cadre.Left, cadre.Bottom + 20, cadre.Width, 20), fmt);
        // LineLimit keeps partly visible last lines out, so the measured character count only
        // includes whole lines.
        var formatTexte = new StringFormat(StringFormatFlags.LineLimit);
        int tombees, lignes;
        e.Graphics.MeasureString(texteAImprimer, policeBase, cadre.Size, formatTexte, out tombees, out lignes);
        // Forcing at least one character ensures each page consumes text, so a page where nothing
        // fits cannot repeat forever.
        if (tombees == 0 && texteAImprimer.Length > 0) tombees = 1;
        e.Graphics.DrawString(texteAImprimer.Substring(0, tombees), policeBase, Brushes.Black, cadre, formatTexte);
        texteAImprimer = texteAImprimer.Substring(tombees);
        // Printing continues while unprinted text remains.
        e.HasMorePages = texteAImprimer.Length > 0;
    }

    #endregion

    private void APropos()
    {
        // Shows the first three components of the assembly version, or a fixed fallback when none
        // is set.
        string v = typeof(FenetrePrincipale).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
        MessageBox.Show(this,
            $"Bloc-notes Facile\nVersion {v}\n\nUn bloc-notes simple et rapide.\nLes logiciels de Cynovia",
            "À propos", MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    private void SauverReglagesFenetre()
    {
        reglages.Agrandie = WindowState == FormWindowState.Maximized;
        // RestoreBounds gives the normal-state rectangle when the window is maximized or
        // minimized, so the saved size is the restorable one.
        var r = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
        reglages.X = r.X;
        reglages.Y = r.Y;
        reglages.Largeur = r.Width;
        reglages.Hauteur = r.Height;
        reglages.Enregistrer();
    }

    /// <summary>
    /// Any overlap with any screen's working area counts as visible, even a small strip.
    /// </summary>
    private static bool EstVisibleSurUnEcran(Rectangle r) => Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(r));
}
