using System;
using System.Diagnostics;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Longinus.Client.PerformanceSystem.Wlan;
using Dralevio.Common;

namespace GarmeVan.Remote.Client
{
    public class PerformanceCounterHelper : IPerformanceCounterHelper
    {
        private static WlanClient? wlanClient;

        private static WlanClient GetWLANClient()
        {
            if (wlanClient != null)
                return wlanClient;

            try
            {
                SetWLANClient(WlanClient.GetInstance());
                return wlanClient;
            }
            catch (Exception ex)
            {
                throw new Exception("PerformanceCounterHelper.GetWLANClient error:" + ex.Message);
            }
        }

        private static void SetWLANClient(WlanClient value)
        {
            wlanClient = value;
        }

        void IPerformanceCounterHelper.CloseSharedResources()
        {
            PerformanceCounter.CloseSharedResources();
        }

        k_CounterBase IPerformanceCounterHelper.CreateCounter(long refValue, ICounterDefinition counterDef)
        {
            if (counterDef.CategoryName == k_BaseDefinitions.CategoryNameD3D9)
                return new SensorCounter(refValue, counterDef);
            else if (
                ( counterDef.CategoryName.EqualsCI(k_BaseDefinitions.CategoryNameWLAN) && counterDef.CounterName.EqualsCI(k_BaseDefinitions.CounterNameWLANSignalQuality) && counterDef.InstanceName.EqualsCI(
                        k_BaseDefinitions.InstanceNameWLANStats)) 
                )
                return new WlanSignalCounter(GetWLANClient(), refValue, counterDef);
            else if (
                (counterDef.CategoryName.EqualsCI(k_BaseDefinitions.CategoryNameWLAN) && counterDef.CounterName.EqualsCI(k_BaseDefinitions.CounterNameWLANSignalStrength) && counterDef.InstanceName.EqualsCI(
                        k_BaseDefinitions.InstanceNameWLANStats)))
                return new WlanConnectionCounter(GetWLANClient(), refValue, counterDef);

            else if (
                (counterDef.CategoryName.EqualsCI(k_BaseDefinitions.CategoryNameTCPIPv4) && counterDef.CounterName.EqualsCI(k_BaseDefinitions.CounterNameTCPEstablishedConnections)))
                return new BatteryLifeCounter(refValue, counterDef);
            else if (
                (counterDef.CategoryName.EqualsCI(k_BaseDefinitions.CategoryNameTCPIPv6) && counterDef.CounterName.EqualsCI(k_BaseDefinitions.CounterNameTCPEstablishedConnections)))
                return new BatteryCounter(refValue, counterDef);
            else
                return new InterfaceCounterSet(refValue, counterDef);
        }


        ICounterDefinition[] IPerformanceCounterHelper.ExpandCounterDefinition(ICounterDefinition counterDef)
        {
            Microsoft.Requires.NotNull(counterDef, nameof(counterDef));
            /// Preprocess useful performance counter instances
            if (!PerformanceCounterCategory.Exists(counterDef.CategoryName))
                return Array.Empty<ICounterDefinition>();

            var category = new PerformanceCounterCategory(counterDef.CategoryName);
            if (category.CategoryType != PerformanceCounterCategoryType.MultiInstance)
            {
                var counter = new k_CounterDefinition(counterDef.CategoryName, counterDef.CounterName, String.Empty, counterDef.QueryInterval);
                return new ICounterDefinition[] { counter };
            }

            return new ICounterDefinition[] { counterDef };
        }
    }
}
