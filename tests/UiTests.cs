/*
 * Builds an encounter panel and a card fan by hand outside any scene, filling their private
 * references through reflection, then drives them through their public calls, toggles and buttons
 * and checks what they report or lay out. Each panel gets its own row prefab and selection list
 * from NewPanel, so the encounter tests share no state; the card fan test wires its own prefab and
 * camera.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Scene")]
public class UiTests
{
    /// <summary>
    /// GetField returns null for a missing or renamed field, so a mismatch here fails as a
    /// NullReferenceException rather than as an assertion.
    /// </summary>
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    /// <summary>
    /// SetParent with false keeps the new object's local position, rotation and scale instead of
    /// preserving a world placement.
    /// </summary>
    static T Child<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>An encounter panel wired as in the scene, showing subroutineCount subroutines.</summary>
    static EncounterPanel NewPanel(int subroutineCount, out List<List<int>> selections)
    {
        // The row serves only as the prefab the panel copies for each subroutine, so it carries
        // every reference a copied row needs.
        var row = Player.NewAsset("Row").AddComponent<SubroutineRow>();
        Set(row, "mSelectButton", Child<Button>("SelectButton", row.transform));
        Set(row, "mSelectionToggle", Child<Toggle>("SelectionToggle", row.transform));
        foreach (var icon in new[] { "mSubroutineIcon", "mBrokenSubroutineIcon", "mCurrentSubroutineIcon" })
            Set(row, icon, Child<Image>(icon, row.transform));
        Set(row, "mSubroutineText", Child<TextMeshProUGUI>("Text", row.transform));

        // Unity runs Awake and OnEnable of a component added to an inactive object only once it is
        // activated, so the panel starts up after its references are set.
        var go = new GameObject("EncounterPanel");
        go.SetActive(false);
        var panel = go.AddComponent<EncounterPanel>();
        Set(panel, "mTitleText", Child<TextMeshProUGUI>("Title", go.transform));
        Set(panel, "mSubroutineRowPrefab", row);
        Set(panel, "mRowRoot", new GameObject("Rows").transform);
        Set(panel, "mDoneButton", Child<Button>("Done", go.transform));
        go.SetActive(true);

        // Every SelectionMade event adds its index list here, so a test can require exactly one
        // submission with Single().
        var chosen = new List<List<int>>();
        panel.SelectionMade += indices => chosen.Add(indices);
        selections = chosen;
        // Rows are titled "Sub 0" up to "Sub n-1", one per subroutine index.
        panel.SetSubroutines(Enumerable.Range(0, subroutineCount)
            .Select(i => new EncounterPanel.SubroutineDisplayState { Text = "Sub " + i }).ToList());
        return panel;
    }

    static Toggle ToggleOf(EncounterPanel panel, int row) =>
        Get<Toggle>(Get<List<SubroutineRow>>(panel, "mRows")[row], "mSelectionToggle");

    static Button ButtonOf(EncounterPanel panel, int row) =>
        Get<Button>(Get<List<SubroutineRow>>(panel, "mRows")[row], "mSelectButton");

    [Fact]
    public void EncounterPanel_CheckboxSelection_KeepsToMaximumAndBreakSetLimit()
    {
        var panel = NewPanel(4, out var selections);
        var done = Get<Button>(panel, "mDoneButton");
        panel.BeginSelection(new List<int> { 0, 1, 2, 3 }, 1, 2, new List<int> { 0, 1 }, 1, EncounterPanel.SelectionIconType.Break);

        Assert.True(done.gameObject.activeInHierarchy);
        Assert.False(done.interactable); // none chosen, minimum 1
        ToggleOf(panel, 0).isOn = true;
        ToggleOf(panel, 1).isOn = true;
        Assert.False(done.interactable); // two from the break set, which allows one
        ToggleOf(panel, 1).isOn = false;
        ToggleOf(panel, 2).isOn = true;
        ToggleOf(panel, 3).isOn = true;
        Assert.False(done.interactable); // three, maximum 2
        // This leaves rows 0 and 2 ticked: two picks fit the maximum of 2, and only row 0 falls in
        // the break set {0, 1}, so Done turns interactable.
        ToggleOf(panel, 3).isOn = false;
        Assert.True(done.interactable);

        // Invoking onClick calls its listeners directly, with no input event.
        done.onClick.Invoke();

        Assert.Equal(new List<int> { 0, 2 }, selections.Single());
        Assert.False(done.gameObject.activeInHierarchy);
        Assert.False(ToggleOf(panel, 0).gameObject.activeInHierarchy);
    }

    [Fact]
    public void EncounterPanel_SingleChoice_OffersOnlyAllowedRowsAndReturnsTheClickedOne()
    {
        var panel = NewPanel(3, out var selections);
        // With minimum and maximum both 1, each allowed row gets its own button in place of a
        // toggle and Done stays hidden.
        panel.BeginSelection(new List<int> { 1, 2 }, 1, 1, new List<int> { 2 }, 0, EncounterPanel.SelectionIconType.Break);

        Assert.False(ButtonOf(panel, 0).gameObject.activeInHierarchy); // not an option
        Assert.True(ButtonOf(panel, 1).gameObject.activeInHierarchy);
        Assert.False(ButtonOf(panel, 2).gameObject.activeInHierarchy); // none may come from the break set
        Assert.False(Get<Button>(panel, "mDoneButton").gameObject.activeInHierarchy);

        ButtonOf(panel, 1).onClick.Invoke();

        Assert.Equal(new List<int> { 1 }, selections.Single());
    }

    /// <summary>
    /// Each card gets the same number as its instance id and its card ID.
    /// </summary>
    static List<Netrunner.Client.ClientCardInstance> Cards(params int[] ids) =>
        ids.Select(id => new Netrunner.Client.ClientCardInstance { InstanceId = id, Info = new CardInfo { ID = id } }).ToList();

    [Fact]
    public void CardFan_ReplacedHand_IsLaidOutAroundTheCentreWithoutGaps()
    {
        var prefab = Player.NewAsset("HandCard").AddComponent<HandCardObject>();
        prefab.gameObject.AddComponent<MeshRenderer>();
        foreach (var field in new[] { "mActionHighlight", "mTargetHighlight", "mSelectedFrame", "mVisibleToOtherPlayerIcon", "mOverrideCostFrame" })
            Set(prefab, field, Child<Transform>(field, prefab.transform).gameObject);

        // The camera's x of 3 is the centre that the assertion at the end expects the hand to be
        // spread around.
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(3f, 2f, -10f);
        var go = new GameObject("Fan");
        go.SetActive(false);
        var fan = go.AddComponent<CardFan>();
        Set(fan, "mHandCardPrefab", prefab);
        Set(fan, "mCamera", camera);
        go.SetActive(true);
        fan.Side = PlayerSide.Runner;
        var images = new ImageCache();

        // The second call must replace the three cards, not add to them, leaving exactly cards 4
        // and 5 in their given order.
        fan.SetCards(Cards(1, 2, 3), images);
        fan.SetCards(Cards(4, 5), images);
        // A zero time step lays out the slots without any time passing.
        fan.ManualUpdate(0f);

        var hand = Get<List<HandCardObject>>(fan, "mSlots");
        Assert.Equal(new[] { 4, 5 }, hand.Select(h => h.CardInstance.InstanceId));
        // The two home positions must average to x = 3, the camera's x, to within three decimal
        // places.
        Assert.Equal(3f, (hand[0].HomePosition.x + hand[1].HomePosition.x) / 2f, 3);
    }
}
