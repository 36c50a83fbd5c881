// Stand-in for the UniClipboard plugin (device clipboard; not shipped with the project): a clipboard
// kept in this process.
public static class UniClipboard
{
    static string text = string.Empty;

    public static string GetText()
    {
        return text;
    }

    public static void SetText(string value)
    {
        text = value ?? string.Empty;
    }
}
