// SKELETON
using System;

namespace com.garretra.prompts.definitions
{
	public interface PromptDefinitionInterface
	{
	}
}
