/*
 * Parses an Intel HEX file into MaskByte entries, one per data byte at its absolute address.
 * ReadMaskFromHex opens the file through FileOpen, walks the records line by line, and then sets
 * MaskMaxAddr from the last entry; MaskOffset keeps the last extended address seen.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralrono
{
    //Класс для чтения файла с маской
    class HexAdaptor
    {
        private string _pathToHex;
        private FileStream _hexFile;

        public uint MaskOffset { get; private set; }
        private uint _maskMaxAddr;
        public uint MaskMaxAddr { get { return _maskMaxAddr; } }

        public HexAdaptor(string filename)
        {
            _pathToHex = filename;
        }

        private bool FileOpen()
        {
            try
            {
                _hexFile = new FileStream(_pathToHex, FileMode.Open, FileAccess.Read);
            }
            catch (IOException)
            {
                // Any IOException on opening, not only a missing file, is rethrown as
                // FileNotFoundException with the path; otherwise FileOpen returns true.
                throw new FileNotFoundException(_pathToHex);
            }
            return true;
        }

        public List<MaskByte> ReadMaskFromHex()
        {
            bool convErr = false;
            List<MaskByte> byteMask = new List<MaskByte>();
            if (FileOpen())
            {
                StreamReader reader = new StreamReader(_hexFile);
                string line;

                uint maskOffset = 0;
                try
                {
                    while ((line = reader.ReadLine()) != null)
                    {
                        // A line without ':' clears the collected bytes and closes the reader, so
                        // the next ReadLine throws and the catch below ends parsing.
                        if (line[0] != ':')
                        {
                            byteMask.Clear();
                            reader.Close();
                        }

                        // Record fields by character position, all hex: count at 1-2, address at
                        // 3-6, type at 7-8, data from 9.
                        string str_b;
                        str_b = line.Substring(7, 2);
                        byte type_b = byte.Parse(str_b, System.Globalization.NumberStyles.HexNumber);
                        str_b = line.Substring(1, 2);
                        byte size_b = byte.Parse(str_b, System.Globalization.NumberStyles.HexNumber);
                        str_b = line.Substring(3, 4);
                        ushort addr_s = ushort.Parse(str_b, System.Globalization.NumberStyles.HexNumber);
                        switch (type_b)
                        {
                            case 4:
                                str_b = line.Substring(9, size_b * 2);
                                // Type 4 sets the upper 16 address bits: data "0001" gives an
                                // offset of 0x10000 for the data records that follow.
                                maskOffset = uint.Parse(str_b, System.Globalization.NumberStyles.HexNumber) << 16;
                                MaskOffset = maskOffset;
                                break;
                            case 0:
                                str_b = line.Substring(9, size_b * 2);
                                byte[] msk = new byte[size_b];
                                for (int j = 0; j < size_b; j++)
                                {
                                    msk[j] = byte.Parse(str_b.Substring(j * 2, 2), System.Globalization.NumberStyles.HexNumber);
                                    // With that offset, a type 0 record with count 03 at address
                                    // 0100 yields entries at 0x10100, 0x10101 and 0x10102.
                                    byteMask.Add(new MaskByte((uint)(addr_s + maskOffset + j), msk[j]));
                                }
                                break;
                            case 1:
                                convErr = true;
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                }
                reader.Close();
            }

            // Entries are kept only if a type 1 record was reached. Any parse exception, such as
            // one from an empty line, silently stops the loop, and without that record the result
            // is empty.
            if (!convErr)
                byteMask.Clear();

            if(byteMask.Count > 0)
                _maskMaxAddr = byteMask[byteMask.Count - 1].GetAddr();

            return byteMask;
        }
    }
}
