/// <summary>
/// Pairs a folder path with a file name; GetKey joins them with no separator, so the key changes
/// with a trailing slash on the path.
/// </summary>
public sealed class AssetKey
{

    public AssetKey(string filePath, string fileName)
    {
        FilePath = filePath;
        FileName = fileName;
    }

    public string FilePath { get; private set; }
    public string FileName { get; private set; }

    #region Public Methods

    public string GetKey()
    {
        return FilePath + FileName;
    }

    #endregion
}
