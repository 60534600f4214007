/*
 * Callback that takes one text message and returns nothing.
 */
namespace CyreTo.Tooling.Update;

public delegate void UpdateLogCallback (string message);
