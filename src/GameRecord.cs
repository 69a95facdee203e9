/*
 * Holds one stored record row: its key, creation time, owner uid and an optional data string,
 * filled from JSON by parseJSON. toJSON writes nothing back, and getLocalCreatedTime renders the
 * creation time in local time as a timestamp string.
 */
using UnityEngine;
using System;
using LitJson;

public class GameRecord : MyJsonObject {

    public int pkey;
    public DateTime createdTime;
    public string uid;
    public string data;

    public GameRecord() {
    }

    public override string ToString() {
        return "[GameEvent: " + pkey + "], createdTime: " + createdTime + ", uid: " + uid;
    }

    public static GameRecord getInstance(int aPkey, DateTime aCreatedTime, string aUid) {
        return new GameRecord() { pkey = aPkey, createdTime = aCreatedTime, uid = aUid };
    }

    public string getLocalCreatedTime() {
        // Converts the stored time to local time before formatting, so the result depends on the
        // device's time zone.
        DateTime t = createdTime.ToLocalTime();
        return Utils.getTimestamp(t);
    }
    #region MyJsonObject Impl
    public override JsonData toJSON() {
        return new JsonData();
    }

    public override bool parseJSON(JsonData jsonData) {
        try {
            var jsonObj = jsonData.AsObject;
            pkey = jsonObj["pkey"].AsInt;
            // Reads the snake_case "created_time" key. "data" is optional and is skipped when
            // absent or null, leaving any earlier value in place.
            createdTime = Utils.parseTimestamp(jsonObj["created_time"].ToString());
            uid = jsonObj["uid"].AsString;
            if (jsonObj.ContainsKey("data")) {
                if (jsonObj["data"] != null) {
                    data = jsonObj["data"].AsString;
                }
            }
            return true;
        } catch (Exception ex) {
            Utils.logError("get exception: " + ex);
        }
        return false;
    }
    #endregion //~MyJsonObject
}
