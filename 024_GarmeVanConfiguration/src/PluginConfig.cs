/*
 * Names a plugin and its type as strings and carries its settings as an untyped Object. Readers
 * must cast Configuration to whatever shape the plugin expects.
 */
using System;

namespace GarmeVan.Configuration
{
	public class PluginConfig
	{
		private Object configuration;
		private String name;
		private String type;

		public Object Configuration
		{
			get
			{
				return this.configuration;
			}
			set
			{
				this.configuration = value;
			}
		}
		public String Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		public String Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}
	}

}
