/*
 * Device kinds a response can come from; Invalid is the default value.
 */
namespace CyreTo.Tooling;

public enum ResponseDeviceType
{
	Invalid,
	ScanHead,
	ScanSync
}
