/// <summary>
/// Binds a toggle to OptionsMenu.DebugMode, reading its starting state from it and writing each
/// change back.
/// </summary>
public class DebugToggle : ToggleHelper
{
    protected override bool GetDefault()
    {
        return OptionsMenu.DebugMode;
    }

    protected override void OnValueChanged(bool on)
    {
        OptionsMenu.DebugMode = on;
    }
}
