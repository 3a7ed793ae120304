namespace BlocNotesFacile;

/// <summary>
/// Zone de texte du bloc-notes : Ctrl + molette zoome au lieu de faire défiler le texte.
/// </summary>
public class ZoneTexte : TextBox
{
    /// <summary>Levé avec le delta de la molette quand elle tourne avec Ctrl enfoncé.</summary>
    public event Action<int>? ZoomMolette;

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        // With Ctrl held the wheel zooms, and the text does not scroll.
        if ((ModifierKeys & Keys.Control) == Keys.Control)
        {
            if (e is HandledMouseEventArgs h) h.Handled = true;
            ZoomMolette?.Invoke(e.Delta);
            return;
        }
        base.OnMouseWheel(e);
    }
}
