/*
 * Event data carrying a path and an enable flag, false unless given.
 */
using System;
public class BackupFlagEventArg : EventArgs
{
    public BackupFlagEventArg(string path, bool enable = false)
    {
        this.path = path;
        this.enable = enable;
    }

    public bool enable;
    public string path;
}
