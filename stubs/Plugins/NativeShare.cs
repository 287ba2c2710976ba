// Stand-in for the NativeShare plug-in (global namespace): Share() records what would be shared.
using System.Collections.Generic;

public class NativeShare
{
    // Test-facing: the last share made, and how many shares were made.
    public static NativeShare LastShare { get; private set; }
    public static int ShareCount { get; private set; }

    public List<string> Files { get; } = new List<string>();
    public string Subject { get; private set; } = "";
    public string Text { get; private set; } = "";

    public NativeShare AddFile(string filePath, string mime = null)
    {
        if (!string.IsNullOrEmpty(filePath)) Files.Add(filePath);
        return this;
    }

    public NativeShare SetSubject(string subject) { Subject = subject ?? ""; return this; }
    public NativeShare SetText(string text) { Text = text ?? ""; return this; }

    public void Share()
    {
        LastShare = this;
        ShareCount++;
    }
}
