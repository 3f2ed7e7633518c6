/*
 * Runs one background worker that takes SmallInfoMap items from a queue shared with producer
 * threads and guarded by locker. The worker calls ProcSmall on each item and then the SmallMapDone
 * callback, both on the worker thread. Producers may call AddSmall at any time; the worker polls
 * the queue about every millisecond instead of blocking. Start creates a fresh queue and starts
 * the thread. Stop sets the stop flag, waits a bounded time for the thread to exit and discards
 * pending items. _IsRuning is set and cleared by the worker itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using Sense.Algorithm.Comm;
using System.Runtime.InteropServices;

namespace Sense.Algorithm.SolidWelding
{
    //步骤处理线程
    public class MThread
    {
        //处理线程
        private Thread _threadRun = null;
        private AutoResetEvent _newCmdEvent = null;
        /// <summary>
        /// Written by Stop and read by the worker at the top of each pass, so a stop takes effect
        /// only after the current item's ProcSmall and callback return.
        /// </summary>
        private bool _StopFlag;
        private bool _IsRuning;

        /// <summary>
        /// Read and cleared only under locker, by ReqListCount, ClearReq, GetReqList and GetCmd.
        /// </summary>
        private List<ICmd> ReqList = null;
        private ICmd[] ReqArray = null;
        /// <summary>
        /// Fixes the length of ReqArray and SmallArray. Start and Stop replace ReqArray with a new
        /// empty array of this size.
        /// </summary>
        private int MAX_Array = 100;
        private SmallInfoMap[] SmallArray = null;
        private object locker = new object();

        /// <summary>
        /// Filled by AddSmall and drained by ProcRun, both under locker. Start and Stop replace it
        /// with an empty queue, dropping any item not yet taken.
        /// </summary>
        private Queue<SmallInfoMap> SmallQueue = null;

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        public static extern int GetCurrentThreadId();

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessorNumber")]
        public static extern int GetCurrentProcessorNumber();

        public MThread()
        {
            ReqList = new List<ICmd>();
            ReqArray = new ICmd[MAX_Array];
            SmallQueue = new Queue<SmallInfoMap>();
            _threadRun = null;
            _newCmdEvent = new AutoResetEvent(false);
            TName = "";
            _StopFlag = false;
            _IsRuning = false;
            SmallArray = new SmallInfoMap[MAX_Array];
        }
        public bool IsRuning
        {
            get
            {
                return _IsRuning;
            }
        }
        public string TName
        {
            get;set;
        }

        public void Notify()
        {
            if (_newCmdEvent != null)
            {
                _newCmdEvent.Set();
            }
        }

        public void AddReq(ICmd req)
        {
        }

        /// <summary>
        /// The map is processed later on the worker thread. If no worker is running, it stays
        /// queued until Start or Stop replaces the queue.
        /// </summary>
        public void AddSmall(SmallInfoMap smalls)
        {
            lock (locker)
            {
                SmallQueue.Enqueue(smalls);
            }
        }

        private int ReqListCount
        {
            get
            {
                int result = 0;
                lock (locker)
                {
                    result = ReqList.Count;
                }

                return result;
            }
        }
        private void ClearReq()
        {
            lock (locker)
            {
                ReqList.Clear();
            }
        }

        /// <summary>
        /// Copies the list and clears it in one locked step, so a command added by another thread
        /// in between is neither lost nor returned twice.
        /// </summary>
        private List<ICmd> GetReqList()
        {
            List<ICmd> result = new List<ICmd>();
            lock (locker)
            {
                for (int k = 0; k < ReqList.Count; k++)
                {
                    result.Add(ReqList[k]);
                }
                ReqList.Clear();
            }
            return result;
        }
        /// <summary>
        /// Returns the first command whose ProcDone is false, or null if none is pending. Done
        /// entries passed on the way are set to null, with a GC.Collect after each, but stay in the
        /// list, so its length does not shrink.
        /// </summary>
        private ICmd GetCmd()
        {
            ICmd result = null;
            lock (locker)
            {
                for (int i = 0; i < ReqList.Count; i++)
                {
                    if (ReqList[i] != null)
                    {
                        if (!ReqList[i].ProcDone)
                        {
                            result = ReqList[i];
                            break;
                        }
                        ReqList[i] = null;
                        GC.Collect();
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns true when it starts the thread, false when one is still running. Restarting is
        /// only possible after Stop, once the previous worker has exited.
        /// </summary>
        public bool Start()
        {
            bool result = false;
            // The worker sets _IsRuning only once it begins, so just after Start the flag can
            // still be false. The IsAlive test covers that window and blocks a second Start.
            if (!_IsRuning && (_threadRun == null || !_threadRun.IsAlive))
            {
                _StopFlag = false;
                ClearReq();
                ReqArray = new ICmd[MAX_Array];
                SmallQueue = new Queue<SmallInfoMap>();
                _threadRun = new Thread(new ThreadStart(ProcRun));
                _threadRun.Priority = ThreadPriority.AboveNormal;
                if (TName != null && TName.Length > 0)
                {
                    _threadRun.Name = TName;
                }
                _threadRun.Start();
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Asks the worker to stop, then waits up to nWait ms, measured by TimeCount, for it to
        /// exit. On .NET 6, Thread.Abort throws PlatformNotSupportedException; the catch logs it
        /// and the state is kept until the worker has left its job and exited, so a later Start
        /// cannot start a second worker beside it.
        /// </summary>
        public void Stop(long nWait = 200)
        {
            _StopFlag = true;
            Notify();

            try
            {
                if (_threadRun != null)
                {
                    if (nWait > 0)
                    {
                        // Each pass notifies, joins twice for 1 ms and sleeps 1 ms. The wait
                        // therefore ends a few milliseconds after the thread exits, or just after
                        // nWait ms. With nWait at 0 or below, nothing waits and no abort is tried.
                        TimeCount time = new TimeCount();
                        bool waithret = true;
                        while (true)
                        {
                            Notify();
                            if (time.GetTime() > nWait)
                            {
                                //防止线程退出太慢导致卡住
                                break;
                            }

                            waithret = _threadRun.Join(1);
                            //中途可能会被设置为null,这种情况需要在试试
                            if (_threadRun != null)
                            {
                                waithret = waithret && _threadRun.Join(1);
                            }
                            Thread.Sleep(1);
                            if (waithret)
                            {
                                break;
                            }
                        }

                        if (_threadRun.IsAlive)
                        {
                            _threadRun.Abort();
                        }
                    }
                }
                // These resets run only when nothing above threw. If the abort attempt throws,
                // pending maps stay queued until the next Start.
                ClearReq();
                ReqArray = new ICmd[MAX_Array];
                SmallQueue = new Queue<SmallInfoMap>();
                GC.Collect();
            }
            catch (Exception err)
            {
                AppLog.Error("处理线程(" + TName + ")退出异常", err);
            }
            finally
            {
                if (_threadRun == null || !_threadRun.IsAlive)
                {
                    _threadRun = null;
                    _IsRuning = false;
                }
            }
        }
        /// <summary>
        /// Takes at most one map per pass under the lock and processes it outside the lock, so
        /// AddSmall is never blocked by ProcSmall. Exceptions from ProcSmall or the callback are
        /// logged and the loop continues.
        /// </summary>
        public void ProcRun()
        {
            var lastTimeProc = DateTime.Now;

            AppLog.Info("处理线程(" + TName + ")启动");
            _IsRuning = true;
            while (true)
            {
                if (_StopFlag)
                {
                    AppLog.Debug("处理线程(" + TName + ")请求停止:" + TName);
                    break;
                }
                try
                {
                    SmallInfoMap smalls = null;
                    lock (locker)
                    {
                        if (SmallQueue.Count > 0)
                        {
                            smalls = SmallQueue.Dequeue();
                        }
                    }

                    if (smalls != null)
                    {
                        smalls.ProcSmall();
                        if (SmallMapDone != null)
                        {
                            SmallMapDone(smalls);
                        }
                    }
                   
                }
                catch (Exception err1)
                {
                    AppLog.Error("ProcRun Error:" + err1.ToString());
                }
                finally
                {
                    //这里取消等待消息直接进行下一个轮询,为了提升效率,
                    //容易造成CPU不停的运行，因此设置一个耗时1MS
                    Thread.Sleep(1);
                }
            }
            // Clearing both flags lets Stop's finally block and a later Start see the worker as
            // stopped.
            _IsRuning = false;
            _StopFlag = false;
            AppLog.Info("处理线程(" + TName + ")退出");
        }

        #region 事件
        //命令的回调事件
        public CmdDoneHandler CmdDone = null;

        /// <summary>
        /// Invoked on the worker thread after each ProcSmall that returns normally; when it is null
        /// the call is skipped.
        /// </summary>
        public SmallMapDoneHandler SmallMapDone = null;
      
        #endregion
    }
}
