/*
 * Declares a void callback that takes a sender and ValidateEventArgs for file validation.
 */
namespace WelvoNor.CacheSystem;

public delegate void OnFileValidateHandler(object sender, ValidateEventArgs e);
