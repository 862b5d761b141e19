/*
 * Lets the user pick a default printer in a dialog whose result is the chosen printer's name.
 * GatherPrintersAsync runs a WMI query for Win32_Printer on a worker thread and reads each
 * printer's security descriptor to decide whether any of the given user's security identifiers is
 * granted access, producing raw entries. The constructor wraps those raw entries into
 * PrinterInformation items and marks the one whose name equals the current default. Save completes
 * the dialog with the name of the first item flagged as default, or null when none is, and Cancel
 * completes with null.
 */
using DryIoc;
using GarmeVan.Common.User;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Startup.Ui.ViewModels.Windows;
using GarmeVan.WPF.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace GarmeVan.Startup.Ui.ViewModels.Dialogs
{
    public sealed class DefaultPrinterViewModel : DialogBaseViewModel<string>
    {
        private readonly ApplicationViewModel application;

        private readonly IContainer container;

        private readonly PrinterInformation[] printers;

        private SimpleCommand cancelCommand, saveCommand;

        public DefaultPrinterViewModel(RawPrinterInformation[] rawPrinters, string defaultPrinter, ApplicationViewModel application, IContainer container = null,
            IEnvironment environment = null, ILocalization localization = null, ILogger logger = null, GetStringOptions stringOptions = null)
            : base(null, environment, localization, logger, stringOptions)
        {
            this.application = application;
            this.container = container;
            // Matching is exact string equality on Name, so several raw entries sharing the
            // default's name would all be marked as default.
            printers = rawPrinters.Select(p => new PrinterInformation(p, p.Name == defaultPrinter, this, environment, localization, stringOptions)).ToArray();
        }

        protected override string GetIconFileName() => "_DefaultPrinterDialog";

        public PrinterInformation[] Printers
        {
            get
            {
                return printers;
            }
        }

        public override string Title
        {
            get { return GetString("_DefaultPrinterDialog_Title"); }
        }

        public string CancelButtonString
        {
            get { return GetString("_DefaultPrinterDialog_Cancel"); }
        }

        public string SaveButtonString
        {
            get { return GetString("_DefaultPrinterDialog_Save"); }
        }

        public string PrinterNameString
        {
            get { return GetString("_DefaultPrinterDialog_Name"); }
        }

        public string IsDefaultPrinterString
        {
            get { return GetString("_DefaultPrinterDialog_IsDefaultPrinter"); }
        }

        public SimpleCommand CancelCommand
        {
            get
            {
                // The command is created on first read and cached, so bindings receive the same
                // instance each time.
                return cancelCommand ?? (cancelCommand = new SimpleCommand(p => CancelExecuted(p)));
            }
        }

        public SimpleCommand SaveCommand
        {
            get
            {
                return saveCommand ?? (saveCommand = new SimpleCommand(p =>
                {
                    // Only the first flagged item counts, so if several are flagged the earliest
                    // in array order wins. With none flagged the dialog completes with null, just
                    // as Cancel does.
                    var defaultPrinter = Printers.FirstOrDefault(printer => printer.IsDefault);
                    CompleteWith(defaultPrinter?.Name);
                }));
            }
        }

        public static Task<RawPrinterInformation[]> GatherPrintersAsync(UserInfo userInfo)
        {
            return Task.Run(() =>
            {
                // The user's identifiers are gathered once, before the query, and reused for every
                // printer's access list.
                var userSids = FileAccessHelper.GetUserSecurityIdentifiers(userInfo);

                // http://msdn.microsoft.com/en-us/library/windows/desktop/aa394363(v=vs.85).aspx
                using (var printQuery = new ManagementObjectSearcher("SELECT * FROM Win32_Printer"))
                using (var printerCollection = printQuery.Get())
                {
                var managementObjects = printerCollection.OfType<ManagementObject>();

                var printerInfos = new List<RawPrinterInformation>();

                foreach (var printer in managementObjects)
                {
                    // Each ManagementObject is disposed at the end of its own iteration, including
                    // when a continue skips ahead.
                    using (printer)
                    {
                    var name = (string)printer["Name"];

                    var mayAvailableForAutoStartUser = false;

                    // http://msdn.microsoft.com/en-us/library/windows/desktop/aa390815(v=vs.85).aspx
                    var securityInParameters = printer.GetMethodParameters("GetSecurityDescriptor");

                    // http://msdn.microsoft.com/en-us/library/windows/desktop/aa390814(v=vs.85).aspx
                    var result = printer.InvokeMethod("GetSecurityDescriptor", securityInParameters, null);

                    // A null result drops the printer from the list entirely, whereas a nonzero
                    // ReturnValue below still lists it, with availability false.
                    if (result == null)
                    {
                        continue;
                    }

                    if ((uint)result["ReturnValue"] != 0)
                    {
                        printerInfos.Add(new RawPrinterInformation(name, mayAvailableForAutoStartUser));
                        continue;
                    }

                    var securityDescriptor = (ManagementBaseObject)result["Descriptor"];

                    // A missing descriptor also drops the printer from the list rather than
                    // listing it as unavailable.
                    if (securityDescriptor == null)
                    {
                        continue;
                    }

                    // When the bit with value 4 in ControlFlags is clear, the access list is not
                    // examined and the printer is listed with availability false.
                    if (((uint)securityDescriptor["ControlFlags"] & 4) != 4)
                    {
                        printerInfos.Add(new RawPrinterInformation(name, mayAvailableForAutoStartUser));
                        continue;
                    }

                    var access = (ManagementBaseObject[])securityDescriptor["DACL"];

                    // Entries are processed in array order, and each matching allow or deny
                    // overwrites the flag, so the last matching entry decides. For example, a user
                    // whose identifiers match an allow entry followed by a deny entry gets false,
                    // while deny followed by allow gives true. Entries for other identifiers, and
                    // types other than 0 and 1, leave the flag unchanged.
                    for (var i = 0; i < access.Length; i++)
                    {
                        var trustee = (ManagementBaseObject)access[i]["Trustee"];
                        if (trustee == null)
                        {
                            continue;
                        }

                        // The trustee's SID bytes are parsed from offset 0 so they can be compared
                        // with the user's identifiers.
                        var sid = new System.Security.Principal.SecurityIdentifier((byte[])trustee["SID"], 0);

                        if (!userSids.Contains(sid))
                        {
                            continue;
                        }

                        var aceType = (uint)access[i]["AceType"];
                        var isAllow = aceType == 0;
                        var isDeny = aceType == 1;

                        if (isAllow)
                        {
                            mayAvailableForAutoStartUser = true;
                            continue;
                        }

                        if (isDeny)
                        {
                            mayAvailableForAutoStartUser = false;
                        }
                    }

                    printerInfos.Add(new RawPrinterInformation(name, mayAvailableForAutoStartUser));
                    }
                }

                return printerInfos.ToArray();
                }
            });
        }

        private void CancelExecuted(object parameter)
        {
            // Null signals that no printer was chosen, the same result Save gives when nothing is
            // flagged.
            CompleteWith(null);
        }
    }
}
