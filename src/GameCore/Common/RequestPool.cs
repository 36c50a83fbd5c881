using UnityEngine;

namespace GameCore.Common
{
	/// <summary>
	/// Holds the request components (LoginRequest, MainMenuRequest, ...) on its object: one of each
	/// type, added the first time it is asked for, so their coroutines run on this object.
	/// </summary>
	public class RequestPool : MonoBehaviour
	{
		public T GetRequest<T>() where T : MonoBehaviour
		{
			T request = GetComponent<T>();
			if (request == null)
			{
				request = gameObject.AddComponent<T>();
			}
			return request;
		}
	}
}
