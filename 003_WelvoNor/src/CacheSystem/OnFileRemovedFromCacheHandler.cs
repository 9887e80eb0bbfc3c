/*
 * Declares a void callback that takes a sender and the removed file's FileInfoEventArgs.
 */
namespace WelvoNor.CacheSystem;

public delegate void OnFileRemovedFromCacheHandler(object sender, FileInfoEventArgs e);
