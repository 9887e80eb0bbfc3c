/*
 * Declares a bool-returning callback that takes a sender and DirListEventArgs.
 */
using WelvoNor.CacheSystem;

namespace WelvoNor.Connectors;
public delegate bool DirListWriteItem(object sender, DirListEventArgs e);
