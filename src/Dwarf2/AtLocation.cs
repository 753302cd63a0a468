using System;

namespace Dwarf2
{
    /// <summary>
    /// Turns a location block into a plain address or offset; it accepts only a leading address
    /// opcode followed by optional constant additions.
    /// </summary>
    class AtLocation
    {
        /// <summary>
        /// Layout is one opcode byte, a 4-byte address, then zero or more plus_uconst operands, so
        /// for "03 00001000 23 10" it returns 0x1010.
        /// </summary>
        public static uint ParseGlobalVar (DebugAttribute  at_location_attrib, bool is_be)
        {
            /* DWARF2 Location description are composed by a block of bytes! */
            if (at_location_attrib.BData[0] != (byte)DW_OP.addr)
            { throw new FormatException (string.Format ("DW_OP.{0}!=DW_OP.addr", (DW_OP)at_location_attrib.BData[0])); }
            /* Absolute address specified as 4 byte without signedness...
             * we may will use signed, to support negative displacement in future
             * */
            uint address = Binutils.GetU32 (at_location_attrib.BData, 1, is_be);
            /* Now Index the first byte: this is usually DW_OP_addr, however we got the
             * v850 which uses following commands:
             * 03 xxxxxxxx 23 yyyyyyyy 1a
             *  01000E88    define Dw_OP_addr 0x03         /* a 32 bit address (addend is explicit) */
            //  01000E89    define Dw_OP_plus_uconst 0x23  /* operand is a unsigned X bit const */
            //  01000C17    define Dw_OP_add 0x1a          /* not used by gcc */

            uint idx = 5;
            // Starts at index 5, just past the opcode and the 4-byte address; a block of exactly 5
            // bytes returns the address unchanged.
            while (idx < at_location_attrib.BData.Length)
            {
                DW_OP op = (DW_OP)at_location_attrib.BData[idx++];

                if (op == DW_OP.plus_uconst)
                {
                    uint displ;
                    // DecodeULeb128 returns the index after the operand, so the loop moves on to
                    // the next opcode.
                    idx = Leb.DecodeULeb128(at_location_attrib.BData, idx, out displ);
                    // Unsigned addition wraps on overflow with no error, so a large displacement
                    // gives a small address.
                    address += displ;
                }
                else { throw new Exception(String.Format("Unsupported DW_OP {0} while parsing DW_AT_location", op)); }
            }
            return address;
        }
        /// <summary>
        /// A member offset comes from a block whose first byte must be plus_uconst, or from the
        /// plain data value when there is no block.
        /// </summary>
        public static uint ParseMember (DebugAttribute at_location_attrib, bool is_be)
        {
            if (at_location_attrib.BData != null)
            {
                /* We have a complex DWARF2 Location descr...
                 * DW_OP_plus_uconst: between offset and blah
                 * */
                if (at_location_attrib.BData[0] != (byte)DW_OP.plus_uconst)
                { throw new FormatException (); }
                uint o;
                // Only the first operand is read; any bytes after it are ignored.
                Leb.DecodeULeb128 (at_location_attrib.BData, 1, out o);
                return o;
            }
            else
            {
                /* Simple DWARF1 Case: well be first index (missed in vbAddon)
                 * NOTE: I need to review better the real representation... */
                return (uint) at_location_attrib.Data;
            }
        }
    }
}
