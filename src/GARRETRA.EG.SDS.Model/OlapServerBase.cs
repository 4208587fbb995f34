using System;

namespace GARRETRA.EG.SDS.Model
{
	public class OlapServerBase
	{
	}
}
