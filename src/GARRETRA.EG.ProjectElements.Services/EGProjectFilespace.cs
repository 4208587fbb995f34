using System;

namespace GARRETRA.EG.ProjectElements.Services
{
	public class EGProjectFilespace
	{
	}
}
