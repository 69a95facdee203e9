/*
 * Holds one arena battle record between a player and an opponent, filled from a JSON object by
 * parseJSON. Display names fall back to the uid when the nickname is null or empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ArenaHistory : MyJsonObject
{
    public string uid;
    public string nickname;
    public string opponentUid;
    public string opponentNickname;
    public int battleTime;
    public bool bVictory;

    public DateTime createdTime = new DateTime();
    
    public ArenaHistory()
    {
    }

    public override string ToString()
    {
        return "[ArenaRanking] uid: " + uid + ", nickname: " + nickname + ", opponentUid: " + opponentUid +", opponentNickname: " + opponentNickname +", battleTime: " + battleTime + ", bVictory: " + bVictory;
    }

    public string getDisplayName()
    {
        return !string.IsNullOrEmpty(nickname) ? nickname : uid;
    }

    public string getOpponentDisplayName()
    {
        return !string.IsNullOrEmpty(opponentNickname) ? opponentNickname : opponentUid;
    }

    /// <summary>
    /// Each field is read by key in order; any exception thrown while reading is logged and false
    /// is returned, and fields assigned before the throw keep their new values.
    /// </summary>
    public override bool parseJSON(LitJson.JsonData jsonData)
    {
        try
        {
            IDictionary<string, LitJson.JsonData> objDict = jsonData.AsObject;

            this.uid = jsonData["uid"].AsString;
            this.nickname = jsonData["nickname"].AsString;
            this.opponentUid = jsonData["opponent_uid"].AsString;
            this.opponentNickname = jsonData["opponent_nickname"].AsString;
            this.battleTime = jsonData["battle_time"].AsInt;
            // The victory flag arrives as an integer, and only 1 counts as a win.
            this.bVictory = jsonData["victory"].AsInt == 1;
            // The created_time text is parsed with the "yyyy-MM-dd HH:mm:ss" pattern.
            this.createdTime = Utils.parseTimestamp(jsonData["created_time"].AsString, "yyyy-MM-dd HH:mm:ss");

            return true;
        }
        catch (Exception e)
        {
            Utils.logError("get exception: " + e);
        }

        return false;
    }
}
