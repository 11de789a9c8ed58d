/*
 * Raises Triggered from a thread-pool timer, once right after Start and then every interval until
 * Stop disposes the timer.
 */
using System;
using System.Threading;

namespace ElmeTia.Utilities
{
	public class IntervalScheduler : IIntervalScheduler
	{

		private readonly TimeSpan interval;
		private Timer timer;


		public IntervalScheduler(TimeSpan interval)
		{
			this.interval = interval;
		}

		public event EventHandler<EventArgs> Triggered;

		public void Start()
		{
			// A repeated Start keeps the existing timer and its schedule.
			if (timer == null)
			{
				timer = new Timer(_ => { Triggered?.Invoke(this, EventArgs.Empty); }, null, TimeSpan.Zero, interval);
			}
		}

		public void Stop()
		{
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
		}
	}
}
