using System;

namespace GARRETRA.EG.SDS
{
	public class SDSException : Exception
	{
	}
}
