/*
 * Base for adapters that pass component callbacks on to a TransferClient. Each Fire method does
 * nothing when the sink is null and otherwise calls the matching Report method. Start, transfer
 * and end events also consult IsSuppressed, which subclasses override to mute them. Error, log,
 * progress and SSL callbacks are never muted, and fragment and header callbacks are dropped.
 */
using SharedCore;
using App.Crypto;

namespace App.Crypto {
	using System;

	internal abstract class EventForwarder
	{
		protected internal TransferClient sink;

		public EventForwarder(TransferClient client)
		{
			sink = client;
		}

		/// <summary>
		/// The default mutes nothing; overrides decide when start, transfer and end reports are
		/// held back.
		/// </summary>
		protected internal virtual bool IsSuppressed()
		{
			return false;
		}

		public void FireEndTransfer(int direction)
		{
			if (sink != null && !IsSuppressed())
			{
				sink.ReportEndTransfer(direction);
			}
		}

		public void FireError(int code, System.String description)
		{
			if (sink != null)
			{
				sink.ReportError(code, description);
			}
		}

		public void FireFragmentComplete(int fragmentNumber, int fragmentCount, bool[] interrupt)
		{
		}

		public void FireHeader(System.String field, System.String value)
		{
		}

		public void FireLog(int logLevel, System.String message, System.String logType)
		{
			if (sink != null)
			{
				sink.ReportLog(logLevel, message, logType);
			}
		}

		public void FireProgress(int direction, long bytesTransferred, long totalBytes, int percentDone)
		{
			if (sink != null)
			{
				sink.ReportProgress(direction, bytesTransferred, totalBytes, percentDone);
			}
		}

		/// <summary>
		/// accept is passed on as the same array object, so any value the sink writes into it is
		/// seen by the caller.
		/// </summary>
		public void FireSSLServerAuthentication(byte[] certEncoded, System.String certSubject, System.String certIssuer, System.String status, bool[] accept)
		{
			if (sink != null)
			{
				sink.ReportSslAuthentication(certEncoded, certSubject, certIssuer, status, accept);
			}
		}

		public void FireSSLStatus(System.String message)
		{
			if (sink != null)
			{
				sink.ReportSslStatus(message);
			}
		}

		public void FireStartTransfer(int direction)
		{
			if (sink != null && !IsSuppressed())
			{
				sink.ReportStartTransfer(direction);
			}
		}

		public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text)
		{
			if (sink != null && !IsSuppressed())
			{
				sink.ReportTransfer(direction, bytesTransferred, percentDone, text);
			}
		}
	}
}
