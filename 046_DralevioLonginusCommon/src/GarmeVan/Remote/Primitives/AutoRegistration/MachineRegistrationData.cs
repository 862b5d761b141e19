/*
 * Holds the details for registering a machine: separate login data for registration and
 * unregistration, server connection settings, location, contact details and licensed
 * ClientProductFeatures. There is no validation. Every member starts at its default, so Port is 0
 * and LicensedFeatures is None.
 */
using Dralevio.Common;
using Dralevio.Common.CollectionsAndLinq;
using System;

namespace GarmeVan.Remote.Primitives.AutoRegistration
{
    public class MachineRegistrationData
    {
        public UserLoginData UserForRegistration;
        public UserLoginData UserForUnregistration;
        public String DisplayName { get; set; }
        public String FolderPath { get; set; }
        public String ServerName { get; set; }
        public Int32 Port { get; set; }
        public Boolean ValidateServerCertificate { get; set; }
        public PostalAddress Location { get; set; }
        public string Phone { get; set; }
        public Dralevio.Longinus.Common.ClientProductFeatures LicensedFeatures { get; set; }
        public String Notes { get; set; }

        public MachineRegistrationData()
        {
            
        }
    }
}
