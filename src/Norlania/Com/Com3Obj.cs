using System.Threading;

namespace Norlania.Com
{
    public static class Com3Obj
    {
        /// <summary>
        /// 통신객체 제어 잠금장치
        /// </summary>
        private static readonly object ComLock = new object();

        /// <summary>
        /// 공유된 통신객체정보
        /// </summary>
        private static Norlania.Com.ComV3 ComObj;

        /// <summary>
        /// 공유된 통신객체 연결상태
        /// </summary>
        private static volatile bool ComConnected = false;

        /// <summary>
        /// 독점 사용 플래그 (0=free, 1=busy). Interlocked 로 원자적 CAS 수행.
        /// </summary>
        private static int ExclusiveFlag = 0;

        public delegate T LockedComProcedure<T>(Norlania.Com.ComV3 com);
        public delegate T UnconnectedProcedure<T>();

        public static bool IsConnected()
        {
            return ComConnected;
        }

        /// <summary>
        /// 독점 사용권 획득 시도. 이미 다른 호출자가 사용 중이면 false.
        /// </summary>
        public static bool TryBeginExclusive()
        {
            // Only the caller that changes the flag from 0 to 1 gets true; concurrent callers see
            // 1 and get false without blocking.
            return Interlocked.CompareExchange(ref ExclusiveFlag, 1, 0) == 0;
        }

        /// <summary>
        /// 독점 사용권 해제. TryBeginExclusive 성공 시 반드시 짝으로 호출 (예: try/finally).
        /// </summary>
        public static void EndExclusive()
        {
            // Clears the flag unconditionally, even if this caller never acquired it, so it must
            // be called only after a successful TryBeginExclusive.
            Interlocked.Exchange(ref ExclusiveFlag, 0);
        }

        /// <summary>
        /// 현재 독점 사용 중인지.
        /// </summary>
        public static bool IsBusy()
        {
            // Reports the flag only; a result of false does not reserve the link.
            return ExclusiveFlag != 0;
        }

        /// <summary>
        /// 잠금장치 확인 후 공유 통신객체에 대한 제어권을 얻는 메소드
        /// </summary>
        public static T ExecUnderLock<T>(LockedComProcedure<T> ex)
        {
            lock (ComLock)
            {
                // The procedure receives ComObj as it is, which is null before Initialize or after
                // Disconnect.
                return ex(ComObj);
            }
        }

        /// <summary>
        /// 잠금 후 공유 통신객체 상태를 체크하여 상황에 따른 제어권을 얻는 메소드.
        /// </summary>
        public static T ExecLockedEx<T>(LockedComProcedure<T> connected, UnconnectedProcedure<T> disconnected)
        {
            lock (ComLock)
            {
                // The connected flag is checked inside the lock, so the choice between the two
                // procedures and the connected call are made under the same lock.
                if (ComConnected)
                {
                    return connected(ComObj);
                }
                return disconnected();
            }
        }

        /// <summary>
        /// 공유 통신객체 초기화 메소드
        /// </summary>
        public static void Initialize(Norlania.Com.ComV3 obj)
        {
            // Disposes the current link before storing the new one, so any earlier link is closed
            // here; passing the same instance again would dispose the object that then stays
            // stored.
            lock (ComLock)
            {
                ComObj?.Dispose();
                ComObj = obj;
            }
        }

        public static void SetConnected()
        {
            ComConnected = true;
        }

        /// <summary>
        /// 공유 통신객체 연결해제 및 초기화 메소드
        /// </summary>
        public static void Disconnect()
        {
            lock (ComLock)
            {
                ComObj?.Dispose();
                ComObj = null;
                ComConnected = false;
            }
        }

        /// <summary>
        /// tracing N byte 값 리턴 메서드
        /// </summary>
        public static int TracingNByte()
        {
            lock (ComLock)
            {
                // Returns 1 when no link is set.
                return ComObj == null ? 1 : ComObj.TracingNByte;
            }
        }

        /// <summary>
        /// 통신객체가 시리얼 객체인지 여부를 리턴하는 메소드
        /// </summary>
        public static bool IsSerial()
        {
            lock (ComLock)
            {
                return ComObj != null && ComObj.IsSerial();
            }
        }
    }
}
