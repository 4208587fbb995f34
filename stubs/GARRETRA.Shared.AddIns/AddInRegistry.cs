// Stand-in for the maker's GARRETRA.Shared.AddIns library: AddInRegistry, the add-ins (tasks) installed for the program.
// No add-ins are installed with this program, so the registry is empty.
using System;
using System.Collections.Generic;
using log4net;

namespace GARRETRA.Shared.AddIns
{
	/// <summary>
	/// The installed add-ins (tasks) by CLSID. None are installed with this program: the registry is empty.
	/// </summary>
	public class AddInRegistry
	{
		private readonly Dictionary<string, AddIn> m_AddIns = new Dictionary<string, AddIn>(StringComparer.OrdinalIgnoreCase);

		private AddInRegistry()
		{
		}

		/// <summary>
		/// Reads the add-ins installed for <paramref name="application"/>; <paramref name="loadError"/> is empty when all loaded.
		/// </summary>
		public static AddInRegistry ConstructAddInRegistry(ApplicationName application, ILog logger, out string loadError)
		{
			AddInRegistry registry = new AddInRegistry();
			loadError = string.Empty;
			if (logger != null)
			{
				logger.InfoFormat("Add-in registry for {0}: {1} add-ins installed.", application, registry.m_AddIns.Count);
			}
			return registry;
		}

		/// <summary>The installed add-ins (for the task menus).</summary>
		public IEnumerable<AddIn> AddIns
		{
			get { return m_AddIns.Values; }
		}

		/// <summary>The add-in of that CLSID (with or without braces), or null when it is not installed.</summary>
		public AddIn ElementInfo(string clsid)
		{
			AddIn addIn;
			return clsid != null && m_AddIns.TryGetValue(clsid.Trim('{', '}'), out addIn) ? addIn : null;
		}
	}
}
