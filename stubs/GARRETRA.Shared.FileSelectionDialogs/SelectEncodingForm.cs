// SKELETON
using System;

namespace GARRETRA.Shared.FileSelectionDialogs
{
	public class SelectEncodingForm
	{
	}
}
