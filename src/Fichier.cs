using System.Text;

namespace BlocNotesFacile;

public enum TypeEncodage { Utf8, Utf8Bom, Ansi, Utf16LE, Utf16BE }
public enum FinLigne { Windows, Unix, Mac }

/// <summary>Lecture et ecriture de fichiers avec detection d'encodage, comme Notepad.</summary>
public static class Fichier
{
    public static string Nom(TypeEncodage e) => e switch
    {
        TypeEncodage.Utf8 => "UTF-8",
        TypeEncodage.Utf8Bom => "UTF-8 avec BOM",
        TypeEncodage.Ansi => "ANSI",
        TypeEncodage.Utf16LE => "UTF-16 LE",
        _ => "UTF-16 BE"
    };

    public static string Nom(FinLigne f) => f switch
    {
        FinLigne.Windows => "Windows (CRLF)",
        FinLigne.Unix => "Unix (LF)",
        _ => "Macintosh (CR)"
    };

    /// <summary>Lit un fichier : BOM UTF-8 / UTF-16, sinon UTF-8 valide, sinon ANSI (Windows-1252).
    /// Les fins de ligne sont normalisees en interne, comme dans le bloc-notes Windows.</summary>
    public static (string texte, TypeEncodage enc, FinLigne fin) Lire(string chemin)
    {
        byte[] octets = File.ReadAllBytes(chemin);
        string texte;
        TypeEncodage enc;

        if (octets.Length >= 3 && octets[0] == 0xEF && octets[1] == 0xBB && octets[2] == 0xBF)
        {
            // Starting at offset 3 keeps the BOM out of the text.
            texte = new UTF8Encoding(false).GetString(octets, 3, octets.Length - 3);
            enc = TypeEncodage.Utf8Bom;
        }
        else if (octets.Length >= 2 && octets[0] == 0xFF && octets[1] == 0xFE)
        {
            texte = Encoding.Unicode.GetString(octets, 2, octets.Length - 2);
            enc = TypeEncodage.Utf16LE;
        }
        else if (octets.Length >= 2 && octets[0] == 0xFE && octets[1] == 0xFF)
        {
            texte = Encoding.BigEndianUnicode.GetString(octets, 2, octets.Length - 2);
            enc = TypeEncodage.Utf16BE;
        }
        else
        {
            try
            {
                // Strict decoding throws on invalid UTF-8. Pure ASCII and empty files decode fine
                // and are reported as Utf8.
                texte = new UTF8Encoding(false, true).GetString(octets);
                enc = TypeEncodage.Utf8;
            }
            catch (DecoderFallbackException)
            {
                // Code page 1252 works only because Program registers the code-pages provider
                // first.
                texte = Encoding.GetEncoding(1252).GetString(octets);
                enc = TypeEncodage.Ansi;
            }
        }

        // Detection du type de fin de ligne (comme le bloc-notes) : on compte les CRLF, LF et CR.
        int crlf = 0, lf = 0, cr = 0;
        for (int i = 0; i < texte.Length; i++)
        {
            if (texte[i] == '\r')
            {
                // Skipping the LF keeps a CRLF from also counting as a lone LF.
                if (i + 1 < texte.Length && texte[i + 1] == '\n') { crlf++; i++; }
                else cr++;
            }
            else if (texte[i] == '\n') lf++;
        }
        FinLigne fin = FinLigne.Windows;
        // Ties favour Windows, then Unix. 1 CRLF, 2 LF and 2 CR gives Unix; a text without line
        // breaks stays Windows.
        if (lf > crlf && lf >= cr) fin = FinLigne.Unix;
        else if (cr > crlf && cr > lf) fin = FinLigne.Mac;

        // Normalisation : tout en CRLF en interne.
        texte = texte.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
        return (texte, enc, fin);
    }

    /// <summary>Ecrit le fichier en remettant les fins de ligne d'origine puis l'encodage,
    /// via un fichier temporaire renomme : une ecriture ne corrompt jamais l'original.</summary>
    public static void Ecrire(string chemin, string texte, TypeEncodage enc, FinLigne fin)
    {
        if (fin == FinLigne.Unix) texte = texte.Replace("\r\n", "\n");
        else if (fin == FinLigne.Mac) texte = texte.Replace("\r\n", "\r");

        Encoding encodage = enc switch
        {
            TypeEncodage.Utf8 => new UTF8Encoding(false),
            TypeEncodage.Utf8Bom => new UTF8Encoding(true),
            TypeEncodage.Ansi => Encoding.GetEncoding(1252),
            TypeEncodage.Utf16LE => new UnicodeEncoding(false, true),
            _ => new UnicodeEncoding(true, true)
        };

        // The temporary file sits beside the target so the final rename stays on the same volume.
        string temp = chemin + ".tmp-blocnotes";
        using (var fs = new FileStream(temp, FileMode.Create, FileAccess.Write))
        {
            // GetBytes never emits the BOM, so the preamble is written separately.
            byte[] preambule = encodage.GetPreamble(); // BOM si l'encodage en a un, vide sinon
            fs.Write(preambule, 0, preambule.Length);
            byte[] octets = encodage.GetBytes(texte);
            fs.Write(octets, 0, octets.Length);
        }
        // File.Replace needs an existing destination; a new file is simply moved into place.
        if (File.Exists(chemin)) File.Replace(temp, chemin, null);
        else File.Move(temp, chemin);
    }
}
