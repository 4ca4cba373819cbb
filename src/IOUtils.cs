/*
 * Writes text to a named file on the current user's desktop, logging a Unity warning with the
 * exception message instead of throwing when any step fails.
 */
using System;
using System.IO;
using UnityEngine;

public class IOUtils
{
    public static void SaveFile(string filename, string content)
    {
        try
        {
            string userDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string path = userDir + "/" + filename;
            // CreateText replaces any existing file of that name.
            StreamWriter sr = File.CreateText(path);
            sr.WriteLine(content);
            sr.Close();
        }
        catch (Exception e)
        {
            Debug.LogWarning("[IOUtils.SaveFile] Failed to serialize object to a file " + filename + " (Reason: " + e.Message + ")");
        }
    }
}
