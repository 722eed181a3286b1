using System;
using System.Collections;
using System.Collections.Generic;
using LazyActions;
using UnityEngine;

/// <summary>
/// Applies an action to queued items at a given rate (items a second), taking first the items that the filter
/// accepts; the others wait in the queue until it accepts them.
/// </summary>
public class LazyActionsPriority<T>
{
	private readonly Action<T> _action;
	private readonly GameObject _owner;
	private readonly Func<T, bool> _filter;
	private readonly float _interval;
	private readonly List<T> _queue = new List<T>();
	private CoroutineHost _host;
	private Coroutine _running;

	public LazyActionsPriority(Action<T> action, GameObject owner, Func<T, bool> filter, float rate)
	{
		_action = action;
		_owner = owner;
		_filter = filter;
		_interval = rate > 0f ? 1f / rate : 0f;
	}

	public void Add(T item)
	{
		if (!_queue.Contains(item))
			_queue.Add(item);
		if (_running != null || !_owner.activeInHierarchy)
			return;

		if (_host == null)
			_host = _owner.GetComponent<CoroutineHost>() ?? _owner.AddComponent<CoroutineHost>();
		_running = _host.StartCoroutine(Run());
	}

	private IEnumerator Run()
	{
		while (_queue.Count > 0)
		{
			int index = _queue.FindIndex(item => _filter(item));
			if (index >= 0)
			{
				T item = _queue[index];
				_queue.RemoveAt(index);
				_action(item);
				yield return new WaitForSecondsRealtime(_interval);
			}
			else
			{
				yield return null;
			}
		}
		_running = null;
	}
}
