// SKELETON
using System;

namespace GARRETRA.SharedPrompting
{
	public interface ISupportPromptValues
	{
	}
}
