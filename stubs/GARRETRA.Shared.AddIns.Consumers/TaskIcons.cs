// SKELETON
using System;

namespace GARRETRA.Shared.AddIns.Consumers
{
	public class TaskIcons
	{
	}
}
