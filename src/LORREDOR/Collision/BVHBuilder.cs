/*
 * Schedules BVH builds on a fixed pool of four worker threads. RequestBuild keeps pending BVHs
 * ordered by triangle count, largest first, and Update hands them to idle workers taken from
 * m_waitingWorkers. Each worker sleeps on an event, builds its BVH when signaled and marks itself
 * DONE. A manager thread polls every millisecond, sets DONE workers back to READY and re-queues
 * them. Only m_waitingWorkers is locked; m_bvhsToBuild is used by RequestBuild and Update without
 * a lock.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace LORREDOR.Collision
{
    public class BVHBuilder
    {
        /// <summary>
        /// Pool size. It is also the starting idle count, so CurrentActiveThreadsCount is this
        /// value minus the idle workers.
        /// </summary>
        private int m_maxThreadsCount = 4;
        private List<Worker> m_workers;
        private Queue<Worker> m_waitingWorkers;
        /// <summary>
        /// Mirror of m_waitingWorkers.Count, written under the queue lock so that Update can read
        /// it without locking.
        /// </summary>
        private volatile int m_waitingWorkersCount;
        private Thread m_managerThread;

        private LinkedList<BVH> m_bvhsToBuild;

        // singleton
        private static BVHBuilder m_instance;
        public static BVHBuilder Instance { get { return m_instance; } }
        public int BVHsToBuildCount { get { return m_bvhsToBuild.Count; } }
        public int CurrentActiveThreadsCount { get { return m_maxThreadsCount - m_waitingWorkersCount; } }

        /// <summary>
        /// A second instance logs and returns early with its own fields unset, and Instance keeps
        /// pointing at the first.
        /// </summary>
        public BVHBuilder()
        {
            if (m_instance != null)
            {
                Logger.Log("BVHBuilder should be a singleton!\n");
                return;
            }

            m_instance = this;

            m_workers = new List<Worker>();
            m_waitingWorkers = new Queue<Worker>();
            for (int i = 0; i < m_maxThreadsCount; i++)
            {
                Worker w = new Worker(i);
                m_workers.Add(w);
                m_waitingWorkers.Enqueue(w);
            }
            m_waitingWorkersCount = m_maxThreadsCount;

            // The manager thread starts before m_bvhsToBuild exists; CheckWorkers only touches the
            // worker collections.
            m_managerThread = new Thread(CheckWorkers);
            m_managerThread.Start();

            m_bvhsToBuild = new LinkedList<BVH>();
        }

        /// <summary>
        /// Polling stops first, so no worker is re-queued while the workers are being shut down.
        /// </summary>
        ~BVHBuilder()
        {
            m_managerThread.Abort();
            m_managerThread.Join();

            for (int i = 0; i < m_workers.Count; i++)
            {
                m_workers[i].Die();
            }
        }

        /// <summary>
        /// Inserts before the first queued BVH with fewer triangles, so the list stays in
        /// descending order and equal counts keep arrival order. For example, [900, 500, 100] plus
        /// 500 gives [900, 500, 500, 100]. A BVH requested twice is queued twice.
        /// </summary>
        public void RequestBuild(BVH bvh)
        {
            bool placed = false;
            if (m_bvhsToBuild.Count > 0)
            {
                foreach (BVH bvhInList in m_bvhsToBuild)
                {
                    if (bvhInList.TrianglesCount < bvh.TrianglesCount)
                    {
                        m_bvhsToBuild.AddBefore(m_bvhsToBuild.Find(bvhInList), bvh);
                        placed = true;
                        break;
                    }
                }
            }

            if (!placed)
            {
                m_bvhsToBuild.AddLast(bvh);
            }
        }

        public void Update()
        {
            // Checking the count first means Dequeue runs only when a worker is idle; only the
            // manager thread puts workers back.
            while ((m_waitingWorkersCount > 0) && (m_bvhsToBuild.Count > 0))
            {
                Worker w = null;

                lock (m_waitingWorkers)
                {
                    w = m_waitingWorkers.Dequeue();
                    m_waitingWorkersCount = m_waitingWorkers.Count;
                }

                if (w != null)
                {
                    BVH bvh = m_bvhsToBuild.First.Value;
                    m_bvhsToBuild.RemoveFirst();
                    w.Process(bvh);
                }
                else
                {
                    Logger.Log("Dequeued waiting worker is undefined!\n");
                }
            }
        }

        /// <summary>
        /// Each DONE worker is set READY before it is enqueued, so Process accepts it when Update
        /// hands it the next BVH.
        /// </summary>
        private void CheckWorkers()
        {
            while (true)
            {
                for (int i = 0; i < m_workers.Count; i++)
                {
                    Worker w = m_workers[i];

                    if (w.IsProcessDone())
                    {
                        w.SetReady();

                        lock (m_waitingWorkers)
                        {
                            m_waitingWorkers.Enqueue(w);
                            m_waitingWorkersCount = m_waitingWorkers.Count;
                        }
                    }
                }

                Thread.Sleep(1);
            }
        }

        private delegate void OnWorkerDoneCallback(Worker worker);
        /// <summary>
        /// Owns one thread: Process stores the BVH and signals the event, and Run builds that BVH
        /// and sets DONE.
        /// </summary>
        private class Worker
        {
            public enum State
            {
                READY,
                WORKING,
                DONE
            }

            private int m_id;
            private BVH m_bvh;

            private Thread m_thread;
            private AutoResetEvent m_runEvent;
            private volatile bool m_isAlive;
            private volatile State m_state;

            public int Id { get { return m_id; } }
            public BVH BVH { get { return m_bvh; } set { m_bvh = value; } }
            public State CurrentState { get { return m_state; } }

            public Worker(int id)
            {
                m_id = id;
                m_runEvent = new AutoResetEvent(false);

                m_thread = new Thread(Run);

                Start();
            }

            public void Process(BVH bvh)
            {
                if (m_state == State.READY)
                {
                    m_bvh = bvh;
                    m_runEvent.Set();
                }
                else
                {
                    Logger.LogError("Worker is not ready to work! Current state : " + m_state.ToString() + "\n");
                }
            }

            public void SetReady()
            {
                m_state = State.READY;
            }

            /// <summary>
            /// The state is READY before the thread starts, so Process succeeds on a fresh worker.
            /// </summary>
            private void Start()
            {
                m_bvh = null;
                m_state = State.READY;
                m_isAlive = true;
                m_thread.Start();
                SetReady();
            }

            /// <summary>
            /// Clearing m_isAlive before signaling lets Run wake, see the flag and exit; Join waits
            /// for that exit.
            /// </summary>
            public void Die()
            {
                m_isAlive = false;
                m_runEvent.Set();
                m_thread.Join();
            }

            public bool IsProcessDone()
            {
                return m_state == State.DONE;
            }

            private void Run()
            {
                while (m_isAlive)
                {
                    m_runEvent.WaitOne();
                    m_runEvent.Reset();

                    if (!m_isAlive)
                    {
                        break;
                    }

                    m_state = State.WORKING;

                    if (m_bvh != null)
                    {
                        // Locking the BVH keeps two workers that were handed the same BVH from
                        // building it at the same time.
                        lock (m_bvh)
                        {
                            while (m_bvh.IsBuilding)
                            {
                                Thread.Sleep(1);
                            }

                            m_bvh.Build();
                        }
                    }

                    // Set even when no BVH was given, so the manager still returns this worker to
                    // the queue.
                    m_state = State.DONE;
                }
            }
        }
    }
}
