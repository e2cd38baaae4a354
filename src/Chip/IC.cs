using System;

namespace Fenbevel.Chip {
    /// <summary>
    /// Operations on one chip; Stop ends a running operation.
    /// </summary>
    public interface IC {
        byte Number { get; }
        bool IsChecked { get; }
        bool IsLoaded { get; }
        bool IsRunning { get; }
        void Read();
        void Write();
        void Verify();
        void Stop();
    }
}

namespace Fenbevel.Hardware {
    /// <summary>
    /// Thrown by nothing: Write and Read throw Fenbevel.InterruptException when the run flag is
    /// cleared part way through.
    /// </summary>
    class InterruptException : Exception {

    }
}
