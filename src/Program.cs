/*
 * Registers code-page encodings, then runs the main window with the first command-line argument,
 * or null when there is none.
 */
using System.Text;

namespace BlocNotesFacile;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); // ANSI (Windows-1252)
        ApplicationConfiguration.Initialize();
        Application.Run(new FenetrePrincipale(args.Length > 0 ? args[0] : null));
    }
}
