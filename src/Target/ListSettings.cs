namespace Target
{
    /// <summary>
    /// Settings of one target list (TargetN\ListM\... keys); the defaults hold for keys an
    /// older .ini lacks.
    /// </summary>
    public class ListSettings
    {
        public string Name = "";
        public string Title = "";
        /// <summary> List description file, one per language </summary>
        public string[] EntryDescFile = new string[0];
        public bool[] EntryFileCrypted = new bool[0];
        /// <summary> Bytes of one record </summary>
        public ushort RecordSize;
        /// <summary> Longest wait for a list format to finish </summary>
        public ushort FormatTimeoutMs = 10000;
        public byte DisplayMinUL;
        public byte EraseMinUL;
        /// <summary> Record numbers of 16 bits (List16 datagrams) instead of 8 </summary>
        public bool Is16bit;
    }

    /// <summary> How a release number is split into major and minor </summary>
    public enum VersionFormat
    {
        /// <summary> major = rel / 1000, minor = rel % 1000 </summary>
        DEC1000,
        /// <summary> major = high byte, minor = low byte </summary>
        HEX8BIT,
    }

    /// <summary> Kind of repository id of a release </summary>
    public enum RepoFormat
    {
        SVN,
        GIT,
    }
}
