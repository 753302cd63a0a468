/*
 * Both methods check the block's first byte (0x03 for globals, 0x04 for members), throw
 * FormatException on a mismatch, and return the four bytes after it as a 32-bit value in the given
 * byte order.
 */
namespace Dwarf1
{
    class AtLocation
    {
        public static uint ParseGlobalVar (DebugAttribute  at_location_attrib, bool is_be)
        {
            if (at_location_attrib.BData[0] != 0x03)
            { throw new System.FormatException (); }
            return Binutils.GetU32(at_location_attrib.BData, 1, is_be);
        }
        public static uint ParseMember (DebugAttribute at_location_attrib, bool is_be)
        {
            if (at_location_attrib.BData[0] != 0x04)
            { throw new System.FormatException (); }
            return Binutils.GetU32(at_location_attrib.BData, 1, is_be);
        }
    }
}
