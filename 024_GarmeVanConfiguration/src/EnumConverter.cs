using System;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// Stellt Methoden zur Konvertierung von Enums bereit.
    /// </summary>
    public static class EnumConverter<TSource, TDestination>
        where TSource : Enum
        where TDestination : Enum
    {
        /// <summary>
        /// Konvertiert den übergebenen Wert in den Zieltyp.
        /// </summary>
        /// <param name="value">Der zu konvertierende Wert.</param>
        /// <returns>Eine Instanz des Zieltyps.</returns>
        public static TDestination ToEnum(TSource value)
        {
            var stringValue = value.ToString();

            return (TDestination)Enum.Parse(typeof(TDestination), stringValue, true);
        }
    }
}
