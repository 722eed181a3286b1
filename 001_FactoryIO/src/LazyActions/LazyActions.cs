using System;
using System.Collections;
using System.Collections.Generic;
using LazyActions;
using UnityEngine;

/// <summary>
/// Queues items and applies an action to a few of them each frame, so that large lists of widgets are shown
/// or hidden over several frames instead of all at once.
/// </summary>
public class LazyActions<T>
{
	private readonly Action<T> _action;
	private readonly GameObject _owner;
	private readonly int _perFrame;
	private readonly Queue<T> _queue = new Queue<T>();
	private CoroutineHost _host;
	private Coroutine _running;

	public LazyActions(Action<T> action, GameObject owner, int perFrame)
	{
		_action = action;
		_owner = owner;
		_perFrame = Math.Max(1, perFrame);
	}

	public void Add(T item)
	{
		_queue.Enqueue(item);
		if (_running != null || !_owner.activeInHierarchy)
			return;

		if (_host == null)
			_host = _owner.GetComponent<CoroutineHost>() ?? _owner.AddComponent<CoroutineHost>();
		_running = _host.StartCoroutine(Run());
	}

	/// <summary>
	/// Drops the items not yet handled.
	/// </summary>
	public void Cancel()
	{
		_queue.Clear();
	}

	private IEnumerator Run()
	{
		while (_queue.Count > 0)
		{
			for (int i = 0; i < _perFrame && _queue.Count > 0; i++)
				_action(_queue.Dequeue());
			yield return null;
		}
		_running = null;
	}
}
