/*
 * Lists the three scan modes that ModeToVisibilityConverter compares with its converter parameter.
 */
namespace SensorTester.Models;

public enum ScanMode
{
    Image,
    Data,
    AutoAlignment
}
