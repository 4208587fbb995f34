/*
 * Destinations for stored process results, saved by name; Html is the default.
 */
using System;

namespace GARRETRA.EG.Options
{
	public enum OdsDestination
	{
		Html,
		None,
		Pdf,
		Rtf
	}
}
