using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

using Stopwatch = System.Diagnostics.Stopwatch;

/// <summary>
/// Base for drivers whose connection and signal exchange run in a loop on a BackgroundWorker
/// thread. Subclasses supply the connection, the read/write step and the resize check.
/// </summary>
public abstract class BgWorkerServerClientDriver : GenericDriver
{
	protected BackgroundWorker bgWorker = null;
	protected System.Diagnostics.Stopwatch bgWorkerStopWatch = null;

	/// <summary>
	/// Target length of one loop cycle. Shorter cycles are padded with a sleep up to this value.
	/// </summary>
	protected int bgWorkerDoWorkRate = 16; // (ms)
	protected int bgDoWorkLastCycleDuration = 0; // The duration of the last DoWork() cycle (ms)
	/// <summary>
	/// Minimum time a disconnected driver waits between automatic connection attempts.
	/// </summary>
	protected int reconnectTime = 2500; // 2.5 seconds
	protected bool cannotConnectMessageSent = false; // To prevent the warning message to appear more than once
	protected int reconnectElapsedTime = 0; // The reconnect elapsed time

	/// <summary>
	/// Each cached offset holds the value the offset had before its last change. It starts at -1.
	/// </summary>
	protected int cachedBitInputOffset = -1;
	protected int cachedFloatInputOffset = -1;
	protected int cachedIntInputOffset = -1;
	protected int cachedNumericInputOffset = -1;

	public string LocalIP { get; protected set; }
	public string DNS { get; protected set; }

	protected abstract bool CheckLicenseUnlocked();

	protected override void Awake ()
	{
		base.Awake();

		// Create a stopwatch to see how much time had passed
		bgWorkerStopWatch = new Stopwatch();

		// Creates a new BackgroundWorker
		bgWorker = new BackgroundWorker();
		bgWorker.WorkerReportsProgress = true;
		bgWorker.WorkerSupportsCancellation = true;
		bgWorker.DoWork += BgWorker_DoWork;
		bgWorker.ProgressChanged += BgWorker_ProgressChanged;

		LocalIP = "127.0.0.1";

        try {
            DNS = System.Net.Dns.GetHostName();
            LocalIP = "127.0.0.1";
        } catch {}

		// Resizes are checked once here so the buffers exist before the first loop cycle runs.
		CheckForResizes();
	}

	protected override void OnEnable ()
	{
		base.OnEnable();

		// We need to make it not error when enabling the driver after disabling it
		ReloadReconnectTime();
	}

	protected override void UpdateIO ()
	{
		base.UpdateIO();

		// Check license, genuine and driver lock
		if (!_license.Data.Valid || !Application.genuine || !CheckLicenseUnlocked())
		{
			// A failed licence or driver check stops the worker but leaves the component enabled.
			// Each later UpdateIO repeats the check.
			OnDisable();
		}
		else
		{
			// Checks if we are already busy and not stopping
			if (bgWorker != null && !bgWorker.IsBusy)
			{
				bgWorker.RunWorkerAsync();
			}
		}
	}

	protected override void OnDisable ()
	{
		// Try to stop the background worker
		if (bgWorker != null && bgWorker.IsBusy)
		{
			bgWorker.CancelAsync();
		}
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy();

		// Clear the bgWorker object
		if (bgWorker != null)
		{
			bgWorker.DoWork -= BgWorker_DoWork;
			bgWorker.ProgressChanged -= BgWorker_ProgressChanged;
		}
	}

	protected virtual void StopConnection ()
	{
		// Resets the local values
		ResetToReadWriteData();
	}

	/// <summary>
	/// Runs on the worker thread until cancellation is requested or the licence or driver lock
	/// fails. It must not touch Unity objects directly; results reach the main thread through
	/// ReportProgress.
	/// </summary>
	protected void BgWorker_DoWork (object sender, DoWorkEventArgs e)
	{
		while (true)
		{
			// Restart the stop watch
			bgWorkerStopWatch.Reset();
			bgWorkerStopWatch.Start();

			// The licence is checked on every cycle, so losing it mid-run removes the driver
			// within one cycle.
			if (bgWorker.CancellationPending || !_license.Data.Valid || !CheckLicenseUnlocked())
			{
				// Remove the driver and cancel the background worker
				RemoveDriver();
				e.Cancel = true;
				return;
			}

			if (ShouldReconnect())
			{
				// Client disconnected. Tries to reconnect after a while
				reconnectElapsedTime += bgDoWorkLastCycleDuration;

				// Check if it's time to reconnect
				if ((AutoConnect && reconnectElapsedTime >= reconnectTime) || tryToConnect)
				{
					// Reload the timer
					reconnectElapsedTime = 0;

					// Reset the manual connection flag
					tryToConnect = false;

					// Tries to reconnect the client
					StartConnection();
				}
			}
			else
			{
				// Checks for resizes before reading/writing data
				CheckForResizes();

				// Do read / write operations
				DoReadWriteOperations();

				// Check again for resizes after read operations (in case the target data got resized thru an input)
				CheckForResizes();

				bgWorker.ReportProgress(100);
			}

			bgWorkerStopWatch.Stop();

			bgDoWorkLastCycleDuration = (int) bgWorkerStopWatch.ElapsedMilliseconds;

			// Example: a 5 ms cycle at a 16 ms rate gives an 11 ms sleep, and the recorded cycle
			// length becomes 16 ms. Work longer than the rate gives no padding sleep.
			int timeToWait = bgWorkerDoWorkRate - (int) bgWorkerStopWatch.ElapsedMilliseconds;

			// Wait a small amount of time before next update
			if (timeToWait > 0)
			{
				Thread.Sleep(timeToWait);

				bgDoWorkLastCycleDuration += timeToWait;
			}
		}
	}

	public override void Connect ()
	{
		base.Connect();

		cannotConnectMessageSent = false;

		// Reload the reconnect timer
		ReloadReconnectTime();
	}

	public override void Disconnect ()
	{
		base.Disconnect();

		// Forces the background worker to fully stop
		OnDisable();
	}

	protected virtual void RemoveDriver ()
	{
		// Default behaviour is to just try to stop the connection
		StopConnection();
	}

	protected virtual bool ShouldReconnect ()
	{
		// Default behaviour for drivers is to reconnect when the client gets disconnected
		return !Connected;
	}

	protected void ReloadReconnectTime ()
	{
		cannotConnectMessageSent = false;

		// 1 millisecond above the reconnection time
		reconnectElapsedTime = reconnectTime + 1;
	}

	protected override void BitInputOffsetChanged (int prevValue)
	{
		base.BitInputOffsetChanged(prevValue);

		// Stores the previous offset, not the new one.
		cachedBitInputOffset = prevValue;
	}
	
	protected override void FloatInputOffsetChanged (int prevValue)
	{
		base.FloatInputOffsetChanged(prevValue);

		cachedFloatInputOffset = prevValue;
	}
	
	protected override void IntInputOffsetChanged (int prevValue)
	{
		base.IntInputOffsetChanged(prevValue);

		cachedIntInputOffset = prevValue;
	}
	
	protected override void NumericInputOffsetChanged (int prevValue)
	{
		base.NumericInputOffsetChanged(prevValue);

		cachedNumericInputOffset = prevValue;
	}

	protected abstract void StartConnection ();

	protected abstract void DoReadWriteOperations ();
	protected abstract void BgWorker_ProgressChanged (object sender, ProgressChangedEventArgs e);

	protected abstract void CheckForResizes ();
}
