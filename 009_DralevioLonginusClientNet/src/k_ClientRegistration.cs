namespace Dralevio.Longinus.Client.Net
{
    using System;
    using System.IO;
    using System.Text.Json;
    using Dralevio.Collections.SpecializedT;
    using Dralevio.Common.Tools;
    using Dralevio.Longinus.Common.Blackboard;

    /// <summary>
    /// The client's registration on the server, kept (machine-protected) in a file; the master password the server hands
    /// out goes onto the blackboard (CtS.Security.MasterPassword), where the kiosk reads it.
    /// </summary>
    public class k_ClientRegistration : IClientRegistration, IClientAutoRegistrationStatus
    {
        private sealed class Stored
        {
            public string ServerHostOrIpAddress { get; set; }
            public int ServerPort { get; set; }
            public bool ValidateServerCertificate { get; set; }
            public int MachineId { get; set; }
            public string MachineName { get; set; }
            public Guid? Guid { get; set; }
            public byte[] RegistrationToken { get; set; }
            public string TeamName { get; set; }
            public string TeamAppRoot { get; set; }
            public string WebServicesHostOrIpAddress { get; set; }
            public int WebServicesPort { get; set; }
            public byte[] SPuk { get; set; }
        }

        private readonly object syncRoot = new object();
        private readonly string filePath;
        private readonly IBlackboardManager blackboard;
        private ServerInfo info;
        private byte[] sPuk;

        public k_ClientRegistration(string filePath, IBlackboardManager blackboard)
        {
            this.filePath = filePath;
            this.blackboard = blackboard;
            if (File.Exists(filePath))
            {
                var stored = JsonSerializer.Deserialize<Stored>(ProtectedDataHelper.Unprotect(File.ReadAllBytes(filePath)));
                this.sPuk = stored.SPuk;
                if (stored.Guid != null)
                    this.info = new ServerInfo(stored.ServerHostOrIpAddress, stored.ServerPort, stored.ValidateServerCertificate, stored.MachineId,
                        stored.MachineName, stored.Guid, stored.RegistrationToken, stored.TeamName ?? string.Empty, stored.TeamAppRoot,
                        stored.WebServicesHostOrIpAddress, stored.WebServicesPort);
            }
        }

        public event RegistrationChangedDelegate RegistrationChanged;

        public string HostOrIpAddress => this.info?.ServerHostOrIpAddress ?? string.Empty;

        public int Port => this.info?.ServerPort ?? -1;

        public bool ValidateServerCertificate => this.info?.ValidateServerCertificate ?? false;

        public byte[] SPuk => this.sPuk;

        public bool IsRegistered => this.info != null && this.info.Guid.HasValue && this.info.Guid.Value != Guid.Empty && this.info.RegistrationToken != null;

        public byte[] RegistrationToken => this.info?.RegistrationToken;

        public Guid? MachineGuid => this.info?.Guid;

        // Registration here is done on request (027 ClientRegistrationService), not from stored login data.
        public bool IsLoginDataAvailable => false;

        public bool IsRegistrationRunning => false;

        public int FailCount => 0;

        public bool TrySetSPuk(byte[] sPuk)
        {
            lock (this.syncRoot)
            {
                if (this.sPuk != null)
                    return false;
                this.sPuk = sPuk;
                this.Save();
                return true;
            }
        }

        public void SetMasterPassword(string value)
        {
            this.blackboard?.SetValue(k_ClassPath<CtS.Security.MasterPassword>.FN, value);
        }

        // Unregistered: empty data (no machine GUID, no token), which the local API reports and whose server settings it may change.
        public ServerInfo GetRegistrationData() => this.info ?? new ServerInfo(null, -1, false, 0, null, null, null, string.Empty, null, null, 0);

        public bool RemoveRegistrationData()
        {
            lock (this.syncRoot)
            {
                if (this.info == null && !File.Exists(this.filePath))
                    return false;
                this.info = null;
                this.sPuk = null;
                File.Delete(this.filePath);
            }
            this.RegistrationChanged?.Invoke(this, e_RegistrationChange.RegistrationRemoved);
            return true;
        }

        public void UpdateRegistrationData(ServerInfo data, bool justRegistered)
        {
            if (data == null)
            {
                this.RemoveRegistrationData();
                return;
            }
            lock (this.syncRoot)
            {
                this.info = data;
                this.Save();
            }
            if (data.MasterPassword != null)
                this.SetMasterPassword(data.MasterPassword);
            this.RegistrationChanged?.Invoke(this, justRegistered ? e_RegistrationChange.Registered : e_RegistrationChange.RegistrationChanged);
        }

        private void Save()
        {
            var stored = new Stored
            {
                ServerHostOrIpAddress = this.info?.ServerHostOrIpAddress, ServerPort = this.info?.ServerPort ?? -1,
                ValidateServerCertificate = this.info?.ValidateServerCertificate ?? false, MachineId = this.info?.MachineId ?? 0,
                MachineName = this.info?.MachineName, Guid = this.info?.Guid, RegistrationToken = this.info?.RegistrationToken,
                TeamName = this.info?.TeamName, TeamAppRoot = this.info?.TeamAppRoot,
                WebServicesHostOrIpAddress = this.info?.WebServicesHostOrIpAddress, WebServicesPort = this.info?.WebServicesPort ?? -1,
                SPuk = this.sPuk
            };
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.filePath)));
            File.WriteAllBytes(this.filePath, ProtectedDataHelper.Protect(JsonSerializer.SerializeToUtf8Bytes(stored)));
        }
    }
}
