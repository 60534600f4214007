/*
 * Names three connection states: Disconnected, Connected and Scanning, valued 0, 1 and 2.
 */
using SensorTester.Converters;
using CyreTo.Pinchot;

namespace SensorTester.ViewModels;

public enum ConnectionState
{
    Disconnected,
    Connected,
    Scanning
}
