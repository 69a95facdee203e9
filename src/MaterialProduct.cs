using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// A material offer of the market: an amount of one material for gems.
/// </summary>
public class MaterialProduct : MyJsonObject {

    // gold worth one gem, as in the compensation rule (money / 250)
    public const int GOLD_PER_GEM = 250;

    public ItemMaterial.Type type;
    public int amount;
    public int gems;

    public MaterialProduct() {
    }

    public override string ToString() {
        return "[MaterialProduct: " + type + "] amount: " + amount + ", gems: " + gems;
    }

    /// <summary>
    /// The gem price is the gold value of the whole amount at GOLD_PER_GEM, rounded up, at least 1.
    /// </summary>
    public static MaterialProduct getInstance(ItemMaterial.Type aType, int aAmount) {
        int value = ItemMaterial.evalPriceByType(aType) * aAmount;
        int gemPrice = Mathf.Max(1, Mathf.CeilToInt((float)value / GOLD_PER_GEM));
        return new MaterialProduct() { type = aType, amount = aAmount, gems = gemPrice };
    }

    #region MyJsonObject Impl
    public override JsonData toJSON() {
        JsonData jsonData = new JsonData();
        jsonData["type"] = new JsonData((int)type);
        jsonData["amount"] = new JsonData(amount);
        jsonData["gems"] = new JsonData(gems);
        return jsonData;
    }

    public override bool parseJSON(JsonData jsonData) {
        try {
            var jsonObj = jsonData.AsObject;
            type = (ItemMaterial.Type)jsonObj["type"].AsInt;
            amount = jsonObj["amount"].AsInt;
            gems = jsonObj["gems"].AsInt;
            return true;
        } catch (Exception ex) {
            Utils.logError("get exception: " + ex);
        }
        return false;
    }
    #endregion
}
