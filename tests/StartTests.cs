using Datas;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void Job01_StartUpLogsInAndLoadsTheTowerScene()
	{
		World.ToTower();
		Assert.NotEqual(0, Singleton<AccountManager>.Instance.account.id);
		Assert.NotNull(UpgradeBase.GetUpgradeBase("BuildFloor"));
	}
}
