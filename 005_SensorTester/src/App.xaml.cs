namespace SensorTester;

/// <summary>
/// The SensorTester application; App.xaml creates its bootstrapper.
/// </summary>
public partial class App : JSUIComponents.JsApp
{ }
