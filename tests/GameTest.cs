using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine is one static world, as in a running game: tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the program afresh with saved data in a temporary GAME_DATA_DIR.
public abstract class GameTest : IDisposable
{
	protected readonly string dataDir;

	protected GameTest()
	{
		dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataDir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		EngineHost.Reset();
		UnityEngine.Random.InitState(7);
		// A fresh program start: no game loaded yet.
		GameData.instance = null;
		PersistentData.instance = null;
		TempData.instance = null;
	}

	// A new piece of furniture as the shop buys it (EquipmentListDialog.confirmedBuy): a rack is built as a Rack.
	protected static Equipment furniture(Equipment.Type type)
	{
		Equipment e = Equipment.getInstance(type);
		if (e.isRack()) {
			Rack rack = new Rack();
			rack.parseJSON(e.toJSON());
			rack.init();
			e = rack;
		}
		return e;
	}

	public void Dispose()
	{
		EngineHost.Reset();
		try {
			Directory.Delete(dataDir, true);
		}
		catch (IOException) {
		}
	}
}
