/*
 * Reasons for an update failure; Unspecified is the default value.
 */
namespace CyreTo.Tooling.Update;

public enum UpdateExceptionReason
{
	Unspecified,
	DeviceNotOnNetwork,
	NeedIntermediateUpdate,
	FailedToConnect,
	FileNotFound,
	BadUpdateFile,
	UpdateNotCompatible,
	Warning,
	Canceled
}
