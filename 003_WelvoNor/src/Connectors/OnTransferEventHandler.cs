/*
 * Three separate delegate types share one sender and TransferEventArgs signature, so the same
 * handler method fits each of them, but the types themselves are not interchangeable.
 */
namespace WelvoNor.Connectors;
public delegate void OnTransferEndHandler(object sender, TransferEventArgs e);
public delegate void OnTransferHandler(object sender, TransferEventArgs e);
public delegate void OnTransferStartHandler(object sender, TransferEventArgs e);
