/*
 * Internal status codes for message checks, where zero means OK.
 */
namespace Norlania.Com {
    internal enum MSG_ERR {
        OK = 0,
        ERR_LEN = 1,
        ERR_CODE = 2,
        ERR_TRANSACTION = 3,
        ERR_MSG = 5,
        ERR_ARCA = 6

    };
}
