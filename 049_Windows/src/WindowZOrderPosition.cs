/// <summary>
/// Named z-order placements, with None as the zero default.
/// </summary>
internal enum WindowZOrderPosition
{
    None = 0,
    TopMost = 1,
    BottomOfTopMost = 2,
    Top = 3,
    Bottom = 4
}
