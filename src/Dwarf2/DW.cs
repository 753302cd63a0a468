/*
 * Names the DWARF code numbers the parser meets (entry tags, attribute names, value forms and
 * location operations) and decodes the LEB128 numbers used throughout .debug_abbrev and
 * .debug_info. The parser casts raw numbers to these enums, so a code without a member still
 * converts but has no name. The Leb methods return the index just after the number, so successive
 * reads can be chained.
 */
namespace Dwarf2
{
    /// <summary>
    /// Tags of the debugging information entries (DWARF 2, with the DWARF 3/4 additions).
    /// </summary>
    internal enum DW_TAG : uint
    {
        /// <summary>
        /// Tags missing from this list, e.g. 0x3e, still cast but print as numbers.
        /// </summary>
        padding = 0x00,
        array_type = 0x01,
        class_type = 0x02,
        entry_point = 0x03,
        enumeration_type = 0x04,
        formal_parameter = 0x05,
        imported_declaration = 0x08,
        label = 0x0a,
        lexical_block = 0x0b,
        member = 0x0d,
        pointer_type = 0x0f,
        reference_type = 0x10,
        compile_unit = 0x11,
        string_type = 0x12,
        structure_type = 0x13,
        subroutine_type = 0x15,
        typedef = 0x16,
        union_type = 0x17,
        unspecified_parameters = 0x18,
        variant = 0x19,
        common_block = 0x1a,
        common_inclusion = 0x1b,
        inheritance = 0x1c,
        inlined_subroutine = 0x1d,
        module = 0x1e,
        ptr_to_member_type = 0x1f,
        set_type = 0x20,
        subrange_type = 0x21,
        with_stmt = 0x22,
        access_declaration = 0x23,
        base_type = 0x24,
        catch_block = 0x25,
        const_type = 0x26,
        constant = 0x27,
        enumerator = 0x28,
        file_type = 0x29,
        friend = 0x2a,
        namelist = 0x2b,
        namelist_item = 0x2c,
        packed_type = 0x2d,
        subprogram = 0x2e,
        template_type_param = 0x2f,
        template_value_param = 0x30,
        thrown_type = 0x31,
        try_block = 0x32,
        variant_part = 0x33,
        variable = 0x34,
        volatile_type = 0x35,
        dwarf_procedure = 0x36,
        restrict_type = 0x37,
        interface_type = 0x38,
        /// <summary>
        /// The trailing underscore avoids the C# keyword, as string_ does in DW_FORM.
        /// </summary>
        namespace_ = 0x39,
        imported_module = 0x3a,
        unspecified_type = 0x3b,
        partial_unit = 0x3c,
        imported_unit = 0x3d,
        condition = 0x3f,
        shared_type = 0x40,
        type_unit = 0x41,
        rvalue_reference_type = 0x42,
        template_alias = 0x43,
        /// <summary>
        /// lo_user to hi_user is the vendor tag range.
        /// </summary>
        lo_user = 0x4080,
        hi_user = 0xffff,
    }

    /// <summary>
    /// Attribute names (DWARF 2, with the DWARF 3/4 additions).
    /// </summary>
    internal enum DW_ATTRIB : uint
    {
        sibling = 0x01,
        location = 0x02,
        name = 0x03,
        ordering = 0x09,
        byte_size = 0x0b,
        bit_offset = 0x0c,
        bit_size = 0x0d,
        stmt_list = 0x10,
        low_pc = 0x11,
        high_pc = 0x12,
        language = 0x13,
        discr = 0x15,
        discr_value = 0x16,
        visibility = 0x17,
        import = 0x18,
        string_length = 0x19,
        common_reference = 0x1a,
        comp_dir = 0x1b,
        const_value = 0x1c,
        containing_type = 0x1d,
        default_value = 0x1e,
        inline = 0x20,
        is_optional = 0x21,
        lower_bound = 0x22,
        producer = 0x25,
        prototyped = 0x27,
        return_addr = 0x2a,
        start_scope = 0x2c,
        stride_size = 0x2e,
        upper_bound = 0x2f,
        abstract_origin = 0x31,
        accessibility = 0x32,
        address_class = 0x33,
        artificial = 0x34,
        base_types = 0x35,
        calling_convention = 0x36,
        count = 0x37,
        data_member_location = 0x38,
        decl_column = 0x39,
        decl_file = 0x3a,
        decl_line = 0x3b,
        declaration = 0x3c,
        discr_list = 0x3d,
        encoding = 0x3e,
        external = 0x3f,
        frame_base = 0x40,
        friend = 0x41,
        identifier_case = 0x42,
        macro_info = 0x43,
        namelist_item = 0x44,
        priority = 0x45,
        segment = 0x46,
        specification = 0x47,
        static_link = 0x48,
        type = 0x49,
        use_location = 0x4a,
        variable_parameter = 0x4b,
        virtuality = 0x4c,
        vtable_elem_location = 0x4d,
        byte_stride = 0x51,
        ranges = 0x55,
        signature = 0x69,
        data_bit_offset = 0x6b,
        linkage_name = 0x6e,
        /// <summary>
        /// MIPS_linkage_name lies inside the lo_user to hi_user vendor range.
        /// </summary>
        lo_user = 0x2000,
        MIPS_linkage_name = 0x2007,
        hi_user = 0x3fff,
    }

    /// <summary>
    /// Attribute forms: how each value is encoded in .debug_info (DWARF 2 to 5).
    /// </summary>
    internal enum DW_FORM : uint
    {
        addr = 0x01,
        block2 = 0x03,
        block4 = 0x04,
        data2 = 0x05,
        data4 = 0x06,
        data8 = 0x07,
        /// <summary>
        /// Marks a string stored inline and null-terminated, whereas strp holds an offset into
        /// .debug_str.
        /// </summary>
        string_ = 0x08,
        block = 0x09,
        block1 = 0x0a,
        data1 = 0x0b,
        flag = 0x0c,
        sdata = 0x0d,
        strp = 0x0e,
        udata = 0x0f,
        ref_addr = 0x10,
        ref1 = 0x11,
        ref2 = 0x12,
        ref4 = 0x13,
        ref8 = 0x14,
        ref_udata = 0x15,
        /// <summary>
        /// With indirect, the real form code comes before the value as a ULEB128.
        /// </summary>
        indirect = 0x16,
        sec_offset = 0x17,
        exprloc = 0x18,
        /// <summary>
        /// Takes no bytes; the attribute's presence alone means true.
        /// </summary>
        flag_present = 0x19,
        strx = 0x1a,
        addrx = 0x1b,
        ref_sup4 = 0x1c,
        strp_sup = 0x1d,
        data16 = 0x1e,
        line_strp = 0x1f,
        ref_sig8 = 0x20,
        /// <summary>
        /// The value is stored in the abbreviation, not in each entry.
        /// </summary>
        implicit_const = 0x21,
        loclistx = 0x22,
        rnglistx = 0x23,
        ref_sup8 = 0x24,
        strx1 = 0x25,
        strx2 = 0x26,
        strx3 = 0x27,
        strx4 = 0x28,
        addrx1 = 0x29,
        addrx2 = 0x2a,
        addrx3 = 0x2b,
        addrx4 = 0x2c,
    }

    /// <summary>
    /// Location expression operations (DWARF 2). lit, reg and breg stand for 32 codes each.
    /// </summary>
    internal enum DW_OP : byte
    {
        addr = 0x03,
        deref = 0x06,
        const1u = 0x08,
        const1s = 0x09,
        const2u = 0x0a,
        const2s = 0x0b,
        const4u = 0x0c,
        const4s = 0x0d,
        const8u = 0x0e,
        const8s = 0x0f,
        constu = 0x10,
        consts = 0x11,
        dup = 0x12,
        drop = 0x13,
        over = 0x14,
        pick = 0x15,
        swap = 0x16,
        rot = 0x17,
        xderef = 0x18,
        abs = 0x19,
        and = 0x1a,
        div = 0x1b,
        minus = 0x1c,
        mod = 0x1d,
        mul = 0x1e,
        neg = 0x1f,
        not = 0x20,
        or = 0x21,
        plus = 0x22,
        plus_uconst = 0x23,
        shl = 0x24,
        shr = 0x25,
        shra = 0x26,
        xor = 0x27,
        bra = 0x28,
        eq = 0x29,
        ge = 0x2a,
        gt = 0x2b,
        le = 0x2c,
        lt = 0x2d,
        ne = 0x2e,
        skip = 0x2f,
        /// <summary>
        /// Only the ends of each 32-code run are named: lit0 + n is code 0x30 + n, so lit5 is 0x35,
        /// and the reg and breg runs work the same way.
        /// </summary>
        lit0 = 0x30,
        lit31 = 0x4f,
        reg0 = 0x50,
        reg31 = 0x6f,
        breg0 = 0x70,
        breg31 = 0x8f,
        regx = 0x90,
        fbreg = 0x91,
        bregx = 0x92,
        piece = 0x93,
        deref_size = 0x94,
        xderef_size = 0x95,
        nop = 0x96,
    }

    /// <summary>
    /// LEB128 variable-length numbers: 7 bits a byte, low group first, the top bit set on every
    /// byte but the last.
    /// </summary>
    internal static class Leb
    {
        /// <returns>The index past the number.</returns>
        public static uint DecodeULeb128(byte[] data, uint idx, out ulong value)
        {
            // Example: the bytes E5 8E 26 give 0x65 + (0x0E << 7) + (0x26 << 14) = 624485, and the
            // method returns idx + 3.
            value = 0;
            int shift = 0;
            byte b;
            do
            {
                b = data[idx++];
                // Groups beyond bit 63 are consumed but dropped, so an over-long number keeps its
                // low 64 bits. A number running past the array end throws
                // IndexOutOfRangeException.
                if (shift < 64)
                    value |= (ulong)(b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return idx;
        }

        public static uint DecodeULeb128(byte[] data, uint idx, out uint value)
        {
            ulong v;
            idx = DecodeULeb128(data, idx, out v);
            // Keeps only the low 32 bits of the 64-bit result.
            value = (uint)v;
            return idx;
        }

        /// <summary>
        /// The sign is the top bit of the last group, e.g. 0x7F is -1.
        /// </summary>
        public static uint DecodeSLeb128(byte[] data, uint idx, out long value)
        {
            value = 0;
            int shift = 0;
            byte b;
            do
            {
                b = data[idx++];
                if (shift < 64)
                    value |= (long)(b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            // Sign extension fills every bit above the last group. For 80 7F, value is 0x3F80 and
            // shift is 14 after the loop; bit 0x40 is set, so value becomes -128.
            if (shift < 64 && (b & 0x40) != 0)
                value |= -1L << shift;
            return idx;
        }
    }
}
