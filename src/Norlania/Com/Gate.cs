/*
 * Two IHilComGate implementations run a caller's operation against a ComV3 connection, or return
 * the caller's fallback result when there is none. A progress holder for background work sits
 * beside them.
 */
using System;

namespace Norlania.Com
{
    // Gate for single-packet exchanges and whole multi-packet target commands.
    public class HilComGateTarget : IHilComGate
    {
        private readonly ComV3 Com;
        public HilComGateTarget(ComV3 com) { Com = com; }

        /// <summary>
        /// The target lock is held for exactly the one call, and the finally releases it even when
        /// op throws. The disconnected path never takes the lock.
        /// </summary>
        public T ExecPacket<T>(Func<ComV3, T> op, Func<T> if_disconnected)
        {
            if (Com == null) return if_disconnected();
            Target.Target.Ext_ComLock();
            try { return op(Com); }
            finally { Target.Target.Ext_ComUnlock(); }
        }

        /// <summary>
        /// Unlike ExecPacket, no lock is taken around op here.
        /// </summary>
        public T ExecTarget<T>(Func<ComV3, T> op, Func<T> if_disconnected)
        {
            if (Com == null) return if_disconnected();
            return op(Com);
        }
    }

    // Both sides run under Com3Obj.ExecLockedEx.
    public class HilComGateCom3 : IHilComGate
    {
        /// <summary>
        /// ExecPacket and ExecTarget behave identically here; the anonymous delegates only wrap op
        /// and if_disconnected.
        /// </summary>
        public T ExecPacket<T>(Func<ComV3, T> op, Func<T> if_disconnected)
        {
            return Com3Obj.ExecLockedEx<T>(
                delegate(ComV3 com) { return op(com); },
                delegate { return if_disconnected(); }
            );
        }

        public T ExecTarget<T>(Func<ComV3, T> op, Func<T> if_disconnected)
        {
            return Com3Obj.ExecLockedEx<T>(
                delegate(ComV3 com) { return op(com); },
                delegate { return if_disconnected(); }
            );
        }
    }
	
	
	// Progress holder for background operations (percent and description).
    public class HilProgressState
    {
        private volatile int _percent;
        private volatile string _desc = "";

        public int Percent { get { return _percent; } set { _percent = value; } }
        public string Desc { get { return _desc; } set { _desc = value; } }

        /// <summary>
        /// Volatile makes each field's latest value visible to other threads. The two writes are
        /// separate, so a reader can see a new percent with the previous text.
        /// </summary>
        public void Set(int percent, string desc) { _percent = percent; _desc = desc; }
    }
}
