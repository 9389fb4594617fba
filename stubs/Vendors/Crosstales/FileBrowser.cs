// Stand-in for Crosstales File Browser (no file dialog exists here: every request answers as a cancelled dialog, an empty path).
namespace Crosstales.FB
{
    public static partial class FileBrowser
    {
        public static string OpenSingleFile(params string[] extensions) => string.Empty;
    }
}
