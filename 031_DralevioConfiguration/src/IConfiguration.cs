using System;

namespace Dralevio.Configuration
{
    /// <summary>
    /// A set of configuration elements, addressed by slash-separated paths, read from and
    /// written to a configuration source.
    /// </summary>
    public interface IConfiguration
    {
        IConfigurationSource Source { get; set; }
        void AddElement(string as_SymbPath, object ak_Element);
        void AddElementDeclaration(string as_SymbPath, Type ak_ElementType);
        T GetElement<T>(string as_SymbPath) where T : class;
        void ClearData();
        void Read();
        void Reload();
        void RemoveElement(string as_SymbPath);
        void RemoveElementDeclaration(string as_SymbPath);
        void SetElement(string as_SymbPath, object ak_Element);
        void Write();
    }
}
