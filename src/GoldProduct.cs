/// <summary>
/// A gold pack of the market, bought with gems (products_data "gold_product").
/// </summary>
public class GoldProduct {

    public string title;
    public int amount;
    public int gems;

    public GoldProduct() {
    }

    public override string ToString() {
        return "[GoldProduct: " + title + "] amount: " + amount + ", gems: " + gems;
    }

    public static GoldProduct getInstance(string aTitle, int aAmount, int aGems) {
        return new GoldProduct() { title = aTitle, amount = aAmount, gems = aGems };
    }
}
