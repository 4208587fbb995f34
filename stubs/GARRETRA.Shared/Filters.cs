// SKELETON
using System;

namespace GARRETRA.Shared
{
	public enum Filters
	{
		CLASSIC,
		CSV,
		DAT,
		Excel,
		FileDisplayFilter,
		ForProsWebProgs,
		HTML,
		ImportInfoMapFile,
		ODS,
		ProjectFile,
		STACKED,
		StoredProcess,
		TAB,
		TXT,
		TextSpace,
		XLSorLIB
	}
}
