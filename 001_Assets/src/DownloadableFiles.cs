/*
 * Maps file paths to a length value, where adding an existing path overwrites its entry and
 * RemoveFile reports whether the path was present. Only GetEmpty gives an instance with a usable
 * dictionary, because a plain new instance leaves files null.
 */
using System.Collections.Generic;
using UnityEngine;

public class DownloadableFiles
{
    public Dictionary<string, long> files;

    public static DownloadableFiles GetEmpty() => new DownloadableFiles { files = new Dictionary<string, long>() };

    public void AddFile(string filePath, long length) => files[filePath] = length;
    public bool RemoveFile(string filePath) => files.Remove(filePath);
}
