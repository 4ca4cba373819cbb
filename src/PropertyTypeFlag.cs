/// <summary>
/// Property scope flags; GameAndActor equals Game | Actor (1|2=3).
/// </summary>
[System.FlagsAttribute]
public enum PropertyTypeFlag : byte
{
    None = 0,
    Game = 1,
    Actor = 2,
    GameAndActor = 3
}
