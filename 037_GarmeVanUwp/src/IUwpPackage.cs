/*
 * Contracts for listing a user's UWP packages, each with name, family name and logo, or looking
 * one up by family name.
 */
using System.Collections.Generic;

namespace GarmeVan.Uwp
{
    public interface IUwpPackage
    {
        string Name { get; }
        string FamilyName { get; }
        Logo Logo { get; }
    }

    public interface IUwpPackageScanner
    {
        IEnumerable<IUwpPackage> GetPackagesForUser(string userSid);
        /// <summary>
        /// The scanner shown here returns null when nothing valid matches.
        /// </summary>
        IUwpPackage GetPackageForUser(string userSid, string familyName);
    }
}
