/*
 * Creates certificate-error stores through the DryIoc container and keeps every store it hands out
 * in a list guarded by one lock. Clear and Dispose then dispose all of those stores together and
 * forget them.
 */
using System.Collections.Generic;
using DryIoc;
using GarmeVan.Modules.Contracts.Browsers;

namespace GarmeVan.Modules.Browsers
{
    public class CertificateErrors : ICertificateErrors
	{
        private readonly IContainer Container;
        private readonly object _certificateErrorsStoresLock = new object();
        private readonly List<CertificateErrorsStore> _certificateErrorsStores = new List<CertificateErrorsStore>();

		public CertificateErrors(IContainer container)
		{
            Container = container;
		}

		public ICertificateErrorsStore CreateStore()
		{
            lock (_certificateErrorsStoresLock)
            {
                var store = Container.New<CertificateErrorsStore>();
                _certificateErrorsStores.Add(store);
                return store;
            }
		}

		public void Clear()
		{
            lock (_certificateErrorsStoresLock)
            {
                foreach (var store in _certificateErrorsStores)
                {
                    store.Dispose();
                }

                // The list is emptied after disposing, so a later Clear or Dispose does not
                // dispose the same stores twice.
                _certificateErrorsStores.Clear();
            }
		}

		public void Dispose()
		{
            Clear();
		}
	}
}
