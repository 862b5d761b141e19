namespace Dralevio.Configuration
{
    /// <summary>
    /// What a processor knows of one property: its definition, its value, the processor of its
    /// element and whether it was set.
    /// </summary>
    public class k_PropertyState
    {
        public k_ConfigurationProperty Property { get; set; }
        public object Object { get; set; }
        public k_ConfigurationElementProcessor ElementProcessor { get; set; }
        public bool IsSet { get; set; }
    }
}
