/*
 * A single rule pairing a Block flag with a ProcessFilter. Its two queries say whether a matching
 * process is explicitly blocked or explicitly exempted.
 */
using System;

namespace GarmeVan.Configuration
{
	public class ProcessBlockRule
	{
		private Boolean block;
		private ProcessFilter filter;

		/// <summary>
		/// For a matching process, exactly one of this and IsExplicitelyAllowingBlocking is true.
		/// When Block is true, this short-circuits and Filter is not consulted.
		/// </summary>
		public Boolean IsExplicitelyDisallowingBlocking(String processName, String moduleFilePath)
		{
			ProcessFilter filter;
			filter = this.Filter;
			return !this.Block && filter.IsMatching(processName, moduleFilePath);
		}
		public Boolean IsExplicitelyAllowingBlocking(String processName, String moduleFilePath)
		{
			ProcessFilter filter;
			filter = this.Filter;
			return this.Block && filter.IsMatching(processName, moduleFilePath);
		}
		public Boolean Equals(ProcessBlockRule other)
		{
			if (other == null)
			{
				return false;
			}
			if (other == this)
			{
				return true;
			}
			// Requires a non-null Filter on this rule.
			return this.Block == other.Block && this.Filter.Equals(other.Filter);
		}
		public Boolean Block
		{
			get
			{
				return this.block;
			}
			set
			{
				this.block = value;
			}
		}
		public ProcessFilter Filter
		{
			get
			{
				return this.filter;
			}
			set
			{
				this.filter = value;
			}
		}
	}

}
