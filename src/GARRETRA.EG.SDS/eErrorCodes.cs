using System;

namespace GARRETRA.EG.SDS
{
	/// <summary>
	/// What went wrong in the server model or with the metadata profiles.
	/// </summary>
	public enum eErrorCodes
	{
		/// <summary>No workspace session could be opened on the server.</summary>
		NO_GARRETRA_WORKSPACE,
		/// <summary>The object named does not exist.</summary>
		SDSPathDoesNotExist,
		/// <summary>The user cancelled.</summary>
		USER_CANCELLED,
		/// <summary>A server or the metadata server did not answer.</summary>
		CONNECT_FAILED,
		/// <summary>The profiles file could not be read.</summary>
		CONFIG_ERROR,
		/// <summary>The user cancelled the connection to the metadata server.</summary>
		ERR_USER_CANCELED_CONNECT,
		/// <summary>The work needs a metadata profile and none is connected.</summary>
		NO_METADATA_CONNECTION
	}
}
