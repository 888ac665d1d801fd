using System;
using System.Threading.Tasks;
using System.Timers;

namespace Com.Valrara.Common.Util
{
   public class EasyTimer
    {
        Timer CursorGetTimer;
        Action start;

        Task task1;

        System.Threading.CancellationTokenSource CancellationTokenSource;
        /// <summary>
        /// Interval is in seconds. The action runs once synchronously on the caller before the
        /// timer starts, then on a pool thread on each tick.
        /// </summary>
        public void Start(Action start,int Interval)
        {
            this.start = start;
            this.start();

             CursorGetTimer = new System.Timers.Timer();
             CursorGetTimer.Enabled = true;
             CursorGetTimer.Elapsed += new ElapsedEventHandler(objLombok_CursorGet_Elapsed1);

            CursorGetTimer.Interval = Convert.ToInt32(Interval * 1000);
            
            CursorGetTimer.Start();
           
           
        }

        void objLombok_CursorGet_Elapsed1(object sender, ElapsedEventArgs e)
        {
            // A tick is skipped while the previous run is still going, so runs never overlap.
            if(task1 == null || task1.IsCompleted)
            {
                CancellationTokenSource = new System.Threading.CancellationTokenSource();
                task1 = new Task(start, CancellationTokenSource.Token);
                task1.Start(); 
            }
        }

        public void Stop()
        {
            CursorGetTimer.Close();
            CursorGetTimer.Stop();
            if(task1 != null && !task1.IsCompleted)
            {
                // The token only stops a task not yet started; a running action is not
                // interrupted.
                CancellationTokenSource.Cancel(true);
            }
        }
    }
}
