/*
 * Callback that takes one UpdateProgress value and returns nothing.
 */
namespace CyreTo.Tooling.Update;

public delegate void UpdateProgressCallback (UpdateProgress progress);
