using PlayFab.ClientModels;
using PlayFab.Json;

/// <summary>
/// One playable character, made from its catalog item: the item id is the handler, the display
/// name the name, the description its quote, the "TC" price its price, and CustomData a JSON
/// object with "Kind", "SpeedMultiplier" and "StrengthMultiplier".
/// </summary>
public class Character
{
    public const int CommonKind = 0;
    public const int RareKind = 1;
    public const int LegendaryKind = 2;

    private class Stats
    {
        public int Kind = CommonKind;
        public float SpeedMultiplier = 1f;
        public float StrengthMultiplier = 1f;
    }

    private string handler;
    private string name;
    private string quote;
    private int price;
    private Stats stats = new Stats();

    public Character(CatalogItem item)
    {
        handler = item.ItemId;
        name = item.DisplayName;
        quote = item.Description;
        if (item.VirtualCurrencyPrices != null && item.VirtualCurrencyPrices.ContainsKey("TC"))
        {
            price = (int)item.VirtualCurrencyPrices["TC"];
        }
        if (!string.IsNullOrEmpty(item.CustomData))
        {
            stats = JsonWrapper.DeserializeObject<Stats>(item.CustomData);
        }
    }

    public string Handler { get { return handler; } }
    public string Name { get { return name; } }
    public string Quote { get { return quote; } }
    public int Price { get { return price; } }
    public int Kind { get { return stats.Kind; } }
    public float SpeedMultiplier { get { return stats.SpeedMultiplier; } }
    public float StrengthMultiplier { get { return stats.StrengthMultiplier; } }
}
