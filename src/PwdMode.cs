using System.Linq;


/// <summary>
/// Bit-defines which specify special types of password entry.
/// NoPassword specifies that a password should not be requested
/// for the given feature.
/// OtpSrv requests the 48bit OTP Service Password entry field in hex.
/// OtpOemAes requests the 128bit OTP decryption key from the user,
/// and OtpProdAes requests the 128bit NODE decryption key from the user.
/// Unsupported features will not be requested and may be added later.
/// </summary>
public enum PwdMode
{
	/// <summary>
	/// Although the summary calls these bit-defines, the values run in sequence from 0 to 6 and are
	/// not single bits, so they cannot be combined with OR.
	/// </summary>
	NO_PASSWORD = 0x0,
	ASK_STRING = 0x1,
	/// <summary>
	/// The 12B and 16B suffixes match the 48-bit and 128-bit key sizes in the summary, as bytes or
	/// hex digits.
	/// </summary>
	OTP_SRV_12B = 0x2,
	OTP_OEM_16B = 0x3,
	OTP_PROD_16B = 0x4,
	OTP_ADV_16B = 0x5,
	OTP_DRANOTRA_16B = 0x6
};
