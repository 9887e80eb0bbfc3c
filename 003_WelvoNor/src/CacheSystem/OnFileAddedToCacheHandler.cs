/*
 * Declares a void callback that takes a sender and the added file's FileInfoEventArgs.
 */
namespace WelvoNor.CacheSystem;

public delegate void OnFileAddedToCacheHandler(object sender, FileInfoEventArgs e);
