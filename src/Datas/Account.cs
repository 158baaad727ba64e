/*
 * Serializable account record holding identity, device, version and payment fields, mostly as
 * obscured values; string fields start empty rather than null.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

namespace Datas
{
	[Serializable]
	public class Account : OsData
	{
		public ObscuredInt notificationOn;
		public ObscuredLong id;
		public ObscuredString email = string.Empty;
		public ObscuredString name = string.Empty;
		public ObscuredString socialId = string.Empty;
		public ObscuredString socialToken = string.Empty;
		public ObscuredString iconImageUrl = string.Empty;
		public ObscuredString profileImageUrl = string.Empty;
		public ObscuredString password = string.Empty;
		public ObscuredString deviceModel = string.Empty;
		public ObscuredString deviceId = string.Empty;
		public ObscuredString notificationId = string.Empty;
		public ObscuredString versionName = string.Empty;
		public ObscuredString versionCode = string.Empty;
		public DateTime lastUpdateTime;
		public ObscuredInt totalLogin;
		public ObscuredInt debug;
		public ObscuredInt isPaid;
		public ObscuredInt isFirstPaid;

		/// <summary>
		/// The three fields marked JsonIgnore are left out of JSON reading and writing, so they
		/// only hold what the code assigns at run time.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		public ObscuredString saveData;
		[JsonFx.Json.JsonIgnore]
		public ObscuredString gameDataVersion;
		[JsonFx.Json.JsonIgnore]
		public ObscuredInt rewardDiamond;
	}
}
