/*
 * Keeps a stack of LED configurations with the active one in Current; Push saves the old Current
 * before replacing it, and Pop restores the newest saved one. It also holds a task that reverts an
 * error LED display and the configuration remembered for after that error.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ElmeTia.Model.DeviceAPI;

namespace ElmeTia.Model
{
	public class LEDConfigHistory
	{
		public Stack<LEDConfigData> History { get; }

		public LEDConfigData Current { get; set; }

		public LEDConfigData PostErrorConfig { get; set; }

		public Task ErrorLEDRevertTask { get; set; }

		public bool IsEmpty => History.Count == 0;

		public LEDConfigHistory()
		{
			PostErrorConfig = null;
			History = new Stack<LEDConfigData>();
			Current = null;
			ErrorLEDRevertTask = null;
		}

		public void Push(LEDConfigData ledConfig)
		{
			if (Current != null)
			{
				History.Push(Current);
			}
			Current = ledConfig;
		}

		public LEDConfigData Pop()
		{
			// Stack.Pop throws InvalidOperationException when History is empty, so check IsEmpty
			// first.
			Current = History.Pop();
			return Current;
		}

		public void Clear()
		{
			History.Clear();
			Current = null;
		}

		public void StartErrorLEDRevertTask()
		{
			// Only the first start records Current; later starts keep the configuration already
			// saved.
			if (PostErrorConfig == null)
			{
				PostErrorConfig = Current;
			}
			// The task must be assigned beforehand and not yet started, or Start throws.
			ErrorLEDRevertTask.Start();
		}

		public void WaitForErrorLEDToFinish()
		{
			if (ErrorLEDRevertTask != null && !ErrorLEDRevertTask.IsCompleted)
			{
				// Only when the task is still running is PostErrorConfig cleared before blocking
				// until it ends.
				PostErrorConfig = null;
				ErrorLEDRevertTask.Wait();
			}
		}

		public async Task WaitForErrorLEDToFinishAsync()
		{
			if (ErrorLEDRevertTask != null && !ErrorLEDRevertTask.IsCompleted)
			{
				PostErrorConfig = null;
				await ErrorLEDRevertTask;
			}
		}
	}
}
