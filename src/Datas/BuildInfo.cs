/*
 * Serializable build description with version, package, update time, paid flag and server URL,
 * defaulting to "0" versions and empty strings.
 */
using System;
using UnityEngine;

namespace Datas
{
	[Serializable]
	public class BuildInfo : OsData
	{
		public string versionName = "0";
		public string versionCode = "0";
		public string packageName = string.Empty;
		public long lastUpdateTime = 0;
		public bool isPaid = false;
		public string serverUrl = string.Empty;
	}
}
