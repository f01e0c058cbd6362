using System.Reflection;
using Netrunner.Client;
using UnityEngine;
using Xunit;

[Collection("Scene")]
public class HostTests
{
    /// <summary>
    /// Job 1, the start: the host's scene runs EntryPoint, which loads the catalogue and the deck
    /// folders, and the front end's deck chooser lists every Corp deck found.
    /// </summary>
    [Fact]
    public void Start_FrontEndListsTheShippedDecks()
    {
        Player.Reset();
        var builder = new SceneBuilder();
        Player.LoadScene(builder.Build);

        Assert.True(Player.RunUntil("Choose Corp deck", 200));
        Player.Do("click Choose Corp deck");
        Player.Frame();

        var repository = (DeckRepository)typeof(EntryPoint)
            .GetField("mDeckRepository", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(builder.EntryPoint);
        Assert.NotEmpty(repository.CorpDecks);
        foreach (var deck in repository.CorpDecks)
            Assert.Contains("\"" + deck.Name + "\"", Player.Screen);
        Assert.DoesNotContain("\"" + repository.RunnerDecks[0].Name + "\"", Player.Screen);
        Player.Reset();
    }
}
