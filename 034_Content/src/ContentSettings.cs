/*
 * Holds the settings for a content connection as six settable values exposed through
 * IConfiguration, and gives them value equality so instances with the same values compare equal
 * and hash alike.
 */
using System;

internal sealed class ContentSettings : GarmeVan.Content.IConfiguration
{
	private string remoteUrl;
	private string contentFilesFolder;
	private string machineGuid;
	private string machineToken;
	private string teamAppRoot;
	private bool validateServerCertificate;
	public string RemoteUrl { get { return this.remoteUrl; } set { this.remoteUrl = value; } }
	public string ContentFilesFolder { get { return this.contentFilesFolder; } set { this.contentFilesFolder = value; } }

	public string MachineGuid { get { return this.machineGuid; } set { this.machineGuid = value; } }

	public string MachineToken { get { return this.machineToken; } set { this.machineToken = value; } }

	public string TeamAppRoot { get { return this.teamAppRoot; } set { this.teamAppRoot = value; } }

	public bool ValidateServerCertificate { get { return this.validateServerCertificate; } set { this.validateServerCertificate = value; } }

	public override bool Equals(Object obj)
	{
		// Compares all six properties, with strings compared by ordinal ==, so two nulls match;
		// null or any other type yields false.
		return obj is ContentSettings && this.RemoteUrl == ((ContentSettings)obj).RemoteUrl && this.ContentFilesFolder == ((ContentSettings)obj).ContentFilesFolder && this.MachineGuid == ((ContentSettings)obj).MachineGuid && this.MachineToken == ((ContentSettings)obj).MachineToken && this.TeamAppRoot == ((ContentSettings)obj).TeamAppRoot && this.ValidateServerCertificate == ((ContentSettings)obj).ValidateServerCertificate;
	}
	public override int GetHashCode()
	{
		// Starts at 91 and multiplies by 7 before adding each property's hash, with null strings
		// adding 0; all null and false gives 91*7^5 = 1529437. Changing any property changes the
		// hash, so keep an instance unchanged while it is a dictionary key.
		return (((((91 + (this.RemoteUrl == null ? 0 : this.RemoteUrl.GetHashCode())) * 7 + (this.ContentFilesFolder == null ? 0 : this.ContentFilesFolder.GetHashCode())) * 7 + (this.MachineGuid == null ? 0 : this.MachineGuid.GetHashCode())) * 7 + (this.MachineToken == null ? 0 : this.MachineToken.GetHashCode())) * 7 + (this.TeamAppRoot == null ? 0 : this.TeamAppRoot.GetHashCode())) * 7 + this.ValidateServerCertificate.GetHashCode();
	}
}
