// Stand-in for the NativeShare plug-in (global namespace): there is no device share sheet here, so a
// share goes nowhere.
public class NativeShare
{
    public NativeShare AddFile(string filePath, string mime = null) => this;
    public NativeShare SetSubject(string subject) => this;
    public NativeShare SetText(string text) => this;
    public void Share() { }
}
