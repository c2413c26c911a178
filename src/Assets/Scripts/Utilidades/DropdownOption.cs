/// <summary>
/// Immutable pair of display text and id for the searchable dropdown.
/// </summary>
public class DropdownOption
{
    public string Text { get; }
    public int Id { get; }

    public DropdownOption(string text, int id)
    {
        Text = text;
        Id = id;
    }
}
