using System;
using System.Collections.Generic;
using GARRETRA.EG.SDS.Metadata;

namespace GARRETRA.EG.SDS.Model.Proxies
{
	/// <summary>
	/// Answers whether the user may do an action, from the actions and roles of the metadata repository of the
	/// active profile. An action the repository does not define is not restricted: the user counts as restricted
	/// only when a defined action is not granted (as MainForm.UpdateRepositoryInEGEnvironment decides). So with
	/// no metadata connection, or a repository that defines no actions, every action is allowed.
	/// </summary>
	public static class ActionProxy
	{
		/// <summary>The action that grants custom (not standard) tasks as a whole.</summary>
		public const string CustomTasksID = "CustomTasks";

		private static readonly object s_Lock = new object();
		private static Dictionary<string, bool> s_Actions;
		private static Provider s_Provider;
		private static bool s_ProviderConnected;
		private static bool s_ForceCache;

		/// <summary>Whether the user may do <paramref name="id"/>.</summary>
		public static bool IsAuthorized(eProgID id)
		{
			return IsAuthorized(id.ToString());
		}

		/// <summary>Whether the user may do the action <paramref name="actionId"/> (a task's CLSID for tasks).</summary>
		public static bool IsAuthorized(string actionId)
		{
			bool authorized;
			return !Actions.TryGetValue(actionId, out authorized) || authorized;
		}

		/// <summary>Whether the repository defines <paramref name="id"/>.</summary>
		public static bool ActionExists(eProgID id)
		{
			return Actions.ContainsKey(id.ToString());
		}

		/// <summary>Whether the user may use the custom task <paramref name="clsid"/>: custom tasks as a whole, and this one.</summary>
		public static bool IsCustomTaskAuthorized(string clsid)
		{
			return IsAuthorized(CustomTasksID) && IsAuthorized(clsid);
		}

		/// <summary>
		/// Keeps the actions read so far while the active profile stays the same, though its connection is lost.
		/// </summary>
		public static void ForceCacheUntilProviderChange()
		{
			lock (s_Lock)
			{
				s_ForceCache = true;
			}
		}

		private static Dictionary<string, bool> Actions
		{
			get
			{
				Provider provider = MetadataHelper.Broker.MetadataConfiguration.ActiveProvider;
				bool connected = provider.IsConnected;
				lock (s_Lock)
				{
					if (provider != s_Provider)
					{
						s_ForceCache = false;
					}
					if (s_Actions == null || provider != s_Provider || (!s_ForceCache && connected != s_ProviderConnected))
					{
						Dictionary<string, bool> actions = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
						foreach (Action action in MetadataHelper.Broker.Root.Actions)
						{
							actions[action.Name] = action.Authorized;
						}
						s_Actions = actions;
						s_Provider = provider;
						s_ProviderConnected = connected;
					}
					return s_Actions;
				}
			}
		}
	}
}
