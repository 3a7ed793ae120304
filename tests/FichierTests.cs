/*
 * Unit tests of the static Fichier class. Lire returns the text together with the detected
 * TypeEncodage and FinLigne, and Ecrire writes text in a given encoding and line ending. The last
 * Theory chains the two to check that a write reads back as the same pair.
 */
using System.Text;

namespace BlocNotesFacile.Tests;

/// <summary>Les règles de Fichier : l'encodage et la fin de ligne trouvés, puis réécrits.</summary>
public class FichierTests
{
    /// <summary>
    /// Each row holds the same text "aé" in a different encoding. A byte-order mark must not reach
    /// the returned text, and the last two rows have none, so detection there rests on the bytes
    /// alone.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0xEF, 0xBB, 0xBF, 0x61, 0xC3, 0xA9 }, TypeEncodage.Utf8Bom)]
    [InlineData(new byte[] { 0xFF, 0xFE, 0x61, 0, 0xE9, 0 }, TypeEncodage.Utf16LE)]
    [InlineData(new byte[] { 0xFE, 0xFF, 0, 0x61, 0, 0xE9 }, TypeEncodage.Utf16BE)]
    [InlineData(new byte[] { 0x61, 0xC3, 0xA9 }, TypeEncodage.Utf8)]
    [InlineData(new byte[] { 0x61, 0xE9 }, TypeEncodage.Ansi)]
    public void Lire_trouve_l_encodage_et_garde_le_BOM_hors_du_texte(byte[] octets, TypeEncodage attendu)
    {
        var (texte, enc, _) = Fichier.Lire(Utilisateur.NouveauFichier(octets));
        Assert.Equal(attendu, enc);
        Assert.Equal("aé", texte);
    }

    /// <summary>
    /// The commented rows show how ties are settled. "a\r\nb\n" has one CRLF and one LF and gives
    /// Windows, while "a\nb\nc\rd\r" has two LF and two CR and gives Unix. Whatever is detected,
    /// every row expects CRLF in the returned text, and a text without any break reports Windows.
    /// </summary>
    [Theory]
    [InlineData("a\r\nb\nc\r\n", FinLigne.Windows, "a\r\nb\r\nc\r\n")]
    [InlineData("a\nb\n", FinLigne.Unix, "a\r\nb\r\n")]
    [InlineData("a\rb\r", FinLigne.Mac, "a\r\nb\r\n")]
    [InlineData("a\r\nb\n", FinLigne.Windows, "a\r\nb\r\n")] // CRLF = LF : Windows
    [InlineData("a\nb\nc\rd\r", FinLigne.Unix, "a\r\nb\r\nc\r\nd\r\n")] // LF = CR : Unix
    [InlineData("a", FinLigne.Windows, "a")]
    public void Lire_trouve_la_fin_de_ligne_et_passe_en_CRLF(string contenu, FinLigne attendue, string texte)
    {
        // ASCII keeps one byte per character, so the line-ending bytes are exactly those written
        // in the row.
        var (lu, _, fin) = Fichier.Lire(Utilisateur.NouveauFichier(Encoding.ASCII.GetBytes(contenu)));
        Assert.Equal(attendue, fin);
        Assert.Equal(texte, lu);
    }

    [Theory]
    [InlineData(TypeEncodage.Utf8Bom, FinLigne.Unix, new byte[] { 0xEF, 0xBB, 0xBF, 0xC3, 0xA9, 0x0A, 0x7A })]
    [InlineData(TypeEncodage.Ansi, FinLigne.Mac, new byte[] { 0xE9, 0x0D, 0x7A })]
    [InlineData(TypeEncodage.Utf16BE, FinLigne.Windows, new byte[] { 0xFE, 0xFF, 0, 0xE9, 0, 0x0D, 0, 0x0A, 0, 0x7A })]
    [InlineData(TypeEncodage.Utf16LE, FinLigne.Unix, new byte[] { 0xFF, 0xFE, 0xE9, 0, 0x0A, 0, 0x7A, 0 })]
    [InlineData(TypeEncodage.Utf8, FinLigne.Windows, new byte[] { 0xC3, 0xA9, 0x0D, 0x0A, 0x7A })]
    public void Ecrire_remet_l_encodage_et_la_fin_de_ligne(TypeEncodage enc, FinLigne fin, byte[] attendu)
    {
        // The file starts as three unrelated bytes, so the byte comparison shows that Ecrire
        // replaces the whole content.
        string c = Utilisateur.NouveauFichier([1, 2, 3]);
        Fichier.Ecrire(c, "é\r\nz", enc, fin);
        Assert.Equal(attendu, File.ReadAllBytes(c));
        // The folder must hold only the target afterwards, so nothing written on the side while
        // saving may be left behind.
        Assert.Equal(new[] { c }, Directory.GetFiles(Path.GetDirectoryName(c)));
        var (_, lu, finLue) = Fichier.Lire(c);
        Assert.Equal((enc, fin), (lu, finLue));
    }
}
