using System;

namespace GARRETRA.EG.DataAccess.Credentials
{
	/// <summary>
	/// A resource (server or data set) that needs credentials.
	/// </summary>
	public class Resource
	{
		private readonly ResourceType m_ResourceType;
		private readonly string m_Name;

		/// <summary>
		/// Creates the resource of the given kind and name (server name, or LIBRARY.MEMBER).
		/// </summary>
		public Resource(ResourceType resourceType, string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			m_ResourceType = resourceType;
			m_Name = name;
		}

		/// <summary>The kind of resource.</summary>
		public ResourceType ResourceType
		{
			get { return m_ResourceType; }
		}

		/// <summary>The resource's name.</summary>
		public string Name
		{
			get { return m_Name; }
		}

		/// <summary>The key the credentials of the resource are kept under.</summary>
		internal string Key
		{
			get { return m_ResourceType + ":" + m_Name.ToUpperInvariant(); }
		}
	}
}
