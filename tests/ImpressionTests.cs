/*
 * End-to-end print test: it prints a 50-line file from the Fichier menu and waits for a new PDF to
 * appear in ~/PDF. It then reads the PDF back as text with pdftotext to check the page headers and
 * that every line is present.
 */
using System.Diagnostics;

namespace BlocNotesFacile.Tests;

/// <summary>Fichier ▸ Imprimer, sur l'imprimante PDF virtuelle de CUPS (voir le README).</summary>
public class ImpressionTests
{
    private static string Lire(string programme, string pdf)
    {
        // The output argument "-" sends the text to standard output. Reading that output to its
        // end before WaitForExit keeps the child from blocking on a full pipe.
        using var p = Process.Start(new ProcessStartInfo(programme, $"\"{pdf}\" -") { UseShellExecute = false, RedirectStandardOutput = true })!;
        string sortie = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return sortie;
    }

    [Fact]
    public void Imprimer_met_le_texte_sur_autant_de_pages_qu_il_faut_avec_nom_et_numero()
    {
        string dossier = Path.Combine(Environment.GetEnvironmentVariable("HOME")!, "PDF");
        // This gives an empty list while the folder does not exist yet, so a first run can still
        // spot the new file.
        string[] Pdf() => Directory.Exists(dossier) ? Directory.GetFiles(dossier, "*.pdf") : [];
        string[] avant = Pdf();
        using var u = new Utilisateur(Utilisateur.NouveauFichier(string.Join("\n", Enumerable.Range(1, 50).Select(i => $"ligne {i}")), "imprime.txt"));
        u.Repondre("OK");
        u.Cliquer("Fichier", "Imprimer…");
        string texte = "";
        // The loop polls up to 100 times, 200 ms apart (about 20 s), until a PDF that was not
        // there before contains the last line, since the file can appear before it is complete.
        for (int i = 0; i < 100 && !texte.Contains("ligne 50"); i++, Utilisateur.Attendre(200))
            texte = Pdf().Except(avant).Select(f => Lire("pdftotext", f)).FirstOrDefault() ?? "";
        // Splitting on form feeds as well separates the pages. Fifty lines must fill exactly two
        // pages, and each page must carry the file name and its number.
        Assert.Equal(["imprime.txt", "Page 1", "imprime.txt", "Page 2"], texte.Split('\n', '\f').Where(l => l.StartsWith("imprime") || l.StartsWith("Page")));
        Assert.Equal(Enumerable.Range(1, 50).Select(i => $"ligne {i}"), texte.Split('\n').Where(l => l.StartsWith("ligne")));
    }
}
