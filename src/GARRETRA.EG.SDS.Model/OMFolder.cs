using System;
using GARRETRAInterop;

namespace GARRETRA.EG.SDS.Model
{
	/// <summary>
	/// A folder of the metadata repository; it holds stored processes, information maps, data sets, projects and cubes.
	/// </summary>
	public class OMFolder : MetadataObject
	{
		/// <summary>
		/// Compared exactly (ordinal) with the type the repository returns for each object. Any
		/// other type is skipped.
		/// </summary>
		internal const string StoredProcessType = "GARRETRA_IE_STORED_PROCESS";
		internal const string InformationMapType = "InformationMap";
		internal const string OMDatasetType = "GARRETRA_DS_OMDATASET";
		internal const string ProjectType = "eWork";
		internal const string CubeType = "GARRETRA_DS_CUBE";

		internal OMFolder(string name, OMFolder parent)
			: base(name, parent, "GARRETRA_IE_FOLDER")
		{
		}

		/// <summary>The objects of the folder, as the repository of the active profile holds them.</summary>
		public override Collection Children
		{
			get
			{
				// Names are compared ordinally, so case and culture matter.
				Collection children = new Collection(StringComparer.Ordinal);
				MetadataServer session = MetadataHelper.ActiveSession;
				// With no connected profile the folder shows as empty.
				if (session != null)
				{
					// Each row holds the type, then the name, then a third value that only some
					// kinds take.
					foreach (string[] o in session.GetObjects(Key))
					{
						Base item = o[0] == StoredProcessType ? StoredProcess.Read(o[1], this, o[2])
							: o[0] == InformationMapType ? new InformationMap(o[1], this, o[2])
							: o[0] == OMDatasetType ? new OMDataset(o[1], this)
							: o[0] == ProjectType ? new EGProject(o[1], this)
							: o[0] == CubeType ? (Base)new OlapCube(o[1], this, o[2])
							: null;
						if (item != null)
						{
							children.Add(item);
						}
					}
				}
				return children;
			}
		}

		/// <summary>The folder's key in the repository (its path without the leading slash).</summary>
		internal string Key
		{
			// TrimStart removes every leading slash: "/A/B" gives "A/B".
			get { return Path.TrimStart('/'); }
		}

		/// <summary>Registers a stored process that runs on <paramref name="server"/> in this folder.</summary>
		/// <exception cref="SDSException">No profile is connected.</exception>
		internal StoredProcess AddStoredProcess(string name, string code, string server)
		{
			MetadataServer session = MetadataHelper.ActiveSession;
			if (session == null)
			{
				throw new SDSException(eErrorCodes.NO_METADATA_CONNECTION, "No metadata profile is connected.");
			}
			StoredProcess sp = new StoredProcess(name, this, code, server);
			// The object is built first because its Content is what the repository stores.
			session.SaveObject(Key, StoredProcessType, name, sp.Content);
			return sp;
		}

		/// <summary>Removes the stored process <paramref name="name"/> of this folder from the repository of the active profile.</summary>
		internal void RemoveStoredProcess(string name)
		{
			MetadataHelper.ActiveSession.DeleteObject(Key, StoredProcessType, name);
		}
	}
}
