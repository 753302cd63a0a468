/*
 * Loads a firmware image into a buffer padded with 0xFF up to a multiple of 256 bytes. Its first
 * 16 bytes are parsed as a header whose CRC and signature the flasher compares with the board.
 */
using System;
using System.IO;

namespace UpdateDialog
{
    public class F28UpdateFile
    {
        public F28Head Head;
        public byte[] Image;
        public UInt32 ImageSize;

        Target.Network Net;

        public F28UpdateFile(string filename, Target.Network net)
        {
            Net = net;

            FileStream f = File.OpenRead(filename);
            FileInfo fi = new FileInfo(filename);

            ImageSize = (uint)fi.Length;
            // Rounds the size up to the next multiple of 256: a 1000-byte file gives 1024, and a
            // 1024-byte file stays 1024.
            if ((ImageSize & 0xFF) != 0) ImageSize = (ImageSize & 0xFFFFFF00) + 0x100;

            Image = new byte[ImageSize];
            for (int i = 0; i < Image.Length; i++) Image[i] = 0xFF;
            f.Read(Image, 0, (int)fi.Length);

            f.Close();

            Head = new F28Head(Image);
        }
    }

    public class F28Head
    {
        public UInt16 Crc;
        public UInt16 Sign;
        public byte[] dummy = new byte[12];
        public F28Head(byte[] image)
        {
            Crc = Norlania.Binutils.GetU16(image, 0, true);
            Sign = Norlania.Binutils.GetU16(image, 2, true);

            for (int i = 0; i < 12; i++) dummy[i] = image[i + 4];
        }
    }
}
