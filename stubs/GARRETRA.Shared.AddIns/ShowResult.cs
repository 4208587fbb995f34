// SKELETON
using System;

namespace GARRETRA.Shared.AddIns
{
	public enum ShowResult
	{
		CANCEL,
		Cancel,
		Canceled,
		CloseAndRemove,
		Run,
		RunNow,
		ShowResultCancel,
		ShowResultSubmit,
		Submit
	}
}
