/*
 * Removes every certificate from the current user's personal store, including archived ones, and
 * returns how many were removed. The async method just runs the same work on the thread pool. A
 * certificate that cannot be removed is logged as a warning and skipped, so the count covers only
 * successful removals.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Modules.Contracts.Certificates;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

namespace GarmeVan.Modules.Certificates
{
    public class Certificates : ICertificates
    {
        private readonly ILogger logger;

        public Certificates(ILogger logger)
        {
            this.logger = logger;
        }

        public Task<int> ClearPersonalCertificatesAsync() 
        {
            return Task.Run(ClearPersonalCertificates);
        }

        public int ClearPersonalCertificates()
        {
            var removed = 0;

            using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                // ReadWrite is needed for Remove. IncludeArchived also brings archived
                // certificates into the enumeration so they are cleared too.
                store.Open(OpenFlags.ReadWrite | OpenFlags.IncludeArchived);
                
                foreach (var cert in store.Certificates)
                {
                    try
                    {
                        store.Remove(cert);
                        removed++;
                    }
                    catch (Exception ex)
                    {
                        logger.Warn($"Cannot remove certificate {cert.SubjectName.Name}: {ex}", null, LogType.EAbsMonitoringEvent);
                    }
                }

                store.Close();
            }

            // The total is logged even when it is zero.
            logger.Info($"{removed} Certificate(s) removed");

            return removed;
        }
    }
}
