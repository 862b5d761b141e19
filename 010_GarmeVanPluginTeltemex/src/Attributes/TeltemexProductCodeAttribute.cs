using System;
using System.Text.RegularExpressions;

namespace GarmeVan.Plugin.Teltemex.Attributes
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TeltemexProductCodeAttribute : Attribute
    {
        private readonly Regex regex;

        public TeltemexProductCodeAttribute(string pattern)
        {
            Pattern = pattern;
            regex = new Regex("^(?:" + pattern + ")$");
        }

        public string Pattern { get; }

        public bool IsMatch(string productCode)
        {
            return productCode != null && regex.IsMatch(productCode);
        }
    }
}
