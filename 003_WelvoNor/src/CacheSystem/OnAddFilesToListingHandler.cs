/*
 * Declares a void callback that takes a sender and AddFilesToListingEventArgs.
 */
using System.Security.AccessControl;
using System.Security.Claims;

namespace WelvoNor.CacheSystem;

public delegate void OnAddFilesToListingHandler(object sender, AddFilesToListingEventArgs e);
