using UnityEngine;
using System;
using System.IO;

public class IDEFileUtil
{
    /// <summary>
    /// helper method
    /// </summary>
    /// <returns>The all text.</returns>
    /// <param name="filePath">File path.</param>
    public static string ReadAllText(string filePath)
    {
        // A missing file yields an empty string rather than an exception.
        return File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty;
    }

    /// <summary>
    /// helper method
    /// </summary>
    /// <returns>The all text.</returns>
    /// <param name="filePath">File path.</param>
    /// <param name="fileEncoding">File encoding.</param>
    public static string ReadAllText(string filePath, System.Text.Encoding fileEncoding)
    {
        return File.Exists(filePath) ? File.ReadAllText(filePath, fileEncoding) : string.Empty;
    }

    /// <summary>
    /// helper method
    /// </summary>
    /// <param name="filePath">File path.</param>
    /// <param name="fileContents">File contents.</param>
    public static void WriteAllText(string filePath, string fileContents)
    {
        System.IO.File.WriteAllText(filePath, fileContents);
    }

    /// <summary>
    /// helper method
    /// </summary>
    /// <param name="filePath">File path.</param>
    /// <param name="fileContents">File contents.</param>
    /// <param name="fileEncoding">File encoding.</param>
    public static void WriteAllText(string filePath, string fileContents, System.Text.Encoding fileEncoding)
    {
        System.IO.File.WriteAllText(filePath, fileContents, fileEncoding);
    }

    /// <summary>
    /// Files the exists.
    /// </summary>
    /// <returns><c>true</c>, if exists was filed, <c>false</c> otherwise.</returns>
    /// <param name="filePath">File path.</param>
    public static bool FileExists(string filePath)
    {
        // On the web player existence cannot be checked, so it is always assumed.
        if (Application.isWebPlayer)
        {
            return true;
        }
        else
        {
            if (filePath.Contains("/StreamingAssets/"))
            {
                UnifyDebugger.Log("Cannot determine if file exists inside StreamingAssets");
                return false;
            }

            var path = filePath.Replace("file:///", string.Empty);
            var sub = filePath.Replace("file:///", "file://");

            return (File.Exists(filePath) || File.Exists(path) || File.Exists(sub));
        }
    }

    /// <summary>
    /// File Delete
    /// </summary>
    public static void FileDelete(string filePath)
    {
        File.Delete(filePath);
    }

    /// <summary>
    /// Folder exist
    /// </summary>
    public static bool DirectoryExists(string filePath)
    {
        return Directory.Exists(filePath);
    }

    /// <summary>
    /// Directory Creat
    /// </summary>
    public static DirectoryInfo CreateDirectory(string filePath)
    {
        return Directory.CreateDirectory(filePath);
    }

    /// <summary>
    /// Directory Delete
    /// </summary>
    public static void DirectoryDelete(string filePath, bool recursive)
    {
        Directory.Delete(filePath, recursive);
    }

    /// <summary>
    /// Play to movie file..
    /// </summary>
    public static void PlayFullScreenMovie(string moviePath)
    {
        PlayFullScreenMovie(moviePath, (int)FullScreenMovieControlMode.Full, (int)FullScreenMovieScalingMode.AspectFit);
    }

    /// <summary>
    /// Play to movie file..
    /// </summary>
    public static void PlayFullScreenMovie(string moviePath, int controlMode, int scaleMode)
    {
        Handheld.PlayFullScreenMovie(moviePath, Color.black, (FullScreenMovieControlMode)controlMode, (FullScreenMovieScalingMode)scaleMode);
    }

    /// <summary>
    /// return dir name of the file path.
    /// </summary>
    /// <returns>The dir name.</returns>
    /// <param name="path">Path.</param>
    public static string GetDirName(string path)
    {
        // Example: "a\\b\\c\\" becomes "a/b/c" and returns "c"; only one trailing slash is
        // removed.
        path = path.Replace("\\", "/");
        if (path.EndsWith("/"))
        {
            path = path.Remove(path.Length - 1);
        }

        string[] splt = path.Split('/');
        return splt[splt.Length - 1];
    }

    /// <summary>
    /// Copies the directory recursively.
    /// </summary>
    /// <param name="srcDir">Source dir.</param>
    /// <param name="dstDir">Dst dir.</param>
    public static void CopyDirectoryRecursively(string srcDir, string dstDir)
    {
        if (!System.IO.Directory.Exists(dstDir))
        {
            CreateDirectory(dstDir);
        }

        dstDir = IDEPathUtil.ReplaceBackslashWithForwardSlash(dstDir);
        // Both paths end with exactly one "/" so that plain concatenation builds child paths.
        dstDir = IDEPathUtil.RemoveTrailingSlash(dstDir) + "/";

        srcDir = IDEPathUtil.ReplaceBackslashWithForwardSlash(srcDir);
        srcDir = IDEPathUtil.RemoveTrailingSlash(srcDir) + "/";

        string[] files = Directory.GetFiles(srcDir);
        string[] dirs = Directory.GetDirectories(srcDir);

        foreach(string path in files)
        {
            // Existing destination files are overwritten.
            System.IO.File.Copy(path, dstDir + Path.GetFileName(path), true);
        }

        foreach (string dirPath in dirs)
        {
            CopyDirectoryRecursively(dirPath, dstDir + GetDirName(dirPath));
        }
    }

    public static DateTime GetFileLastWriteTimeUtc(string filePath)
    {
        return new System.IO.FileInfo(filePath).LastWriteTimeUtc;
    }
}
