using System;

namespace GARRETRA.EG.JalraLin.Utilities
{
	public class WeakReferenceList<T>
	{
	}
}
