using System.IO;
using UnityEngine;
using Xunit;
using static Play;

// J8: items and drinks come and go through the dialog tags, the item menu lists them, an item used on
// an object runs that object's item dialog. Dialogs: Dialogs/en/SunsetApartment/bar.txt.
public class InventoryTests
{
	static InventoryPopup Popup { get { return SceneManager.Instance.inventoryPopup; } }

	// The notice holds the dialog until it has been up a second and the player presses a key.
	static void Notice(string message)
	{
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() == Popup && Popup.text.text == message, 10f));
		Engine.Run(1.1f);
		Player.Command("Return");
	}

	static int ItemsShown()
	{
		int count = 0;
		foreach (Transform t in SceneManager.Instance.inventoryMenu.transform)
			count += t.name.StartsWith("InventoryItem") && t.gameObject.activeSelf ? 1 : 0;
		return count;
	}

	[Fact]
	public void TakenItemsAreListedAndTheGlassUsedOnTheBarRunsItsDialog()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Keys("Return", "wait 1", "UpArrow", "UpArrow", "UpArrow", "Return", "wait 0.5", "Return");
		Advance();
		Assert.True(Launch.RunUntil(() => DialogManager.Instance.DialogMenu.HighlightedText().StartsWith("Take them"), 10f));
		Player.Command("Return");
		Notice("Brass key added to items");
		Notice("Empty glass added to items");
		Assert.True(Says("You pocket the key"));
		Advance();
		Assert.True((bool)Memory.Get("$item_key") && (bool)Memory.Get("$item_glass"));
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() == SceneManager.Instance.setMenu, 5f));

		// The ITEMS option lists every item carried.
		SceneManager.Instance.LoadInventory();
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() == SceneManager.Instance.inventoryMenu, 5f));
		Assert.Equal(2, ItemsShown());
		Keys("Escape");
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() == SceneManager.Instance.setMenu, 5f));

		// On the bar the item icon lists only what the bar has an action for.
		Keys("Return", "wait 1", "Return");
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() == SceneManager.Instance.inventoryMenu, 5f));
		Assert.Equal(1, ItemsShown());
		Keys("wait 1", "Return");
		Assert.True(Says("You set the glass on the counter."));
		Assert.Equal("glass", (string)Memory.Get("currNode"));
	}

	[Fact]
	public void RemovingAnItemNotCarriedStillGivesNoticeAndASilentAddGivesNone()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Keys("Return", "wait 1");
		DialogManager.Instance.PrintText("<removeInventory id=$item_key>Gone.");
		Notice("Brass key removed from items");
		Assert.False((bool)Memory.Get("$item_key"));

		DialogManager.Instance.PrintText("<addInventory id=$item_key silent>Quiet.");
		Assert.True(Says("Quiet."));
		Assert.False(Popup.gameObject.activeSelf);
		Assert.True((bool)Memory.Get("$item_key"));
	}

	[Fact]
	public void ADrinkIsMixedFromTheMenuServedIntoTheItemsAndDrunk()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Keys("Return", "wait 1");
		Memory.Set("$item_glass", true);
		DialogManager.Instance.LoadDialog("SunsetApartment/bar", "glass");
		Advance();
		Assert.True(Launch.RunUntil(() => DialogManager.Instance.DialogMenu.HighlightedText() != string.Empty, 10f));

		// "Something else" turns the menu on by two, so the third drink comes first.
		string third = (string)Memory.Get("$drink_2_name");
		Keys("DownArrow", "DownArrow", "Return");
		Assert.True(Launch.RunUntil(() => DialogManager.Instance.DialogMenu.HighlightedText().StartsWith(third), 10f));
		Keys("wait 1", "Return");
		Notice("Empty glass removed from items");
		float sweet = third == "Sunset Fizz" ? 3 : third == "Old Anchor" ? 1 : 2;
		Assert.True(Says("You mix the " + third + ": sweet " + sweet + ","));
		Advance();
		Notice(third + " served");
		Assert.True((bool)Memory.Get("$inventory_drink"));
		Assert.False((bool)Memory.Get("$item_glass"));

		// The drink's own menu in the item list drinks it.
		Advance();
		Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() == SceneManager.Instance.setMenu, 5f));
		SceneManager.Instance.LoadInventory();
		Keys("wait 1", "Return", "wait 1");
		Assert.Equal("Drink it", DialogManager.Instance.DialogMenu.HighlightedText());
		Keys("Return");
		Notice("Drink has become Empty glass");
		Assert.True(Says("You drink the " + third + "."));
		Assert.False((bool)Memory.Get("$inventory_drink"));
		Assert.Equal(1f, (float)Memory.Get("$ach_tooSophisticated"));
	}

	[Fact]
	public void ALanguageChangeReloadsTheDrinksInThatLanguage()
	{
		Launch.ToFirstSet(Launch.NewDataFolder());
		Keys("Return", "wait 1");
		LanguageManager.AdvanceLanguage();
		DialogManager.Instance.PrintText("<populateDrinks node=mixed>Menu.");
		Assert.True(Says("Menu."));
		Assert.Contains((string)Memory.Get("$drink_0_name"), new[] { "サンセットフィズ", "オールドアンカー", "レインチェック" });
	}

	[Fact]
	public void DrinksAndItemsLoadFromDataFilesEndingInANewline()
	{
		// A copy of the game's data whose drink and item lists end in a newline, as an editor may save them.
		string resources = Resources.RootPath;
		string copy = Launch.NewDataFolder();
		foreach (string file in Directory.GetFiles(resources, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(copy, Path.GetRelativePath(resources, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		File.AppendAllText(Path.Combine(copy, "Dialogs/en/data/drinks.txt"), "\n");
		File.AppendAllText(Path.Combine(copy, "Dialogs/en/data/inventory.txt"), "\n");
		try
		{
			Resources.RootPath = copy;
			// A new process reads the item list afresh.
			InventoryMenu.inventoryItems = null;
			Launch.ToFirstSet(Launch.NewDataFolder());
			Keys("Return", "wait 1");
			DialogManager.Instance.PrintText("<populateDrinks node=mixed>Menu.");
			Assert.True(Says("Menu."));
			Assert.Contains((string)Memory.Get("$drink_2_name"), new[] { "Sunset Fizz", "Old Anchor", "Rain Check" });

			DialogManager.Instance.PrintText("<addInventory id=$item_key>Got it.");
			Notice("Brass key added to items");
			Assert.True(Says("Got it."));
			Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() == SceneManager.Instance.setMenu, 5f));
			// The items list lists it, and Escape closes it.
			SceneManager.Instance.LoadInventory();
			Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() == SceneManager.Instance.inventoryMenu, 5f));
			Assert.Equal(1, ItemsShown());
			Keys("wait 1", "Escape");
			Assert.True(Launch.RunUntil(() => MenuManager.ActiveMenu() == SceneManager.Instance.setMenu, 5f));
		}
		finally
		{
			Resources.RootPath = resources;
			InventoryMenu.inventoryItems = null;
		}
	}
}
