// Stand-in for System.DirectoryServices.AccountManagement (a .NET Framework assembly Mono lacks):
// the types and members GarmeVan names, so that Mono can load the classes that mention them.
// Windows account management does not exist on this host: opening a PrincipalContext throws
// PlatformNotSupportedException, so nothing beyond it is reached.
using System.Collections.Generic;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2
    }

    [Flags]
    public enum ContextOptions
    {
        Negotiate = 1,
        SimpleBind = 2,
        SecureSocketLayer = 4,
        Signing = 8,
        Sealing = 16,
        ServerBind = 32
    }

    public enum IdentityType
    {
        SamAccountName = 0,
        Name = 1,
        UserPrincipalName = 2,
        DistinguishedName = 3,
        Sid = 4,
        Guid = 5
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType) : this(contextType, null)
        {
        }

        public PrincipalContext(ContextType contextType, string name)
        {
            throw new PlatformNotSupportedException("Windows account management is not available on this host.");
        }

        public ContextType ContextType { get; }

        public bool ValidateCredentials(string userName, string password) => throw new PlatformNotSupportedException();

        public bool ValidateCredentials(string userName, string password, ContextOptions options) => throw new PlatformNotSupportedException();

        public void Dispose()
        {
        }
    }

    public abstract class Principal : IDisposable
    {
        public SecurityIdentifier Sid => throw new PlatformNotSupportedException();

        public string DisplayName { get => throw new PlatformNotSupportedException(); set => throw new PlatformNotSupportedException(); }

        public string Description { get => throw new PlatformNotSupportedException(); set => throw new PlatformNotSupportedException(); }

        public string Name => throw new PlatformNotSupportedException();

        public string SamAccountName => throw new PlatformNotSupportedException();

        public static Principal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) => throw new PlatformNotSupportedException();

        public PrincipalSearchResult<Principal> GetGroups() => throw new PlatformNotSupportedException();

        public bool IsMemberOf(GroupPrincipal group) => throw new PlatformNotSupportedException();

        public void Save() => throw new PlatformNotSupportedException();

        public void Dispose()
        {
        }
    }

    public abstract class AuthenticablePrincipal : Principal
    {
        public bool PasswordNeverExpires { get => throw new PlatformNotSupportedException(); set => throw new PlatformNotSupportedException(); }

        public bool UserCannotChangePassword { get => throw new PlatformNotSupportedException(); set => throw new PlatformNotSupportedException(); }

        public void ChangePassword(string oldPassword, string newPassword) => throw new PlatformNotSupportedException();

        public void SetPassword(string newPassword) => throw new PlatformNotSupportedException();
    }

    public class UserPrincipal : AuthenticablePrincipal
    {
        public UserPrincipal(PrincipalContext context, string samAccountName, string password, bool enabled) => throw new PlatformNotSupportedException();

        public static new UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) => throw new PlatformNotSupportedException();
    }

    public class GroupPrincipal : Principal
    {
        public PrincipalCollection Members => throw new PlatformNotSupportedException();

        public static new GroupPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue) => throw new PlatformNotSupportedException();
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        public IEnumerator<T> GetEnumerator() => throw new PlatformNotSupportedException();
        Collections.IEnumerator Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose()
        {
        }
    }

    public class PrincipalCollection : ICollection<Principal>
    {
        public int Count => throw new PlatformNotSupportedException();
        public bool IsReadOnly => false;
        public void Add(Principal item) => throw new PlatformNotSupportedException();
        public void Clear() => throw new PlatformNotSupportedException();
        public bool Contains(Principal item) => throw new PlatformNotSupportedException();
        public void CopyTo(Principal[] array, int arrayIndex) => throw new PlatformNotSupportedException();
        public bool Remove(Principal item) => throw new PlatformNotSupportedException();
        public IEnumerator<Principal> GetEnumerator() => throw new PlatformNotSupportedException();
        Collections.IEnumerator Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
