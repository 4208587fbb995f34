/*
 * Result formats; DefaultResultFormat is saved by member name, so renaming loses stored choices.
 */
using System;

namespace GARRETRA.EG.Options
{
	public enum ODSResultTypes
	{
		HTML,
		LST,
		ODSPackage,
		PDF,
		RTF
	}
}
