/*
 * Declares an error callback that receives an error title and an error message as plain strings.
 */
using WelvoNor.CacheSystem;

namespace WelvoNor.Connectors;
public delegate void OnErrorHandler(string errorTitle, string errorMessage);
