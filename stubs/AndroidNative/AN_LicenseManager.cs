// Stand-in for Stan's Assets Android Native: the licence check, which always answers RESULT_NOT_LICENSED.
// The answer's enum, AN_LicenseRequestResult, is declared by the game (src/AndroidNativeEnums.cs), which this
// library cannot reference, so the handlers are kept untyped and each is called with its own enum's member.
using System;
using UnityEngine;

public class AN_LicenseManager : SA_Singleton<AN_LicenseManager>
{
	public static LicenseRequestHandlers OnLicenseRequestResult = new LicenseRequestHandlers();

	public void StartLicenseRequest(string base64PublicKey)
	{
		Debug.Log("[AndroidNative] StartLicenseRequest: RESULT_NOT_LICENSED");
		OnLicenseRequestResult.Raise("RESULT_NOT_LICENSED");
	}

	// Takes `+= handler` and `-= handler` for any one-parameter handler whose parameter is an enum.
	public sealed class LicenseRequestHandlers
	{
		Delegate handlers;

		public static LicenseRequestHandlers operator +(LicenseRequestHandlers list, Delegate handler)
		{
			list.handlers = Delegate.Combine(list.handlers, handler);
			return list;
		}

		public static LicenseRequestHandlers operator -(LicenseRequestHandlers list, Delegate handler)
		{
			list.handlers = Delegate.Remove(list.handlers, handler);
			return list;
		}

		internal void Raise(string member)
		{
			if (handlers == null) return;
			foreach (Delegate handler in handlers.GetInvocationList())
				handler.DynamicInvoke(Enum.Parse(handler.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType, member));
		}
	}
}
