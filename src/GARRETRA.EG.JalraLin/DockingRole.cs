/*
 * Names the three docked views; their values 0 to 2 index DockingManager's per-view arrays, so
 * their order matters.
 */
using System;

namespace GARRETRA.EG.JalraLin
{
	public enum DockingRole
	{
		Project,
		Status,
		Tools
	}
}
