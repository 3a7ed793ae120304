using System.Reflection;
using System.Text;

namespace BlocNotesFacile.Tests;

/// <summary>
/// Un utilisateur devant une vraie FenetrePrincipale : il clique ses menus, tape ses touches, lit ce
/// qu'elle montre et répond, dans l'ordre, aux boîtes modales qu'elle ouvre.
/// </summary>
internal sealed class Utilisateur : IDisposable
{
    public static readonly string Reglages = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Bloc-notes Facile", "reglages.json");

    public readonly FenetrePrincipale Fenetre;
    /// <summary>Le texte de chaque boîte de message montrée, dans l'ordre.</summary>
    public readonly List<string> Messages = [];
    private readonly Queue<(string bouton, Action<Form>? remplir)> reponses = new();
    private readonly Dictionary<Form, int> vues = [];
    private readonly System.Windows.Forms.Timer veille = new() { Interval = 50 };

    /// <summary>Démarre le programme, avec reglages.json tel que donné (absent si null).</summary>
    public Utilisateur(string? fichier = null, string? reglages = null, params (string, Action<Form>?)[] reponsesAuDemarrage)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Reglages)!);
        if (reglages is null) File.Delete(Reglages);
        else File.WriteAllText(Reglages, reglages);
        foreach (var r in reponsesAuDemarrage) reponses.Enqueue(r);
        veille.Tick += (_, _) => RepondreAuxBoites();
        veille.Start();
        Fenetre = new FenetrePrincipale(fichier);
        Fenetre.Show();
        Attendre();
    }

    /// <summary>Écrit un fichier neuf, seul dans un dossier à lui, et rend son chemin.</summary>
    public static string NouveauFichier(byte[] octets, string nom = "essai.txt")
    {
        string c = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName, nom);
        File.WriteAllBytes(c, octets);
        return c;
    }

    public static string NouveauFichier(string texte, string nom = "essai.txt") => NouveauFichier(Encoding.UTF8.GetBytes(texte), nom);

    public ZoneTexte Zone => Trouver<ZoneTexte>(Fenetre);

    public string Barre
    {
        get
        {
            Attendre();
            return string.Join(" | ", Trouver<StatusStrip>(Fenetre).Items.Cast<ToolStripItem>().Select(i => i.Text).Reverse());
        }
    }

    /// <summary>La prochaine boîte modale sera remplie par remplir, puis son bouton cliqué.</summary>
    public void Repondre(string bouton, Action<Form>? remplir = null) => reponses.Enqueue((bouton, remplir));

    /// <summary>Ouvre chaque menu du chemin, comme pour cliquer, et rend le dernier élément.</summary>
    public ToolStripMenuItem Menu(params string[] chemin)
    {
        ToolStripItemCollection items = Fenetre.MainMenuStrip.Items;
        ToolStripMenuItem? it = null;
        foreach (string nom in chemin)
        {
            it?.ShowDropDown();
            it = items.OfType<ToolStripMenuItem>().Single(i => i.Text.Replace("&", "") == nom);
            items = it.DropDownItems;
        }
        // Échap referme les menus ouverts ; sous Mono, ouverts puis laissés, ils gardent le clavier.
        Taper(string.Join(" ", chemin.Select(_ => "key Escape")));
        return it!;
    }

    /// <summary>Ouvre chaque menu du chemin, puis clique le dernier élément.</summary>
    public void Cliquer(params string[] chemin)
    {
        Menu(chemin).PerformClick();
        Attendre();
    }

    /// <summary>Tape au clavier dans la zone de texte, avec les mots de xdotool : « type abc », « key ctrl+n ».</summary>
    public void Taper(string touches)
    {
        Zone.Focus();
        var p = System.Diagnostics.Process.Start("xdotool", $"windowfocus --sync {Fenetre.Handle} {touches}");
        while (!p.HasExited) Attendre(50);
        Attendre();
    }

    public static T Trouver<T>(Control parent, Func<T, bool>? filtre = null) where T : Control =>
        Tous<T>(parent).First(c => filtre?.Invoke(c) ?? true);

    private static IEnumerable<T> Tous<T>(Control parent) where T : Control =>
        parent.Controls.Cast<Control>().SelectMany(c => (c is T t ? new[] { t } : []).Concat(Tous<T>(c)));

    /// <summary>Laisse tourner la boucle de messages du programme, raccourcis clavier compris.</summary>
    public static void Attendre(int ms = 300)
    {
        using var fin = new System.Windows.Forms.Timer { Interval = ms };
        using var boucle = new ApplicationContext();
        fin.Tick += (_, _) => boucle.ExitThread();
        fin.Start();
        Application.Run(boucle);
    }

    private void RepondreAuxBoites()
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
        {
            // Chaque boîte est laissée 200 ms se remplir avant la réponse ; une boîte restée
            // ouverte deux secondes après est annulée, pour que le test échoue sans bloquer.
            vues[f] = vues.TryGetValue(f, out int tics) ? tics + 1 : 0;
            if (vues[f] == 40) f.DialogResult = DialogResult.Cancel;
            if (vues[f] != 4) continue;
            // Une boîte de message garde son texte dans un champ privé de Mono.
            Messages.Add(f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f) as string ?? f.Text);
            var (bouton, remplir) = reponses.Count > 0 ? reponses.Dequeue() : ("", null);
            remplir?.Invoke(f);
            Tous<Button>(f).FirstOrDefault(b => b.Text.Replace("&", "") == bouton)?.PerformClick();
        }
    }

    public void Dispose()
    {
        veille.Dispose();
        Fenetre.Dispose();
        foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
    }
}
