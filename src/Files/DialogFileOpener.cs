/*
 * Lets the user pick a .bin or .hex file in an open dialog and turns it into a byte array. Hex
 * files go through Ralrono.HexAdaptor into an array spanning address 0 to the highest address;
 * anything else is read raw.
 */
using Microsoft.Win32;
using Fenbevel.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;

namespace Fenbevel.Files {
    class DialogFileOpener : IFileOpener {
        private bool getBytesFromFile(string path, ref byte[] bytes) {
            // Hex is chosen by a substring match on the whole path, so "a.hex.bin" counts as hex
            // while "a.Hex" is read raw.
            bool retval = (path.IndexOf(".HEX") != -1) || path.IndexOf(".hex") != -1;
            if(retval) {
                Ralrono.HexAdaptor adaptor = new Ralrono.HexAdaptor(path);
                List<Ralrono.MaskByte> memList = adaptor.ReadMaskFromHex();
                // Addresses the file leaves out stay zero.
                byte[] memArr = new byte[adaptor.MaskMaxAddr + 1];
                for(int i = 0; i < memList.Count; i++) {
                    var mm = memList[i];
                    memArr[mm.GetAddr()] = mm.GetValue();
                }
                bytes = memArr;
            } else {
                FileStream stream = null;
                retval = true;
                // An open failure of any kind just yields false.
                try {
                    stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                } catch(Exception) {
                    retval = false;
                }
                if(retval) {
                    using(stream) {
                        byte[] bts = new byte[stream.Length];
                        // The whole file is read in one Read; a short read counts as failure and
                        // leaves bytes unset.
                        retval = stream.Read(bts, 0, bts.Length) == bts.Length;
                        if(retval) {
                            bytes = bts;
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// name and bytes change only on full success; a cancelled dialog or an unreadable file
        /// returns false and leaves both as given.
        /// </summary>
        public bool Open(ref string name, ref byte[] bytes) {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "(*.bin)|*.bin|(*.hex)|*.hex";
            string path = string.Empty;
            byte[] data = null;
            bool isopenned = false;
            if(dialog.ShowDialog() == true) {
                path = dialog.FileName;
                isopenned = true;
            }
            if(isopenned) {
                isopenned = getBytesFromFile(path, ref data);
            }
            if(isopenned) {
                name = path;
                bytes = data;
            }
            return isopenned;
        }
    }
}
