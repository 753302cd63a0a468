namespace Norlania.Com {
    internal enum BOOTP_ERR {
        INIT = -1,
        OK = 0,
        SEND_ERR = 1,
        TIMEOUT_ERR = 2,
        ERR_MSG = 3
    }
    /// <summary>
    /// Byte offsets of fields in the 300-byte message; the vendor area is also used as the ARCA
    /// block.
    /// </summary>
    public enum BOOTP_IDX {  // BOOTP struct used by DHCP is standard ...
        C_ADDR_IDX = 12,                                                                                // bytes 12-15
        Y_ADDR_IDX = 16,                                                                                // bytes 16-19
        S_ADDR_IDX = 20,                                                                                // bytes 20-23
        G_ADDR_IDX = 24,                                                                                // bytes 24-27
        HW_ADDR_IDX = 28,                                                                               // bytes 28-43
        S_NAME_IDX = 44,                                                                                // bytes 44-107
        FILE_IDX = 108,                                                                                 // bytes 108-235
        MAGIC_IDX = 236,                                                                                // bytes 236-239
        VEND_IDX = 240,                                                                                 // bytes 240-299
        ARCA_IDX = VEND_IDX
    }

    public enum BOOTP_LEN {

        // NOTE: IP addr is 4 byte
        C_ADDR = 4,
        Y_ADDR = 4,
        S_ADDR = 4,
        G_ADDR = 4,
        HW_ADDR = 16,
        /// <summary>
        /// The Ethernet address fills only the first 6 of the 16 hardware address bytes.
        /// </summary>
        ETH_ADDR_LEN = 6,  // 6bytes whithin HW_ADDR_LEN (16 bytes)
        S_NAME = 64,
        FILE = 128,
        MAGIC = 4,
        /// <summary>
        /// 240 bytes of fixed fields plus 60 vendor bytes give the 300-byte MSG length.
        /// </summary>
        VEND = 60,    // to reach a total of 300bytes placed at UDP PORT
        MSG = 300
    }

    public enum BOOTP_MSG {
        REQ = 1,
        RESP = 2,
        ACK = 3
    }
}
