/*
 * Holds one user's allowed application names, allowed URL filters and a flag for allowing
 * unfiltered URLs. Both lists are guarded by a single lock. The getters return array copies, so
 * callers get a fixed snapshot and cannot change the lists. Adding first removes an equal entry,
 * so each value is stored at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Users;

namespace GarmeVan.Modules.Users
{
    public class UserRights : IUserRights, IRPCInstance
    {
        private readonly List<string> _allowedApplications = new List<string>();
        private readonly List<UrlFilter> _allowedUrls = new List<UrlFilter>();
        private bool _allowUnfilteredUrls;
        
        private readonly object _lockObj = new object();

        public string[] AllowedApplications
        {
            get
            {
                lock (_lockObj)
                {
                    return _allowedApplications.ToArray();
                }
            }
        }

        public void AddAllowedApplication(string applicationName)
        {
            lock (_lockObj)
            {
                // The lock can be taken again by the same thread, so this nested call does not
                // deadlock. Removing first means re-adding an existing name moves it to the end
                // instead of making a duplicate.
                RemoveAllowedApplication(applicationName);
                _allowedApplications.Add(applicationName);
            }
        }

        public void RemoveAllowedApplication(string applicationName)
        {
            lock (_lockObj)
            {
                _allowedApplications.Remove(applicationName);
            }
        }

        public UrlFilter[] AllowedUrlFilters
        {
            get
            {
                lock (_lockObj)
                {
                    return _allowedUrls.ToArray();
                }
            }
        }

        /// <summary>
        /// This flag is read and written without taking _lockObj.
        /// </summary>
        public bool AllowUnfilteredUrls
        {
            get
            {
                return _allowUnfilteredUrls;
            }
            set
            {
                _allowUnfilteredUrls = value;
            }
        }

        public void AddAllowedUrlFilter(UrlFilter filter)
        {
            lock (_lockObj)
            {
                RemoveAllowedUrlFilter(filter);
                _allowedUrls.Add(filter);
            }
        }

        public void RemoveAllowedUrlFilter(UrlFilter filter)
        {
            lock (_lockObj)
            {
                // Matches by Equals. When nothing matches, FirstOrDefault gives the default value
                // and Remove is called with that.
                _allowedUrls.Remove(_allowedUrls.FirstOrDefault(x => x.Equals(filter)));
            }
        }
    }
}
