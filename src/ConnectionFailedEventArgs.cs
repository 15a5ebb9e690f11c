/*
 * Event data pairing a game name with a failure reason; the parameterless form sets both to empty
 * strings rather than null.
 */
using System;

public class ConnectionFailedEventArgs : EventArgs {
    public string GameName { get; set; }
    public string Reason { get; set; }

    public ConnectionFailedEventArgs(){
        this.GameName = string.Empty;
        this.Reason = string.Empty;
    }

    public ConnectionFailedEventArgs(string name, string reason) {
        this.GameName = name;
        this.Reason = reason;
    }
}
