/*
 * Declares a bool-returning callback that takes a sender and AddFilesToListingEventArgs.
 */
using System.Security.AccessControl;
using System.Security.Claims;

namespace WelvoNor.CacheSystem;
public delegate bool DirListWriteFileInfo(object sender, AddFilesToListingEventArgs e);
