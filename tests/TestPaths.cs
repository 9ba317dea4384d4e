using System;
using System.IO;

/// <summary>
/// Test helper: fresh folders under the temp folder.
/// </summary>
public static class TestPaths
{
    public static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ralvavan-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
