// SKELETON
using System;

namespace GARRETRA.SharedUI
{
	public class PleaseWait
	{
	}
}
