using System;

namespace GARRETRA.EG.ProjectElements.Services
{
	public static class DecoderFactory
	{
	}
}
