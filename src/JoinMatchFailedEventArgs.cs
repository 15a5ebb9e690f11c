/*
 * Event data for a failed match join: a reason, whether the connection is being retried, and a
 * denial error code that defaults to NoError when omitted.
 */
using System;

public class JoinMatchFailedEventArgs : EventArgs {
    public string Reason { get; set; }
    public bool RetryingConnection { get; set; }
    public DenialResponse.ErrorCode ErrorCode { get; set; }

    public JoinMatchFailedEventArgs(string reason, bool retryingConnection, DenialResponse.ErrorCode errorCode = DenialResponse.ErrorCode.NoError) {
        this.Reason = reason;
        this.RetryingConnection = retryingConnection;
        this.ErrorCode = errorCode;
    }
}
