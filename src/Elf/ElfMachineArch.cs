/*
 * Derives a target's data-type layout from a parsed ELF header: byte order comes from the header's
 * encoding field, and type sizes, allocation unit and char packing come from a per-machine table
 * in the constructor. Type sizes are counted in allocation units, so a type's byte size is its
 * unit count times AllocationUnit. The read-only properties expose these values, and ToString
 * prints them followed by the header dump.
 */
using System;
using System.Text;

namespace Elf
{
    class ElfMachineArch : IMachineArch
    {
        /// <summary>
        /// The field initializers hold a 32-bit byte-addressed layout, and any field a machine case
        /// does not assign keeps it; for example, the C2000 case leaves char_pack false.
        /// </summary>
        bool char_pack = false;
        bool texas_floatingpoint = false;
        byte alloc_unit = 1;
        byte sizeof_char = 1;
        byte sizeof_short = 2;
        byte sizeof_int = 4;
        byte sizeof_long = 4;
        bool bigendian = true;     
        string arch_name;
        Header head;
        
        public ElfMachineArch(Header h)
        {
            head = h;
            // Only ELFDATA2MSB gives big endian, and every other encoding value is treated as
            // little endian.
            bigendian = (h.EiEncoding == Header.EI_ENCODING.ELFDATA2MSB) ? true : false;
            switch (h.EMachine)
            {

                case Header.EMACHINE.ELF_EM_PPC:
                    char_pack = false;
                    alloc_unit = 1;
                    sizeof_char = 1;
                    sizeof_short = 2;
                    sizeof_int = 4;
                    sizeof_long = 4;
                    arch_name = "PowerPC";
                    break;

                // On these machines one unit is two bytes, so char, short and int each take 2
                // bytes and long takes 4. Only the E variant turns on char packing.
                case Header.EMACHINE.ELF_EM_56800:
                case Header.EMACHINE.ELF_EM_56800E:
                    alloc_unit = 2;
                    sizeof_char = 1;
                    sizeof_short = 1;
                    sizeof_int = 1;
                    sizeof_long = 2;

                    // Both machine values share the size table above and differ only in char
                    // packing and the reported name.
                    if (h.EMachine == Header.EMACHINE.ELF_EM_56800E)
                    {
                        char_pack = true;
                        arch_name = "DSP56800/E";
                    }
                    else
                        arch_name = "DSP56800";
                    break;

                case Header.EMACHINE.ELF_EM_TI_C2000:
                    alloc_unit = 2;
                    sizeof_char = 1;
                    sizeof_short = 1;
                    sizeof_int = 1;
                    sizeof_long = 2;

                    arch_name = "C2800";
                    break;

                case Header.EMACHINE.ELF_EM_ARM:
                    char_pack = false;
                    alloc_unit = 1;
                    sizeof_char = 1;
                    sizeof_short = 2;
                    sizeof_int = 4;
                    sizeof_long = 4;
                    arch_name = "Arm";
                    break;
                    
                case Header.EMACHINE.ELF_EM_TRICORE:
                    char_pack = false;
                    alloc_unit = 1;
                    sizeof_char = 1;
                    sizeof_short = 2;
                    sizeof_int = 4;
                    sizeof_long = 4;
                    arch_name = "Tricore";
                    break;

                case Header.EMACHINE.ELF_EM_386:
                case Header.EMACHINE.ELF_EM_486:
                    char_pack = false;
                    alloc_unit = 1;
                    sizeof_char = 1;
                    sizeof_short = 2;
                    sizeof_int = 4;
                    sizeof_long = 4;
                    arch_name = "Intel x86";
                    break;

                // A machine value not listed here makes construction throw, which also aborts File
                // parsing right after the header is read.
                default:
                    throw new Exception(string.Format("ELF: unknown eMachine={0}", head.EMachine));
            }
            
        }

        public byte AllocationUnit { get { return alloc_unit; } }
        public byte SizeofChar { get { return sizeof_char; } }
        public byte SizeofShort { get { return sizeof_short; } }
        public byte SizeofInt { get { return sizeof_int; } }
        public byte SizeofLong { get { return sizeof_long; } }
        /// <summary>
        /// The pointer size is reported as the long size for every architecture, and ToString
        /// prints it the same way.
        /// </summary>
        public byte SizeofPtr { get { return sizeof_long; } }
        public bool BigEndian { get { return bigendian; } }
        public bool TexasFloatingPoint { get { return texas_floatingpoint; } }
        public bool CharPacking { get { return char_pack; } }
        public string ArchName { get { return arch_name; } }
        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            // The first line gives the name and byte order, and each following line pairs a unit
            // count with its byte size.
            s.AppendFormat("Architecture: {0} ({1})\r\n", arch_name, (bigendian) ? "big endian" : "little endian");
            s.AppendFormat(" Allocation unit: 1au = {0} bytes\r\n", alloc_unit);
            // For DSP56800, for example, this prints 1 au and 2 bytes for char, and the long line
            // shows 2 au and 4 bytes.
            s.AppendFormat(" sizeof(char): {0} au - {1} bytes\r\n", sizeof_char, sizeof_char * alloc_unit);
            s.AppendFormat(" sizeof(short): {0} au - {1} bytes\r\n", sizeof_short, sizeof_short * alloc_unit);
            s.AppendFormat(" sizeof(int): {0} au - {1} bytes\r\n", sizeof_int, sizeof_int * alloc_unit);
            s.AppendFormat(" sizeof(long): {0} au - {1} bytes\r\n", sizeof_long, sizeof_long * alloc_unit);
            s.AppendFormat(" sizeof(void*): {0} au - {1} bytes\r\n", sizeof_long, sizeof_long * alloc_unit);
            s.Append("\r\n");
            // The full header dump is appended after a blank line, so the output mixes the layout
            // and raw header fields.
            s.AppendFormat("{0}\r\n", head.ToString());
            return s.ToString();
        }

    }

}
