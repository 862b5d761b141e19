/*
 * Holds one named window property with a pointer-sized value and an IsWide flag.
 */
namespace GarmeVan.Windows
{
    public class WindowProperty
    {
        public WindowProperty(string name, nint value = default, bool isWide = true)
        {
            Name = name;
            Value = value;
            IsWide = isWide;
        }

        public string Name { get; set; }

        public nint Value { get; set; }

        public bool IsWide { get; set; }

        public override string ToString()
        {
            // Value is cast to long so that it prints as a number.
            return string.Format("[name={0}, value={1}, isWceString={2}]", Name, (long)Value, IsWide);
        }
    }
}
