using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class SmokeTests
{
	[Fact]
	public void MatchStarts()
	{
		Session.Play(null, Faction.Human, Faction.Robot);
		Assert.Equal("PlayScene", Session.clients[1].Run(() => SceneManager.GetActiveScene().name));
		Assert.Equal(2, Session.server.Run(() => Object.FindObjectsOfType<PlayerGame>().Length));
	}
}
