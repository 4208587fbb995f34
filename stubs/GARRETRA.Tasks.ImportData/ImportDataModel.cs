// SKELETON
using System;

namespace GARRETRA.Tasks.ImportData
{
	public static class ImportDataModel
	{
	}
}
