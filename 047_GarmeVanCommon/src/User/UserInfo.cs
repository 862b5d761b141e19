using System;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using Newtonsoft.Json;

namespace GarmeVan.Common.User
{
    public class UserInfo
    {
        public UserInfo(string userName, string domain, bool useCurrentDomainOnNullDomain = false)
        {
            UserName = userName;
            var isNull = string.IsNullOrEmpty(domain);
            var isDot = (domain == ".");
            var isMachineName = string.Equals(domain, Environment.MachineName, StringComparison.InvariantCultureIgnoreCase);
            var isLocalMachine = (isNull || isDot || isMachineName);

            // Only an empty or null domain picks up the current user's domain; "." or the machine
            // name still becomes null even with the flag set.
            if (isNull && useCurrentDomainOnNullDomain)
            {
                Domain = Environment.UserDomainName;
            }
            else if (isLocalMachine)
            {
                // Null marks the local machine, so IsLocalMachineDomain and IdentityReference fall
                // back to the machine name.
                Domain = null;
            }
            else
            {
                Domain = domain;
            }
        }

        [JsonProperty(Required = Required.Always)]
        public string UserName { get; private set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Domain { get; private set; }

        [JsonIgnore]
        public string UserPrincipalName => IsLocalMachineDomain ? UserName : UserName + "@" + Domain;

        [JsonIgnore]
        public string DownLevelLogonName => IsLocalMachineDomain ? Environment.MachineName + @"\" + UserName : Domain + @"\" + UserName;

        [JsonIgnore]
        public bool IsLocalMachineDomain
        {
            get
            {
                if (string.IsNullOrEmpty(Domain)) return true;
                if (Domain == ".") return true;
                return string.Equals(Domain, Environment.MachineName, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        [JsonIgnore]
        public bool IsSystemDomain
        {
            get
            {
                if (string.Equals(Domain, "NT AUTHORITY", StringComparison.InvariantCultureIgnoreCase)) return true;
                if (string.Equals(Domain, "BUILTIN", StringComparison.InvariantCultureIgnoreCase)) return true;
                return string.Equals(Domain, "LOCAL", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        [JsonIgnore]
        public IdentityReference IdentityReference
        {
            get
            {
                if (string.IsNullOrEmpty(Domain)) return new NTAccount(Environment.MachineName, UserName);
                return new NTAccount(Domain, UserName);
            }
        }

        public override string ToString()
        {
            var containsDomain = Domain?.Contains(".") ?? false;
            if (containsDomain)
            {
                if (Domain.Length > 0)
                    return UserPrincipalName;
            }

            return DownLevelLogonName;
        }

        public bool IsSameUser(UserInfo other)
        {
            if (other == null) return false;

            // A null domain counts as the machine name, so local accounts match case-insensitively
            // against an explicit machine-name domain.
            var domain = Domain?.ToLowerInvariant() ?? Environment.MachineName.ToLowerInvariant();
            var otherDomain = other.Domain?.ToLowerInvariant() ?? Environment.MachineName.ToLowerInvariant();

            if (domain == otherDomain)
                return string.Equals(other.UserName, UserName, StringComparison.InvariantCultureIgnoreCase);

            return false;
        }

        public PrincipalContext GetPrincipalContext()
        {
            // The returned context is the caller's to dispose; system domains are looked up on the
            // local machine.
            if (IsLocalMachineDomain || IsSystemDomain)
                return new PrincipalContext(ContextType.Machine);

            return new PrincipalContext(ContextType.Domain, Domain);
        }

        public UserPrincipal GetUserPrincipal(PrincipalContext context)
        {
            return UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, UserName);
        }
        

        public static UserInfo Parse(string input, bool useCurrentDomainOnNullDomain = false)
        {
            string domain = null;
            string user = input;

            // A backslash is checked first, so "a\b@c" parses as domain "a" and user "b@c". More
            // than one separator of the chosen kind throws ArgumentException.
            if (input.Contains(@"\"))
            {
                var split = input.Split('\\');
                if (split.Length != 2)
                    throw new ArgumentException("Could not parse input", nameof(user));

                domain = split[0];
                user = split[1];
            }
            else if (input.Contains("@"))
            {
                var split = input.Split('@');
                if (split.Length != 2)
                    throw new ArgumentException("Could not parse input", nameof(user));

                user = split[0];
                domain = split[1];
            }

            return new UserInfo(user, domain, useCurrentDomainOnNullDomain);
        }

        /// <summary>
        /// Parses the running process's identity without the current-domain fallback.
        /// </summary>
        public static UserInfo CurrentUser => Parse(WindowsIdentity.GetCurrent().Name);

        public static UserInfo FromIdentityReference(IdentityReference identityReference)
        {
            return Parse(identityReference.Translate(typeof(NTAccount)).Value);
        }
    }
}
