using UnityEngine;

namespace LazyActions
{
	/// <summary>
	/// Defines the internal <see cref="MonoBehaviour"/> that actually runs the coroutines.
	/// </summary>
	class CoroutineHost : MonoBehaviour
	{
		// An empty class
	}
}
