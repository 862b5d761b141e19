namespace CCTalk;

/// <summary>
/// Helper class for equipment categories.
/// </summary>
public static class EquipmentCategoryHelper
{
    /// <summary>
    ///     Gets an <see cref="EquipmentCategory"/> enum value from an 'Equipment Category' string.
    /// </summary>
    /// <param name="category">
    ///     The category to check.
    /// </param>
    /// <returns>
    ///     An <see cref="EquipmentCategory"/> value.
    /// </returns>
    public static EquipmentCategory GetCategoryFromString(string category)
    {
        return category switch
        {
            "Coin Acceptor" => EquipmentCategory.CoinAcceptor,
            "Payout" => EquipmentCategory.Payout,
            "Bill Validator" => EquipmentCategory.BillValidator,
            "Reel" => EquipmentCategory.Reel,
            "Card Reader" => EquipmentCategory.CardReader,
            "Display" => EquipmentCategory.Display,
            "Keypad" => EquipmentCategory.Keypad,
            "Dongle" => EquipmentCategory.Dongle,
            "Meter" => EquipmentCategory.Meter,
            "Power" => EquipmentCategory.Power,
            "Printer" => EquipmentCategory.Printer,
            "RNG" => EquipmentCategory.RNG,
            _ => EquipmentCategory.Unknown,
        };
    }
}
