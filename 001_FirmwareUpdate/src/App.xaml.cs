using System.Windows;

namespace FirmwareUpdate;

public partial class App : JSUIComponents.JsApp
{ }
