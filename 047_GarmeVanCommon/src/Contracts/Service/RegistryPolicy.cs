using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GarmeVan.Common.Contracts.Service
{
    /// <summary>
    /// Describes a registry policy for GarmeVan restrictions. Will be applied on serivce start to HKLM and HKCU
    /// together with GarmeVan Service and a given Windows username.<br /><br />
    /// 
    /// For the <see cref="Equals(object)"/> and <see cref="GetHashCode"/>, <see cref="IEqualityComparer{RegistryPolicy}"/> can be used.
    /// </summary>
    public class RegistryPolicy
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [Required]
        [MinLength(1)]
        public string Id { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryPolicy"/> class.
        /// </summary>
        public RegistryPolicy()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryPolicy" /> class.
        /// </summary>
        /// <param name="key">The registry key, for instance `HKLM:\SOFTWARE\Policies\Microsoft\Windows\System`</param>
        /// <param name="value">The value assigned to the key</param>
        public RegistryPolicy(string key, string value)
        {
            this.Key = key.ArgumentNotNullAndNotEmpty(nameof(Key));
            this.Value = value.ArgumentNotNullAndNotEmpty(nameof(Value));
        }

        /// <summary>
        /// Gets or sets the registry key, for instance `HKLM:\SOFTWARE\Policies\Microsoft\Windows\System`.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        [Required]
        [MinLength(3)]
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value assigned to the key.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [Required]
        [MinLength(0)]
        public string Value { get; set; }
    }

    internal static class ArgumentValidationExtensions
    {
        public static string ArgumentNotNullAndNotEmpty(this string arg, string name)
        {
            if (string.IsNullOrEmpty(arg))
            {
                throw new ArgumentNullException(name, MessageStrings.Something_cannot_be_null_or_empty);
            }
            return arg;
        }
    }
}
