/*
 * Event data carrying a game name that outside code can read but not change; it defaults to an
 * empty string.
 */
using System;

public class BrowserAuthenticatedEventArgs : EventArgs {
    public string GameName { get; protected set; }

    public BrowserAuthenticatedEventArgs()
    {
        this.GameName = string.Empty;
    }

    public BrowserAuthenticatedEventArgs(string gameName)
    {
        this.GameName = gameName;
    }
}
