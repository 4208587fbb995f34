using System;

namespace GARRETRA.EG.Options
{
	public enum OpenImportableDataAction
	{
		CopyIntoProject,
		OnlyOpenMetadataCompatable,
		PromptUser
	}
}
