/// <summary>
/// Marina customisation panels numbered from 1, so the zero default matches no member.
/// </summary>
public enum MarinaCustomPanels
{
    Upgrade = 1,
    Logos = 2,
    Colors = 3
}
