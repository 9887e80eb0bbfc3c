/*
 * Three file add modes with implicit values 0 to 2, starting with Insert.
 */
using System.Security.AccessControl;
using System.Security.Claims;

namespace WelvoNor.CacheSystem;
public enum FileAddMode
{
    Insert, Upsert, Update
}
