using System;
using System.Threading;
using BelneLia.AspenCxs;
using BelneLia.AlbeDex.RemotingHelper;

namespace AlbeDex.WindowsClientAppContent
{
    /// <summary>
    /// This class object is used to coordinate access to the service
    /// so only a single thread will access it at any one time.
    /// </summary>
    public class AOLProjectObjectLock
    {
        /// <summary>
        /// Read and written only under the type's monitor, so checking and setting it is one atomic
        /// step.
        /// </summary>
        private static bool m_InUse;

        /// <summary>
        /// attempt to gain exclusive access to the service
        /// </summary>
        /// <returns></returns>
        public static string ObtainLock(bool bWait)
        {
            // Starts as the failure text and is cleared only where the flag is claimed, so an
            // empty string always means this caller now holds the service.
            string retMsg = AOLLocalization.Properties.Resources.FailedToObtainALockToCallAlbeDexServicePleaseTryLater;

            //First we need to lock the operations so only a single
            //thread is executing any operation at a time
            try
            {
                if (false == bWait)
                {
                    // The no-wait path makes a single attempt.
                    lock (typeof(AOLProjectObjectLock))
                    {
                        //apply lock
                        if (!m_InUse)
                        {
                            m_InUse = true;
                            retMsg = string.Empty;
                        }
                    }
                }
                else
                {
                    //wait up to 10 seconds to get the lock
                    for (int i = 0; i < 40; i++)
                    {
                        lock (typeof(AOLProjectObjectLock))
                        {
                            if (false == m_InUse)
                            {
                                //apply lock
                                m_InUse = true;
                                retMsg = string.Empty;
                                // Leaves the loop while still inside the monitor, so a successful
                                // caller never sleeps.
                                break;
                            }
                        }
                        // Sleeping outside the monitor lets the current holder enter UnLock during
                        // the wait. 40 tries at 250 ms each gives the ten-second limit.
                        Thread.Sleep(250);
                    }
                }
            }
            catch (Exception)
            {
            }

            return retMsg;
        }


        /// <summary>
        /// release exclusive access to the service
        /// </summary>
        /// <returns></returns>
        public static void UnLock()
        {
            lock (typeof(AOLProjectObjectLock))
            {
                // Clears the flag no matter which caller set it.
                m_InUse = false;
            }
        }
    }

}
