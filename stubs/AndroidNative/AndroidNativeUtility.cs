// Stand-in for Stan's Assets Android Native: the package check; no package is ever installed here.
using System;
using UnityEngine;

public class AndroidNativeUtility : SA_Singleton<AndroidNativeUtility>
{
	public static Action<AN_PackageCheckResult> OnPackageCheckResult = delegate { };

	public void CheckIsPackageInstalled(string packageName)
	{
		Debug.Log("[AndroidNative] CheckIsPackageInstalled " + packageName + ": not installed");
		OnPackageCheckResult(new AN_PackageCheckResult(packageName, false));
	}
}

public class AN_PackageCheckResult
{
	public readonly string packageName;
	public bool IsSucceeded { get; private set; }

	public AN_PackageCheckResult(string packageName, bool installed)
	{
		this.packageName = packageName;
		IsSucceeded = installed;
	}
}
