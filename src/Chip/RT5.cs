/*
 * Same shape as RT4, but with 0x10000/8 = 8192 bytes of memory and HiAddr 0, passed to IC1645 with
 * programmer and log.
 */
using Fenbevel.Hardware;
using Fenbevel.Loggers;
using System;

namespace Fenbevel.Chip {
    public class RT5 : IC1645 {
        private const int RT5_MEM_SIZE = 0x10000;
        private const byte RT5_START_ADDR = 0x0;

        public RT5(IProgrammator programmator, Ilog log) : base(programmator, log) { 
            this.MemSize = RT5_MEM_SIZE/8;
            this.HiAddr = RT5_START_ADDR;
            this.Memory = new byte[MemSize];
        }
    }
}
