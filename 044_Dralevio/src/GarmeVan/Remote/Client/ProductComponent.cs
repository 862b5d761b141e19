using System;

using Microsoft.Win32;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Longinus.Client;

namespace GarmeVan.Remote.Client
{ 
    [ComponentConfigurationType(typeof(ProductSettings))]
    public class ProductComponent : IComponent
    {
        private ProductSettings m_settings;
        private IProductEnvironmentDescription m_env;
        private IServiceLocator m_sl;

        public ProductComponent()
        {
        }

        void IComponent.Initialize(IServiceLocator sl, object arguments)
        {
            m_sl = sl;
            m_settings = (ProductSettings)arguments;

            if (m_settings != null) 
            { 
                if (m_settings.Environment != null || m_settings.ProductInfo != null) 
                { 

                    if (m_settings.Environment == null) 
                        m_settings.Environment = new EnvironmentSettings();
                    else if (m_settings.ProductInfo == null) 
                        m_settings.ProductInfo = new ProductInfoSettings();

                    var envSettings = m_settings.Environment;
                    var prodInfo = m_settings.ProductInfo;

                    this.m_env = new ProductEnvironmentDescription(
                        WindowsOperatingSystem.GetForCurrentSystem(),
                        prodInfo.CompanyName,
                        prodInfo.Name,
                        prodInfo.Version,
                        envSettings.ProductDirectory,
                        envSettings.ProductConfigDirectory,
                        envSettings.ProductMainConfigFilePath,
                        envSettings.ProductLocalConfigFilePath,
                        envSettings.ProductLicenseDirectory,
                        null);
                
                    m_sl.TryRegister<IEnvironmentDescription>(m_env);
                    m_sl.TryRegister<IProductEnvironmentDescription>(m_env);
                }
            }
        }

        object IServiceLocator.FindService(Type type)
        {
            if (type == typeof(IEnvironmentDescription) || type == typeof(IProductEnvironmentDescription))
                return m_env;
            else if (type == typeof(ProductSettings))
                return m_settings;

            return null;
        }

        public void Dispose()
        {
            if (m_sl != null && m_env != null)
            {
                m_sl.TryUnregister<IEnvironmentDescription>(m_env);
                m_sl.TryUnregister<IProductEnvironmentDescription>(m_env);
            }
            m_sl = null;
            m_env = null;
        }
    }
}
