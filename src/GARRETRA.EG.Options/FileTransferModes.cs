/*
 * Ways files travel to and from servers; TransferMode defaults to Clear.
 */
using System;

namespace GARRETRA.EG.Options
{
	public enum FileTransferModes
	{
		Clear,
		Encrypted,
		LowLevelProtocol
	}
}
