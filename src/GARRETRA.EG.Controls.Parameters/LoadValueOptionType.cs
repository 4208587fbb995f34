using System;

namespace GARRETRA.EG.Controls.Parameters
{
	public enum LoadValueOptionType
	{
		File,
		LoadFromLocalFile,
		LoadFromProject,
		LoadRemoteData,
		Project,
		Server
	}
}
