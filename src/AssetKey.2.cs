/// <summary>
/// Pairs a file path and file name fixed at construction; GetKey joins them by plain concatenation,
/// adding no separator.
/// </summary>
public sealed class AssetKey{
    public string FilePath{
        get;
        private set;
    }

    public string FileName{
        get;
        private set; 
    }

    public AssetKey(string filePath, string fileName){
    this.FilePath = filePath;
    this.FileName = fileName;
    }

    public string GetKey(){
        return this.FilePath + this.FileName;
    }
}
