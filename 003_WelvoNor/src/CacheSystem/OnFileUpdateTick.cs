/*
 * Declares OnFileUpdatedInCacheHandler, a void callback that takes a sender and FileInfoEventArgs.
 */
namespace WelvoNor.CacheSystem;

public delegate void OnFileUpdatedInCacheHandler(object sender, FileInfoEventArgs e);
