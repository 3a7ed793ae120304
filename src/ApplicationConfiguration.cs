namespace BlocNotesFacile;

/// <summary>
/// Mise en route de Windows Forms, que .NET moderne génère et que net48 n'a pas.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
