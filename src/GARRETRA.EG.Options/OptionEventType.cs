/*
 * Which followed option changed; EGOptions raises one only when that property's value actually
 * differs.
 */
using System;

namespace GARRETRA.EG.Options
{
	public enum OptionEventType
	{
		CredentialPersistModeChanged,
		MaxMruItemsChanged,
		ProjectRecoveryEnabledChanged,
		ProjectRecoveryIntervalChanged,
		ProjectRecoveryPathChanged,
		ShowColAsLabelsChanged,
		TransferModeChanged
	}
}
