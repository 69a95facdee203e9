/*
 * Describes one arena reward granted to a player for a ranking within a challenge rule and
 * category, filled from a JSON object by parseJSON. generateTitle builds a localized title from
 * the category and rank, and isClaimable reports whether the status is still INIT.
 */
using System;
using System.Collections;
using System.Collections.Generic;

// "pkey": 8,
// "uid": "...",
// "rule": "1",
// "category": "1",
// "ranking": "1",
// "type": "1",
// "amount": "500",
// "status": "0",
// "updated_time": "2015-01-25 18:47:38",
// "created_time": "2015-01-25 18:47:36"

public class ArenaReward : MyJsonObject
{
    public enum Type
    {
        Unknow = 0,
        Gem = 1
    }

    /// <summary>
    /// INIT marks a reward not yet claimed; CLAIMED marks one already taken.
    /// </summary>
    public enum Status
    {
        INIT = 0,
        CLAIMED = 1
    }

    public int pkey;
    public string uid;
    public Challenge.Rule rule;
    public Challenge.Category category;
    public int ranking;
    public Type type;
    public int amount;
    public Status status;

    public DateTime updatedTime = new DateTime();
    public DateTime createdTime = new DateTime();
    
    public ArenaReward()
    {
    }

    public override string ToString()
    {
        return "[ArenaReward] uid: " + uid + ", ranking: " + ranking + ", type: " + type + ", amount: " + amount;
    }

    public string generateTitle()
    {
        // Categories other than v22, v44 and v88 leave this empty in the title.
        string strCategory = string.Empty;
        if (this.category == Challenge.Category.v22)
        {
            strCategory = "2v2";
        }
        else if (this.category == Challenge.Category.v44)
        {
            strCategory = "4v4";
        }
        else if (this.category == Challenge.Category.v88)
        {
            strCategory = "8v8";
        }

        string strRanking = this.ranking.ToString();
        // Only English adds ordinal suffixes: 1 gives "1st", 3 gives "3rd", 11 gives "11th". Other
        // languages use the bare number, so category v44 with ranking 2 in English passes "4v4"
        // and "2nd".
        if (GameManager.isEnglish())
        {
            if (this.ranking == 1)
            {
                strRanking = "1st";
            }
            else if (this.ranking == 2)
            {
                strRanking = "2nd";
            }
            else if (this.ranking == 3)
            {
                strRanking = "3rd";
            }
            else
            {
                strRanking = this.ranking + "th";
            }
        }

        return Utils.getString("S_ARENA_REWARD_TITLE", strCategory, strRanking);
    }

    public bool isClaimable()
    {
        return this.status == Status.INIT;
    }
    
    public override bool parseJSON(LitJson.JsonData jsonData)
    {
        try
        {
            IDictionary<string, LitJson.JsonData> objDict = jsonData.AsObject;

            this.pkey = jsonData["pkey"].AsInt;
            this.uid = jsonData["uid"].AsString;
            // Integer codes are cast straight to enums, so an unlisted code keeps its raw number
            // as the enum value.
            this.rule = (Challenge.Rule)jsonData["rule"].AsInt;
            this.category = (Challenge.Category)jsonData["category"].AsInt;
            this.ranking = jsonData["ranking"].AsInt;
            this.type = (Type)jsonData["type"].AsInt;
            this.amount = jsonData["amount"].AsInt;
            this.status = (Status)jsonData["status"].AsInt;
            // Only created_time is read here; updatedTime keeps its default DateTime.
            this.createdTime = Utils.parseTimestamp(jsonData["created_time"].AsString, "yyyy-MM-dd HH:mm:ss");

            return true;
        }
        catch (Exception e)
        {
            // Any exception is logged and false is returned; fields assigned before it keep their
            // values.
            Utils.logError("get exception: " + e);
        }

        return false;
    }
}
