/*
 * Declares a void callback that takes a sender and FileUpdateEventArgs for background updates.
 */
namespace WelvoNor.CacheSystem;

public delegate void OnFileUpdateInBackgroundHandler(object sender, FileUpdateEventArgs e);
