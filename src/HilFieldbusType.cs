/// <summary>
/// Fieldbus protocols numbered 1 to 5; there is no zero member, so a default value matches none of
/// them.
/// </summary>
public enum HilFieldbusType
{
	Ethercat = 1,
	EthernetIp = 2,
	Profinet = 3,
	Powerlink = 4,
	Profibus = 5
}
