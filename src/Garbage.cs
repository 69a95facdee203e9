using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// Litter left in the shop; picking it up pays its value. Its position is kept so it stays put
/// across sessions.
/// </summary>
public class Garbage : MyJsonObject {

    public const int TOTAL_STYLE = 3;

    public int value;
    public int style = 1;
    public float x;
    public float y;

    public Garbage() {
    }

    public override string ToString() {
        return "[Garbage: " + style + "] value: " + value + ", (x, y) = (" + x + ", " + y + ")";
    }

    /// <summary>
    /// A new piece of one of the styles, worth 5 to 15 gold per 10 player levels (started). Null
    /// when there is no player yet.
    /// </summary>
    public static Garbage getInstance() {
        if (GameData.instance == null || GameData.instance.playerData == null) {
            return null;
        }
        int levelStep = GameData.instance.playerData.level / 10 + 1;
        Garbage g = new Garbage();
        g.style = Utils.randomIntWithin(1, TOTAL_STYLE);
        g.value = Utils.randomIntWithin(5, 15) * levelStep;
        return g;
    }

    public string getSpriteFilename() {
        return "garbage_" + style;
    }

    #region MyJsonObject Impl
    public override JsonData toJSON() {
        JsonData jsonData = new JsonData();
        jsonData["value"] = new JsonData(value);
        jsonData["style"] = new JsonData(style);
        jsonData["x"] = new JsonData((double)x);
        jsonData["y"] = new JsonData((double)y);
        return jsonData;
    }

    public override bool parseJSON(JsonData jsonData) {
        try {
            var jsonObj = jsonData.AsObject;
            value = jsonObj["value"].AsInt;
            style = jsonObj["style"].AsInt;
            x = jsonObj["x"].AsFloat;
            y = jsonObj["y"].AsFloat;
            return true;
        } catch (Exception ex) {
            Utils.logError("get exception: " + ex);
        }
        return false;
    }
    #endregion
}
