using System.Collections.Generic;

namespace Fenbevel.Interfaces {
    public interface IVerificationResultListener {
        /// <summary>
        /// errList holds the mismatching bytes; biterrs is a bit-level error count.
        /// </summary>
        void onResult(List<VError> errList, int biterrs);
    }
}
