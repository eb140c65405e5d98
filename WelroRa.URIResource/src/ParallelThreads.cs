/*
 * Splits an IList<T> into contiguous index ranges, one per worker thread, and runs a
 * caller-supplied function over them on background threads, keeping results in a separate list for
 * each thread. runAllItemThreads calls the function once per item, while runAllListThreads calls
 * it once per range with that range's bounds. Both build the ranges with
 * buildParallelThreadDataIndex and start each thread with its position as the argument, and that
 * position selects both its range and its result list. A caller starts a run, waits with
 * waitforAllThreadsExit, then gathers the output with RetrieveParallelThreadResult, which
 * concatenates the per-thread lists in thread order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
namespace WelroRa.URIResource
{
    public class ParallelThreads<T, R>
    {
        protected List<Thread> _threadList;        // 多线程对象列表
        protected IList<T> _threadListData;        // 多线程数据对象
        protected List<ParallelThreadDataIndex> _threadListDataIndex;   // 多线程数据对象索引
        /// <summary>
        /// One result list per thread, created for the constructor's thread count; each worker adds
        /// only to the list at its own thread index, so no two workers write to the same list.
        /// </summary>
        protected List<List<R>> _threadListResult;        // 多线程数据结果集对象
        protected HeartTick _heartTick;            // 时钟对象
        public HeartTick Heart
        {
            get { return _heartTick; }
        }

        /// <summary>
        /// Number of workers for the next run; a run over fewer items than this sets it to 1, and
        /// that value stays for later runs on this instance.
        /// </summary>
        private int _threadCount = 0;           // 并行线程数

        private ItemThreadFunction _itemThreadFunction = null;        // 子项回调方法接口
        private ItemThreadProgress _itemThreadProgress = null;        // 子项进度循环接口
        private ItemThreadCanceled _itemThreadCanceled = null;        // 子项取消接口
        private ListThreadFunction _listThreadFunction = null;        // 列表回调方法接口

        /// <summary>
        /// Items processed by all workers in an item run, incremented atomically and passed to the
        /// progress callback.
        /// </summary>
        private Int64 _totalcount = 0;                      //统计个数
        /// <summary>
        /// Set by waitforAllThreadsExit(true); item workers check it before each item and stop when
        /// it is set.
        /// </summary>
        private Boolean _cancelThreadWorking = false;       // 取消多线程工作

        public ParallelThreads(int paralleledThreadCount)
        {
            _threadCount = paralleledThreadCount;
            _threadList = new List<Thread>(_threadCount);
            _threadListData = new List<T>();
            _threadListResult = new List<List<R>>();
            for (int i = 0; i < _threadCount; i++) _threadListResult.Add(new List<R>());
            _heartTick = new HeartTick();
        }
        public ParallelThreads()
            : this(4)
        {
        }
        public class ParallelThreadDataIndex
        {
            // 在数据对象中，起始索引
            public int SIndex
            {
                set { _s_index = value; }
                get { return _s_index; }
            }
            private Int32 _s_index;

            // 在数据对象中，截至索引
            public Int32 EIndex
            {
                set { _e_index = value; }
                get { return _e_index; }
            }
            private Int32 _e_index;
        }
        /// <summary>
        /// Returns half-open ranges [SIndex, EIndex). With one thread there is a single range [0,
        /// all); otherwise there are _threadCount-1 ranges of all/_threadCount items and a last
        /// range for the rest. Example: all=10 with 4 threads gives avg 2 and [0,2), [2,4), [4,6),
        /// then [6,10).
        /// </summary>
        public List<ParallelThreadDataIndex> buildParallelThreadDataIndex(Int32 all)
        {
            List<ParallelThreadDataIndex> ls = new List<ParallelThreadDataIndex>();
            if (_threadCount == 1)
            {
                ParallelThreadDataIndex index = new ParallelThreadDataIndex();
                index.SIndex = 0;
                index.EIndex = all;
                ls.Add(index);
            }
            else
            {
                Int32 avg = (all / _threadCount);
                ParallelThreadDataIndex index = new ParallelThreadDataIndex();
                for (int i = 0; i < (_threadCount - 1); i++)
                {
                    index = new ParallelThreadDataIndex();
                    index.SIndex = i * avg;
                    index.EIndex = (i + 1) * avg;
                    ls.Add(index);
                }
                // The last range starts where the previous one ended, so the remainder left by
                // integer division goes to the final thread.
                if (index.EIndex < all)
                {
                    ParallelThreadDataIndex lastIndex = new ParallelThreadDataIndex();
                    lastIndex.SIndex = index.EIndex;
                    lastIndex.EIndex = all;
                    ls.Add(lastIndex);
                }
            }
            return ls;
        }
        // 单个子项运行环境接口方法声明
        public delegate R ItemThreadFunction(T t);

        // 单个子项进度接口方法声明
        public delegate void ItemThreadProgress(long count);

        // 单个子项取消接口方法声明
        public delegate bool ItemThreadCanceled();

        // 单个子项运行环境方法接口
        private void _itemthreadwork(object arg)
        {
            if (_itemThreadFunction == null) return;
            // arg is the index passed to Thread.Start, which picks both this worker's range and
            // its result list.
            int threadID = Convert.ToInt32(arg);
            // Each worker has its own HeartTick; the progress and cancel callbacks run only on
            // items where its Tick is positive.
            HeartTick heartTick = new HeartTick();

            ParallelThreadDataIndex index = _threadListDataIndex[threadID];
            for (int i = index.SIndex; i < index.EIndex; i++)
            {
                if (_cancelThreadWorking) return;
                T t = _threadListData[i];
                // An item whose function throws adds no result but is still counted, so there can
                // be fewer results than items.
                try
                {
                    R r = _itemThreadFunction(t);
                    _threadListResult[threadID].Add(r);
                }
                catch
                {
                }
                Interlocked.Increment(ref _totalcount);
                try
                {
                    if (heartTick.Tick > 0)
                    {
                        // The count covers items finished by all workers, not just this one.
                        if (_itemThreadProgress != null) _itemThreadProgress(_totalcount);
                        if (_itemThreadCanceled != null)
                        {
                            // A true result ends only this worker; the other workers stop only
                            // when their own check sees the cancellation.
                            if (_itemThreadCanceled()) return;
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(3);
            }
        }
        // 增加子项进度观察者
        public void addItemThreadObserver(ItemThreadProgress progress, ItemThreadCanceled canceled)
        {
            _itemThreadProgress = progress;
            _itemThreadCanceled = canceled;
        }

        // 运行所有子项目， 数据必须支持LIST接口 IList<T>
        public void runAllItemThreads(IList<T> ls, ItemThreadFunction function)
        {
            _itemThreadFunction = function;
            // With fewer items than threads, everything runs on one thread; e.g. 3 items and 4
            // threads give the single range [0,3).
            if (ls.Count < _threadCount)
            {
                _threadCount = 1;
            }
            _threadListData = ls;
            _threadListDataIndex = buildParallelThreadDataIndex(ls.Count);

            // All threads are created before any starts, so _threadList is complete before workers
            // run; threads of an earlier run are dropped so the indexes below start at this run's.
            _threadList.Clear();
            for (int i = 0; i < _threadCount; i++)
            {
                Thread t = new Thread(_itemthreadwork);
                t.IsBackground = true;
                _threadList.Add(t);
            }

            for (int i = 0; i < _threadCount; i++)
                _threadList[i].Start(i);
        }
        // 等待所有子线程退出
        public void waitforAllThreadsExit()
        {
            waitforAllThreadsExit(false);
        }
        // 等待所有子线程退出
        public void waitforAllThreadsExit(Boolean cancelThreadWorking)
        {
            // Setting the flag before Join lets item workers stop at their next item instead of
            // finishing their ranges; list workers do not check it.
            if (cancelThreadWorking) _cancelThreadWorking = true;
            // Joins only the threads of the latest run, so this is called after a run has started.
            for (int i = 0; i < _threadCount; i++)
                _threadList[i].Join();
        }
        // 找回所有线程工作结果
        public List<R> RetrieveParallelThreadResult()
        {
            List<R> ls = new List<R>();
            // Ranges ascend with thread index, so item runs return results in input order, minus
            // items whose function threw. Example: items 0..9 on 4 threads give thread 0's results
            // for items 0-1 first and thread 3's results for items 6-9 last.
            for (int i = 0; i < _threadCount; i++)
                ls.AddRange(_threadListResult[i]);
            return ls;
        }
        // 单个子项运行环境方法接口
        public delegate R ListThreadFunction(int index_start, int index_end);

        // 运行所有子项目， 数据必须支持LIST接口 IList<T>
        public void runAllListThreads(IList<T> ls, ListThreadFunction func)
        {
            _listThreadFunction = func;
            if (ls.Count < _threadCount)
            {
                _threadCount = 1;
            }
            _threadListData = ls;
            _threadListDataIndex = buildParallelThreadDataIndex(ls.Count);

            _threadList.Clear();
            for (int i = 0; i < _threadCount; i++)
            {
                Thread t = new Thread(_listthreadwork);
                t.IsBackground = true;
                _threadList.Add(t);
            }

            for (int i = 0; i < _threadCount; i++)
                _threadList[i].Start(i);
        }
        private void _listthreadwork(object arg)
        {
            if (_listThreadFunction == null) return;
            int threadID = Convert.ToInt32(arg);
            ParallelThreadDataIndex index = _threadListDataIndex[threadID];
            try
            {
                // Called once with the worker's half-open range; only the bounds are passed, so
                // the function reads the data itself. A throw leaves this thread with no result.
                R r = _listThreadFunction(index.SIndex, index.EIndex);
                _threadListResult[threadID].Add(r);
            }
            catch
            {
            }
        }
    }
}
