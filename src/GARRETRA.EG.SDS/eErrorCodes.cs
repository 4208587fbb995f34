using System;

namespace GARRETRA.EG.SDS
{
	public enum eErrorCodes
	{
		NO_GARRETRA_WORKSPACE,
		SDSPathDoesNotExist
	}
}
