/*
 * Lists the reasons an element operation can fail; each ElementException carries one of them in
 * its Type, with its message and, when given, the element concerned and the inner cause.
 */
namespace GARRETRA.EG.ProjectElements
{
	/// <summary>
	/// Why an element operation failed.
	/// </summary>
	public enum ElementExceptionType
	{
		Missing,
		AlreadyInContainer,
		AlreadyInProject,
		ElementAlreadyExists,
		SingleInstanceElementAlreadyExists,
		DataPathInUse,
		CanceledConversion,
		UserCanceledDialog,
		CodeTaskRequiresDataset,
		TaskRequiresDataset,
		ExpectingElementForParent,
		ExpectingTaskForParent,
		LocalGarretraRequired,
		MaxTasksOrDisplaysOpen,
		ErrorAssembleTaskCodeWithFileSystemServices,
		ErrorOpeningProject,
		ErrorOpeningProjectFromRepository,
		OpenFileAsProjectFile
	}
}
