// Stand-in for the EPLAN host's Eplan.EplApi.Base.SafetyPoint: the bracket around a set of changes
// that EPLAN can undo as one step. Here it only marks whether the changes were committed.
using System;

namespace Eplan.EplApi.Base
{
    public class SafetyPoint : IDisposable
    {
        public bool IsCommitted { get; private set; }

        public static SafetyPoint Create()
        {
            return new SafetyPoint();
        }

        public void Commit()
        {
            IsCommitted = true;
        }

        public void Dispose()
        {
        }
    }
}
