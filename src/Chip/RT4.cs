/*
 * Chip with memory size 0x4000/8 = 2048 bytes and HiAddr 0xF8, handed to the IC1645 base together
 * with the programmer and log.
 */
using Fenbevel.Hardware;
using Fenbevel.Loggers;
using System;

namespace Fenbevel.Chip {
    public class RT4 : IC1645 {
        private const int RT4_MEM_SIZE = 0x4000;
        private const byte RT4_START_ADDR = 0xf8;

        public RT4(IProgrammator programmator, Ilog log) : base(programmator, log) { 
            this.MemSize = RT4_MEM_SIZE/8;
            this.HiAddr = RT4_START_ADDR;
            this.Memory = new byte[MemSize];
        }
    }
}
