namespace ObdaDor.Utils
{
    /// <summary>
    /// What FileBackUp tracks for one key: how many files it holds and the number of the last one.
    /// </summary>
    public class FileNumbers
    {
        public int Count { get; set; }

        public int LastNumber { get; set; }
    }
}
