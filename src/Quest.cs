using System.Collections.Generic;
using LitJson;

/// <summary>
/// A quest offered on the map: loot a land or attack a village, at the land of landIndex.
/// </summary>
public class Quest : MyJsonObject
{
	public enum Type {
		Unknown			= 0,
		Loot			= 1,
		Attack_Village	= 2,
	}

	public Quest.Type type;
	public int landIndex;

	public Quest()
	{
	}

	public override string ToString()
	{
		return "[Quest: " + type + "] land: " + landIndex;
	}

	public string getName()
	{
		return Utils.getString("S_QUEST_NAME_" + type.ToString().ToUpper());
	}

	public override JsonData toJSON()
	{
		JsonData jsonData = new JsonData();
		jsonData["type"] = new JsonData((int)type);
		jsonData["landIndex"] = new JsonData(landIndex);
		return jsonData;
	}

	public override bool parseJSON(JsonData jsonData)
	{
		try
		{
			IDictionary<string, JsonData> jsonObj = jsonData.AsObject;
			type = (Quest.Type)jsonObj["type"].AsInt;
			landIndex = jsonObj["landIndex"].AsInt;
			return true;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
		}
		return false;
	}
}
