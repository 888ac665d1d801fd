/*
 * Runs an action once at once on the caller's thread, then every Interval seconds on a
 * System.Timers.Timer. Each timed run is started as a Task only when no earlier task exists or the
 * earlier one has completed, so a tick is skipped while a run is still busy. Stop closes the timer
 * and requests cancellation on the token of a task still in progress.
 */
using System;
using System.Threading.Tasks;
using System.Timers;

namespace Com.Valrara.Common.Util
{
   public class EasyTimer
    {
        Timer timer;
        Action start;

        Task task;

        System.Threading.CancellationTokenSource CancellationTokenSource;
        public void Start(Action start,int Interval)
        {
            this.start = start;
            this.start();

             timer = new System.Timers.Timer();
             timer.Enabled = true;
             timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);

            // Interval is given in seconds and the timer counts milliseconds, so 5 becomes 5000.
            timer.Interval = Interval * 1000;
            
            timer.Start();
           
           
        }

        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if(task == null || task.IsCompleted)
            {
                CancellationTokenSource = new System.Threading.CancellationTokenSource();
                task = new Task(start, CancellationTokenSource.Token);
                task.Start(); 
            }
        }

        public void Stop()
        {
            timer.Close();
            timer.Stop();
            if(task != null && !task.IsCompleted)
            {
                CancellationTokenSource.Cancel(true);
            }
        }
    }
}
