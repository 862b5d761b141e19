namespace Dralevio.Collections.SpecializedT
{
  /// <summary>
  /// Blackboard keys made of parts, joined by the blackboard's separator (as the key paths of the
  /// remote client's model: "CtS.MachineInfo.IPv6Address").
  /// </summary>
  public static class k_BlackboardPath
  {
    public const string Separator = ".";

    public static string Combine(string as_Path1, string as_Path2)
    {
      return as_Path1 + Separator + as_Path2;
    }
  }
}
