using GarmeVan.Common.Service;

using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GarmeVan.Common.Contracts.Service
{
    /// <summary>
    /// Represents a pair of directory path and access rule.<br />
    /// For the <see cref="Equals(object)"/> and <see cref="GetHashCode"/>, <see cref="IEqualityComparer{DirectoryAccessRight}"/> can be used.
    /// </summary>
    public class DirectoryAccessRight
    {
        /// <summary>
        /// The underlying value of the enum
        /// </summary>
        public int _Rules;

        /// <summary>
        /// The underlying value of the enum
        /// </summary>
        public int _InheritanceRules;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryAccessRight" /> class.
        /// </summary>
        public DirectoryAccessRight()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryAccessRight" /> class.
        /// </summary>
        /// <param name="Path">The directory path for example C:\Windows.</param>
        /// <param name="rules">The rules.</param>
        public DirectoryAccessRight(string Path, DirectoryAccessRule? rules = null)
        {
            this.Path = Path.ArgumentNotNullAndNotEmpty(nameof(Path));
            Rules = rules ?? Common.Service.DirectoryAccessRules.DEFAULT;
        }

        /// <summary>
        /// The access type rules to apply.
        /// </summary>
        public DirectoryAccessRule Rules { get => (DirectoryAccessRule)_Rules; set => _Rules = (int)value; }

        /// <summary>
        /// The inheritance behavior of the access rule. Defaults to <see cref="DirectoryAccessRulesInheritance.ThisFolderOnly"/>
        /// </summary>
        public DirectoryAccessRulesInheritance InheritanceRules { get => (DirectoryAccessRulesInheritance)_InheritanceRules; set => _InheritanceRules = (int)value; }

        /// <summary>
        /// The absolute directory path like C:\Windows, should not be null empty
        /// </summary>
        [Required]
        [MinLength(6)]
        public string Path { get; set; }
    }
}
