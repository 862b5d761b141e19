/*
 * Builds a tree of nested marker classes under Local. Each class derives from k_ClassPath closed
 * over its own fully nested type, so every node is a separate generic instantiation of that base,
 * and static members of the base exist once per node. Only two members are declared here: the
 * k_LocalVersion constant and RegistrationVerify.Path.FilePath. Every other class is empty, so
 * anything it exposes is inherited from k_ClassPath. Callers name a node by its nested type, such
 * as Local.Settings.Log.Level, and the nesting groups nodes by area: application, client, content
 * management, settings, server, VNC and logging.
 */
using Dralevio.Common.CollectionsAndLinq;
using GarmeVan.Remote.Primitives.AutoRegistration;
using System;

namespace Dralevio.Longinus.Common.Blackboard
{
	/// <summary>
	/// Root of the tree. When you add a node, nest a class and pass that same class as its type
	/// argument. If you copy a sibling's argument, two classes share one closed base type and so
	/// share whatever static state k_ClassPath keeps per type.
	/// </summary>
	public class Local : k_ClassPath<Local>
	{
		// Suffix of the key holding a synchronised board's local version (007 BlackboardSyncCommand).
		public const string k_LocalVersion = ".LocalVersion";

		public class RegistrationVerify : k_ClassPath<Local.RegistrationVerify>
		{
			public class Path : k_ClassPath<Local.RegistrationVerify.Path>
			{
				/// <summary>
				/// Because the field is static readonly, the concatenation of FP with the literal
				/// "FilePath" (produced by nameof) runs once, when Path is type-initialised.
				/// Renaming the field also changes that literal.
				/// </summary>
				public static readonly string FilePath = FP + nameof(FilePath);
			}
		}

		/// <summary>
		/// Groups three nodes about running applications. None of them declares members.
		/// </summary>
		public class Application : k_ClassPath<Local.Application>
		{
			public class RunningApps : k_ClassPath<Local.Application.RunningApps>
			{

			}

			public class RunningTimeStamp : k_ClassPath<Local.Application.RunningTimeStamp>
			{

			}
			
			public class SelfServicedRunningApp : k_ClassPath<Local.Application.SelfServicedRunningApp>
			{

			}
		}
		public class Client : k_ClassPath<Local.Client>
		{
			public class SessionEvents : k_ClassPath<Local.Client.SessionEvents>
			{

			}
			public class MaintenanceModeIsOn : k_ClassPath<Local.Client.MaintenanceModeIsOn>
			{

			}

			/// <summary>
			/// Four leaf nodes with no members of their own.
			/// </summary>
			public class Geolocation : k_ClassPath<Local.Client.Geolocation>
			{
				public class ProtectionDelta : k_ClassPath<Local.Client.Geolocation.ProtectionDelta>
				{

				}

				public class UpdateLastPosition : k_ClassPath<Local.Client.Geolocation.UpdateLastPosition>
				{

				}

				/// <summary>
				/// Local.Client.Geolocation.Logging and Local.Client.PnPWatcher.Logging share a
				/// simple name but are distinct types, so each one closes k_ClassPath differently.
				/// Qualify the path when you refer to either.
				/// </summary>
				public class Logging : k_ClassPath<Local.Client.Geolocation.Logging>
				{

				}
				
				/// <summary>
				/// The unit in seconds is carried only by the name. The class holds no value and
				/// does no conversion.
				/// </summary>
				public class UpdateIntervalInSeconds : k_ClassPath<Local.Client.Geolocation.UpdateIntervalInSeconds>
				{

				}
			}

			public class PnPWatcher : k_ClassPath<Local.Client.PnPWatcher>
			{
				public class Logging : k_ClassPath<Local.Client.PnPWatcher.Logging>
				{

				}
				
				public class IncludedDevices : k_ClassPath<Local.Client.PnPWatcher.IncludedDevices>
				{

				}
				
				public class ExcludedDevices : k_ClassPath<Local.Client.PnPWatcher.ExcludedDevices>
				{

				}
			}
		}

		public class ContentManagement : k_ClassPath<Local.ContentManagement>
		{
			public class FileSync : k_ClassPath<Local.ContentManagement.FileSync>
			{

			}
			
			public class SyncLog : k_ClassPath<Local.ContentManagement.SyncLog>
			{

			}

			public class JobsAreExecutedAfterSynchronisation : k_ClassPath<Local.ContentManagement.JobsAreExecutedAfterSynchronisation>
			{

			}
		}
		
		public class TorrentManager : k_ClassPath<Local.TorrentManager>
		{
			public class Torrents : k_ClassPath<Local.TorrentManager.Torrents>
			{

			}
		}

		/// <summary>
		/// A leaf directly under Local with no children.
		/// </summary>
		public class MachineTags : k_ClassPath<Local.MachineTags>
		{
		}
		
		public class MachineInfo : k_ClassPath<Local.MachineInfo>
		{
			public class Id : k_ClassPath<Local.MachineInfo.Id>
			{

			}
		}
		public class RemoteClient : k_ClassPath<Local.RemoteClient>
		{
			public class OutgoingJobs : k_ClassPath<Local.RemoteClient.OutgoingJobs>
			{

			}
			
			public class IncomingJobs : k_ClassPath<Local.RemoteClient.IncomingJobs>
			{

			}
		}

		/// <summary>
		/// The largest branch. Its subtrees reach up to six levels deep, for example
		/// Local.Settings.Machines.InsertInFolder.Config.Text.
		/// </summary>
		public class Settings : k_ClassPath<Local.Settings>
		{
			public class Log : k_ClassPath<Local.Settings.Log>
			{
				public class Level : k_ClassPath<Local.Settings.Log.Level>
				{

				}

				public class IgnoredFacilities : k_ClassPath<Local.Settings.Log.IgnoredFacilities>
				{

				}

				public class AdditionFacilityFilterForViewer : k_ClassPath<Local.Settings.Log.AdditionFacilityFilterForViewer>
				{

				}
			}

			public class SynchronizeClientTime : k_ClassPath<Local.Settings.SynchronizeClientTime>
			{

			}
			
			public class EnforceTwoFactorAuthentication : k_ClassPath<Local.Settings.EnforceTwoFactorAuthentication>
			{

			}

			public class TriggersPerfDataOverride : k_ClassPath<Local.Settings.TriggersPerfDataOverride>
			{

			}
			
			public class WriteSupportInfoInClientBlackboard : k_ClassPath<Local.Settings.WriteSupportInfoInClientBlackboard>
			{

			}
			
			public class ActivateJobGrouping : k_ClassPath<Local.Settings.ActivateJobGrouping>
			{

			}
			
			/// <summary>
			/// As with the other names ending in InMin, InMonths or Sec, the unit appears only in
			/// the class name.
			/// </summary>
			public class JobsRequiringUserIdleTimeoutInMin : k_ClassPath<Local.Settings.JobsRequiringUserIdleTimeoutInMin>
			{

			}

			public class Machines : k_ClassPath<Local.Settings.Machines>
			{
				public class InsertInFolder : k_ClassPath<Local.Settings.Machines.InsertInFolder>
				{
					public class Enabled : k_ClassPath<Local.Settings.Machines.InsertInFolder.Enabled>
					{

					}

					public class GarderenFormat : k_ClassPath<Local.Settings.Machines.InsertInFolder.GarderenFormat>
					{

					}

					/// <summary>
					/// Config is a node in its own right, and it also parents the Text and
					/// ParsedInfo leaves.
					/// </summary>
					public class Config : k_ClassPath<Local.Settings.Machines.InsertInFolder.Config>
					{
						public class Text : k_ClassPath<Local.Settings.Machines.InsertInFolder.Config.Text>
						{

						}

						public class ParsedInfo : k_ClassPath<Local.Settings.Machines.InsertInFolder.Config.ParsedInfo>
						{

						}
					}
				}
				
				public class MaxLogFileTermStorageInMonths : k_ClassPath<Local.Settings.Machines.MaxLogFileTermStorageInMonths>
				{

				}
			}

			public class HideAbnormalProgramTerminationMessage : k_ClassPath<Local.Settings.HideAbnormalProgramTerminationMessage>
			{

			}

			public class UseHttpDownload : k_ClassPath<Local.Settings.UseHttpDownload>
			{

			}

			/// <summary>
			/// FileSyncDownloadFromSec and FileSyncDownloadToSec sit directly under Settings. The
			/// similarly named DownloadFromSec and DownloadToSec under WebDav are separate types,
			/// so changing one pair does not affect the other.
			/// </summary>
			public class FileSyncDownloadFromSec : k_ClassPath<Local.Settings.FileSyncDownloadFromSec>
			{

			}

			public class FileSyncDownloadToSec : k_ClassPath<Local.Settings.FileSyncDownloadToSec>
			{

			}

			public class MasterPasswords : k_ClassPath<Local.Settings.MasterPasswords>
			{

			}
			public class WebDav : k_ClassPath<Local.Settings.WebDav>
			{
			    public class DownloadFromSec : k_ClassPath<Local.Settings.WebDav.DownloadFromSec>
			    {

			    }

			    public class DownloadToSec : k_ClassPath<Local.Settings.WebDav.DownloadToSec>
			    {

			    }
			}
			

			public class WellKnownFilters : k_ClassPath<Local.Settings.WellKnownFilters>
			{
				
			}
		}

		public class AlertSystem : k_ClassPath<Local.AlertSystem>
		{
			public class TimeOutAutoEntries : k_ClassPath<Local.AlertSystem.TimeOutAutoEntries>
			{

			}
		}

		public class SearchFilter : k_ClassPath<Local.SearchFilter>
		{

		}

		/// <summary>
		/// Five leaf nodes under Server, plus TestTeam with one child.
		/// </summary>
		public class Server : k_ClassPath<Local.Server>
		{
			public class Address : k_ClassPath<Local.Server.Address>
			{

			}
			
			public class Activated : k_ClassPath<Local.Server.Activated>
			{

			}
			
			public class LSV : k_ClassPath<Local.Server.LSV>
			{

			}
			
			public class PingTime : k_ClassPath<Local.Server.PingTime>
			{

			}
			
			public class Version : k_ClassPath<Local.Server.Version>
			{

			}

			public class TestTeam : k_ClassPath<Local.Server.TestTeam>
			{
				public class TemplateUserId : k_ClassPath<Local.Server.TestTeam.TemplateUserId>
				{
				}
			}
		}

        /// <summary>
        /// Each of Repeater and Unwebsockify holds one port leaf.
        /// </summary>
        public class VNC : k_ClassPath<Local.VNC>
		{
			public class Repeater : k_ClassPath<Local.VNC.Repeater>
			{
                public class ServerPort : k_ClassPath<Local.VNC.Repeater.ServerPort>
				{

				}
			}
			
			public class Unwebsockify : k_ClassPath<Local.VNC.Unwebsockify>
			{
                public class TcpListenerPort : k_ClassPath<Local.VNC.Unwebsockify.TcpListenerPort>
				{

				}
			}
		}
		

		/// <summary>
		/// A leaf directly under Local with no children.
		/// </summary>
		public class TeamAppRoot : k_ClassPath<Local.TeamAppRoot>
		{
		}

		/// <summary>
		/// Local.Log is a different type from Local.Settings.Log, even though both are named Log.
		/// </summary>
		public class Log : k_ClassPath<Local.Log>
		{
		    public class SettingsJSON : k_ClassPath<Local.Log.SettingsJSON>
		    {

		    }
		}
    }
}
