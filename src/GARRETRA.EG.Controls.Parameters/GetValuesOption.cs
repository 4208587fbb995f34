using System;

namespace GARRETRA.EG.Controls.Parameters
{
	public class GetValuesOption
	{
	}
}
