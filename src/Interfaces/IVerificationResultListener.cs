using System.Collections.Generic;

namespace Fenbevel.Interfaces {
    public interface IVerificationResultListener {
        /// <summary>
        /// errLlst holds the mismatching bytes; biterrs is a bit-level error count.
        /// </summary>
        void onResult(List<VError> errLlst, int biterrs);
    }
}
