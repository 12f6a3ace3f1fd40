/*
 * Loads a tab-separated drink table for the current language and publishes drinks into Memory
 * under $drink_ keys. LoadDrinks fills drinkList on Init and again on Reload. BuildDrinkMenu
 * shuffles the list and writes one menu entry per position. SetDrink copies the drink at a
 * position, so an entry's setDrink index only matches while the list order is unchanged.
 * CycleDrinkMenu rotates that order and rewrites the entries, and AddDrink and ClearDrink report
 * the drink name held in Memory to the inventory popup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class DrinkManager : Manager
{

    #region Instance
    private static DrinkManager instance;
    /// <summary>
    /// Reads go through Manager's GetInstance with the cached field, and the setter only logs an
    /// exception instead of assigning.
    /// </summary>
    public static DrinkManager Instance
    {
        get
        {
            return GetInstance(ref instance);
        }
        private set
        {
            Debug.LogException(new InvalidOperationException("Cannot assign to DrinkManager Instance. (" + value + ")"));
        }
    }
    #endregion

    /// <summary>
    /// The order of this list is meaningful: menu entries and SetDrink address drinks by their
    /// position in it.
    /// </summary>
    private List<Drink> drinkList = new List<Drink>();

    protected override void Init()
    {
        LoadDrinks();
    }

    private void LoadDrinks()
    {
        // The path depends on the current localization string, so Reload after a language change
        // loads that language's table.
        TextAsset data = (TextAsset)Resources.Load("Dialogs/" + LanguageManager.LocalizationString + "/data/drinks");
        // RemoveEmptyEntries drops blank lines, including the one after a trailing newline.
        string[] lines = data.text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < lines.Length; ++i)
        {
            // Columns in order: name, id, icon, sweet, bitter, fruit, sour, spicy, alcohol,
            // kosher, vegan, glutenfree, vegetarian, alcoholfree, description. A line with fewer
            // than 15 tab-separated fields throws an index exception.
            string[] split = lines[i].Split(new char[] { '\t' });
            Drink newDrink = new Drink(split[0], split[1], split[2], split[3], split[4], split[5], split[6], split[7], split[8], split[9], split[10], split[11], split[12], split[13], split[14]);
            drinkList.Add(newDrink);
        }
    }

    public void Reload()
    {
        // Clearing first keeps a reload from appending a second copy of every drink.
        drinkList.Clear();
        LoadDrinks();
    }

    /// <summary>
    /// index is a position in the current, possibly shuffled or rotated, list, and an out-of-range
    /// value throws.
    /// </summary>
    public void SetDrink(int index)
    {
        Drink target = drinkList[index];
        Memory.Set("$drink_description", target.description, false, false);
        Memory.Set("$drink_sweet", target.sweet, false, false);
        Memory.Set("$drink_bitter", target.bitter, false, false);
        Memory.Set("$drink_sour", target.sour, false, false);
        Memory.Set("$drink_spicy", target.spicy, false, false);
        // Memory key names differ from the field names here: fruity comes from fruit and boozy
        // from alcohol.
        Memory.Set("$drink_fruity", target.fruit, false, false);
        Memory.Set("$drink_boozy", target.alcohol, false, false);
        Memory.Set("$drink_icon", target.icon, false, false);
        Memory.Set("$drink_name", target.name, false, false);
        Memory.Set("$drink_kosher", target.kosher, false, false);
        Memory.Set("$drink_vegan", target.vegan, false, false);
        Memory.Set("$drink_glutenfree", target.glutenfree, false, false);
        Memory.Set("$drink_vegetarian", target.vegetarian, false, false);
        Memory.Set("$drink_alcoholfree", target.alcoholfree, false, false);
    }

    public void AddDrink()
    {
        // If no drink name is in Memory, the placeholder text is shown with the suffix, which is
        // Japanese for JP and English otherwise.
        SceneManager.Instance.inventoryPopup.AddItem("$inventory_drink", (string)Memory.Get("$drink_name", "[Memory Value Not Defined]") + (LanguageManager.Localization == LocalizationCode.JP ? "をもらった" : " served"));
    }

    public void ClearDrink()
    {
        SceneManager.Instance.inventoryPopup.RemoveItem("$inventory_drink", (string)Memory.Get("$drink_name", "[Memory Value Not Defined]") + (LanguageManager.Localization == LocalizationCode.JP ? "を失った" : " removed from items"));
    }

    public void BuildDrinkMenu(string node)
    {
        // Each position is swapped with a random one. The swap index is Random.value scaled by
        // 1000, truncated, then taken modulo the count: a value of 0.4567 gives 456, and with 10
        // drinks that is position 6.
        for (int i = 0; i < drinkList.Count; ++i)
        {
            int swap = (int)(1000 * UnityEngine.Random.value) % drinkList.Count;
            Drink tempDrink = drinkList[i];
            drinkList[i] = drinkList[swap];
            drinkList[swap] = tempDrink;
        }

        for (int i = 0; i < drinkList.Count; ++i)
        {
            string memory = "$drink_" + i + "_menu";
            // Example: a drink named Sunrise at position 2 with node Bar gives
            // *[[Sunrise<setDrink=2>|Bar]]. The _name key below records the name at the same
            // position.
            string drink = "*[[" + drinkList[i].name + "<setDrink=" + i + ">|" + node + "]]";
            Memory.Set(memory, drink, false, false);
            memory = "$drink_" + i + "_name";
            drink = drinkList[i].name;
            Memory.Set(memory, drink, false, false);
        }
    }

    public void CycleDrinkMenu(string node, int cycleIndex)
    {
        // New position i takes old position (i + cycleIndex) mod count, so with four drinks and
        // cycleIndex 1, [A,B,C,D] becomes [B,C,D,A]. A negative sum gives a negative index and
        // throws.
        List<Drink> buffer = new List<Drink>();
        for (int i = 0; i < drinkList.Count; ++i)
        {
            buffer.Add(drinkList[(i + cycleIndex) % drinkList.Count]);
        }
        drinkList = buffer;
        // Only the _menu keys are rewritten, so the _name keys still reflect the order from
        // BuildDrinkMenu.
        for (int i = 0; i < drinkList.Count; ++i)
        {
            string memory = "$drink_" + i + "_menu";
            string drink = "*[[" + drinkList[i].name + "<setDrink=" + i + ">|" + node + "]]";
            Memory.Set(memory, drink, false, false);
        }
    }

    public class Drink
    {
        public string name;
        public string id;
        public float sweet;
        public float bitter;
        public float fruit;
        public float sour;
        public float spicy;
        public float alcohol;
        public string description;
        public string icon;
        public float kosher;
        public float vegan;
        public float glutenfree;
        public float vegetarian;
        public float alcoholfree;

        /// <summary>
        /// Parameters follow the table's column order, which differs from the field declaration
        /// order.
        /// </summary>
        public Drink(string _name, string _id, string _icon, string _sweet, string _bitter, string _fruit, string _sour, string _spicy, string _alcohol, string _kosher, string _vegan, string _glutenfree, string _vegetarian, string _alcoholfree, string _description)
        {
            name = _name;
            id = _id;
            // Parsing uses the invariant culture, so '.' is the decimal point and commas count as
            // thousands separators ("1,000" gives 1000). A field that fails to parse leaves the
            // value at 0.
            float.TryParse(_sweet, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sweet);
            float.TryParse(_bitter, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out bitter);
            float.TryParse(_fruit, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out fruit);
            float.TryParse(_alcohol, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out alcohol);
            float.TryParse(_sour, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out sour);
            float.TryParse(_spicy, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out spicy);
            float.TryParse(_kosher, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out kosher);
            float.TryParse(_vegan, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vegan);
            float.TryParse(_glutenfree, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out glutenfree);
            float.TryParse(_vegetarian, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out vegetarian);
            float.TryParse(_alcoholfree, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out alcoholfree);
            icon = _icon;
            description = _description;
        }
    }
}
