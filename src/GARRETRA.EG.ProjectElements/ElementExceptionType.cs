using System;

namespace GARRETRA.EG.ProjectElements
{
	public enum ElementExceptionType
	{
		AlreadyInContainer,
		AlreadyInProject,
		CanceledConversion,
		CodeTaskRequiresDataset,
		DataPathInUse,
		ElementAlreadyExists,
		ErrorAssembleTaskCodeWithFileSystemServices,
		ErrorOpeningProject,
		ErrorOpeningProjectFromRepository,
		ExpectingElementForParent,
		ExpectingTaskForParent,
		LocalGarretraRequired,
		MaxTasksOrDisplaysOpen,
		Missing,
		OpenFileAsProjectFile,
		SingleInstanceElementAlreadyExists,
		TaskRequiresDataset,
		UserCanceledDialog
	}
}
