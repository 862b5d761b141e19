using System;
using System.Collections.Generic;
using System.Printing;
using System.Linq;
using System.Management;
using System.Xml;
using Microsoft.Win32;
using Dralevio.Common.Tools;
using Dralevio.Framework;


namespace GarmeVan.Remote.Client.Instrumentation
{
	public class WmiHelper : IWmiHelper
	{
		public WmiHelper()
        {
        }

        public IEnumerable<WmiInstanceData> ExecuteQuery(string scope, string queryString, int maxInstanceCount)
        {
			Microsoft.Requires.Range(maxInstanceCount > 0, "maxInstanceCount");

			using (var objectCollection = ExecuteManagementObjectQuery(scope, queryString))
				return BuildInstanceCollection(objectCollection, maxInstanceCount);
		}

		private static ManagementObjectCollection ExecuteManagementObjectQuery(string scope, string queryString)
		{
			using (var searcher = new ManagementObjectSearcher(scope, queryString))
			{
				searcher.Options.Timeout = TimeSpan.FromSeconds(30);
				return searcher.Get();
			}
		}

		private static List<WmiInstanceData> BuildInstanceCollection(ManagementObjectCollection objectCollection, int maxCount)
		{
			var instanceCollection = new List<WmiInstanceData>();

			foreach (ManagementObject managementObject in objectCollection)
			{
				if (maxCount-- == 0)
					break;

				var instanceData = new WmiInstanceData();
				instanceData.Name = managementObject.ClassPath.ToString();

				bool printerDataFetched = managementObject.ClassPath.ToString().Equals("Win32_Printer", StringComparison.OrdinalIgnoreCase);
				int printerStatus = 0;

				#region Fetch print queue state

				if (printerDataFetched)
				{
					string printQueueName = null;

					using (var printServer = new LocalPrintServer())
					{
						foreach (var property in managementObject.Properties)
						{
							if (property.Name.Equals("Name", StringComparison.OrdinalIgnoreCase) && !property.IsArray && property.Value != null)
							{
								printQueueName = property.Value.ToString();
								continue;
							}

							if (property.Name.Equals("WorkOffline", StringComparison.OrdinalIgnoreCase) && !property.IsArray && property.Value != null && !property.Value.ToString().Equals("False", StringComparison.Ordinal))
							{
								printerDataFetched = false;
								break;
							}
						}

						if (string.IsNullOrEmpty(printQueueName))
							printerDataFetched = false;

						if (printerDataFetched)
						{
							var printQueueCollection = printServer.GetPrintQueues();

							var currentQueue = printQueueCollection.FirstOrDefault(pq => pq.FullName.Equals(printQueueName, StringComparison.OrdinalIgnoreCase));

							if (currentQueue != null)
							{
								printerStatus = FetchPrinterStatus(printerStatus, currentQueue);
							}

							foreach (var pq in printQueueCollection)
								pq.SafeDispose(null);
						}
					}
				}

				#endregion

				long descVolumeSpace = 0;
				long freeVolumeSpace = 0;
				bool diskSpaceFetched = false;

				if (managementObject.ClassPath.ToString().Equals("Win32_Volume", StringComparison.OrdinalIgnoreCase))
				{
					try {
						diskSpaceFetched = FetchDiskSpaceData(managementObject, out descVolumeSpace, out freeVolumeSpace);
					}
					catch { }
				}

				foreach (var property in managementObject.Properties)
				{
					var propertyInstance = new WmiPropertyData();
					propertyInstance.Name = property.Name;
					if (!property.IsArray) {
						propertyInstance.Type = (int)property.Type;
						if (printerStatus != 0 && property.Name.Equals("PrinterStatus", StringComparison.OrdinalIgnoreCase))
						{
							propertyInstance.Value.Add(printerStatus.ToString());
						}
						else if (diskSpaceFetched && property.Name.Equals("FreeSpace", StringComparison.OrdinalIgnoreCase))
						{
							propertyInstance.Value.Add(XmlConvert.ToString(freeVolumeSpace));
						}
						else if (diskSpaceFetched && property.Name.Equals("Capacity", StringComparison.OrdinalIgnoreCase))
						{
							propertyInstance.Value.Add(XmlConvert.ToString(descVolumeSpace));
						}
						else {
							propertyInstance.Value.Add((property.Value ?? String.Empty).ToString());
						}
					} else {
						propertyInstance.Type = (int)property.Type | 8192;
						if (property.Value != null) {
							propertyInstance.Value.AddRange(((object[])property.Value).Select(o => o.ToString()));
						}
					}
					instanceData.Properties.Add(propertyInstance);
				}

				managementObject.Dispose();
				instanceCollection.Add(instanceData);
			}
			return instanceCollection;
		}

		private static int FetchPrinterStatus(int printerStatus, PrintQueue printQueue)
		{
			if (printQueue.IsOutOfPaper)
				printerStatus = 4;
			else if (printQueue.IsTonerLow)
				printerStatus = 5;
			else if (!printQueue.HasToner)
				printerStatus = 6;
			else if (printQueue.IsDoorOpened)
				printerStatus = 7;
			else if (printQueue.IsPaperJammed)
				printerStatus = 8;
			else if (printQueue.IsOffline)
				printerStatus = 9;
			else if (printQueue.IsInError)
				printerStatus = 10;
			else if (printQueue.IsOutputBinFull)
				printerStatus = 11;
			return printerStatus;
		}

		private static bool FetchDiskSpaceData(ManagementObject managementObject, out long descVolumeSpace, out long freeVolumeSpace)
		{
			descVolumeSpace = 0;
			freeVolumeSpace = 0;

			string fullPath = null;
			foreach (var prop in managementObject.Properties)
			{
				if (prop.Name.Equals("Caption", StringComparison.OrdinalIgnoreCase) && !prop.IsArray && prop.Value != null)
				{
					fullPath = prop.Value.ToString();
				}
				else if ((prop.Name.Equals("FreeSpace", StringComparison.OrdinalIgnoreCase) || prop.Name.Equals("Capacity", StringComparison.OrdinalIgnoreCase)) && !prop.IsArray && prop.Value != null && !string.IsNullOrEmpty(prop.Value.ToString()))
				{
					return false;
				}
			}

			if (string.IsNullOrEmpty(fullPath))
				return false;

			FileTools.GetDiskSpaces(fullPath, ref freeVolumeSpace, ref descVolumeSpace);
			return true;
		}

	}
}
