namespace UpdateDialog
{
    /// <summary> Encryption of the images of an update file </summary>
    public enum CypherMode
    {
        PLAIN_TEXT,
        XXTEA,
        AES_CTR_128,
    }

    /// <summary> Release information of one micro, read from the header of an update file </summary>
    public class HeadInfo
    {
        public ushort ProductID;
        public ushort RelNumber;
        public string RelID = "";
        public uint Crc;
        public uint StartAddr;
        public uint EndAddr;
        public uint RepoId;
        public bool RepoMod;
        /// <summary> The CRC covers the whole flash block, not only the image </summary>
        public bool CrcBlock;
        public CypherMode Cypher;
    }
}
