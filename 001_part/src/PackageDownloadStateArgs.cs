/*
 * Event data pairing a package prefix with its DownloadManager download state.
 */
using System;
public class PackageDownloadStateArgs : EventArgs
{
    public PackageDownloadStateArgs(string pkgPrefix, DownloadManager.PackageDownloadState state)
    {
        this.pkgPrefix = pkgPrefix;
        this.state = state;
    }

    public string pkgPrefix;
    public DownloadManager.PackageDownloadState state;
}
