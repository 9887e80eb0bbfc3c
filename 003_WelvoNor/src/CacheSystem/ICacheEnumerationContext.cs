/*
 * A disposable context that hands out cached WebDriveFileInfo entries one at a time through
 * ReadItem.
 */
using System;

namespace WelvoNor.CacheSystem;

public interface ICacheEnumerationContext : IDisposable
{
    WebDriveFileInfo ReadItem();
}
