using System;

namespace GARRETRA.EG.SDS.Model
{
	public static class MetadataHelper
	{
	}
}
