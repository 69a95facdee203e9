/*
 * Holds one arena leaderboard row with rank, player identity, country code, win and lose counts
 * and score, filled from a JSON object by parseJSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/*
 	"ranking": 1,
	"pkey": 2,
	"uid": "...",
	"nickname": "...",
	"win": "0",
	"lose": "1",
	"score": "2000"
*/
public class ArenaRanking : MyJsonObject
{
    public int ranking;
    public int pkey;
    public string uid;
    public string nickname;
    public string countryCode;
    public int win;
    public int lose;
    public int score;

    public ArenaRanking()
    {
    }
    
    public override string ToString()
    {
        return "[ArenaRanking][" + ranking + "] pkey: " + pkey + ", uid: " + uid 
            + ", nickname: " + nickname +", win/lose = " + win + "/" + lose + ", score: " + score;
    }

    /// <summary>
    /// A null or empty nickname falls back to the uid.
    /// </summary>
    public string getDisplayName()
    {
        return !string.IsNullOrEmpty(nickname) ? nickname : uid;
    }

    public override bool parseJSON(LitJson.JsonData jsonData)
    {
        try
        {
            IDictionary<string, LitJson.JsonData> objDict = jsonData.AsObject;
            // When objDict is null no field is assigned, the defaults remain, and the method still
            // returns true.
            if (objDict != null)
            {
                this.ranking = objDict["ranking"].AsInt;
                this.pkey = objDict["pkey"].AsInt;
                this.uid = objDict["uid"].AsString;
                this.nickname = objDict["nickname"].AsString;
                this.countryCode = objDict["country_code"].AsString;
                this.score = objDict["score"].AsInt;
                this.win = objDict["win"].AsInt;
                this.lose = objDict["lose"].AsInt;
            }

            return true;
        }
        catch (Exception e)
        {
            // Any exception while reading a field is logged and the method returns false; fields
            // assigned before the failure keep their values.
            Utils.logError("get exception: " + e);
        }

        return false;
    }
}
