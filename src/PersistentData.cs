/*
 * Keeps one process-wide save object, holding total elapsed time and in-app purchase transactions,
 * and moves it to and from an AES-encrypted JSON file under the application's persistent data
 * path. load reads and decrypts the file, then parseJsonString and parseJsonData replace the
 * static instance with a new one filled by parseJSON; a missing file falls back to reset. save
 * serializes instance through toJSON, encrypts it with the same key load uses, and writes it after
 * making sure the directory exists. saveTransaction skips a full-version purchase once one is
 * recorded, and clearTransactions can keep the first such record while dropping the rest.
 */
using System.Collections.Generic;
using LitJson;
using Common.Cryptography;

public class PersistentData : MyJsonObject
{
    /// <summary>
    /// Shared by every static method here; stays null until reset, load or a parse assigns it.
    /// </summary>
    public static PersistentData instance = null;
    public Monster playerData = null;	// 自机

    float overallElapsedTime;
    List<IAPTransaction> transactions = new List<IAPTransaction>();

    public PersistentData()
    {
    }

	public static void reset ()
	{
        instance = new PersistentData();
    }

    public IAPTransaction saveTransaction(IAPProduct product)
    {
        // Other products are always recorded; a full-version product is added only if no
        // full-version transaction is in the list yet, so a repeat returns null instead of a new
        // record.
        bool needSave = true;
        if(product.isFullVersionProduct())
        {
            foreach(IAPTransaction t in transactions)
            {
                if (IAPManager.isFullVersionProduct(t.productId))
                {
                    needSave = false;
                    break;
                }
            }
        }
        if (needSave)
        {
            Const.Platform platform = GameManager.getPlatform();
            IAPTransaction t = IAPTransaction.getInstance(product, platform);
			transactions.Add(t);
            return t;
        }
        else
            return null;
    }
    public List<IAPTransaction> getTransactions()
    {
        return transactions;
    }
    public void clearTransactions(bool bKeepFullVersion = true)
    {
        // Only the first full-version transaction found survives; with bKeepFullVersion false the
        // list is emptied completely.
        IAPTransaction fullVersionTransaction = null;
        if (bKeepFullVersion)
        {
            foreach(IAPTransaction t in transactions)
            {
                if (IAPManager.isFullVersionProduct(t.productId))
                {
                    fullVersionTransaction = t;
                    break;
                }
            }
        }
        transactions.Clear();
        if (fullVersionTransaction != null)
            transactions.Add(fullVersionTransaction);
    }

    public void increaseOverallElapsedTime(float val)
    {
        overallElapsedTime += val;
    }

    public static string getDirPath()
    {
        // For example, a persistentDataPath of "/data" gives "/data/_persistent_data", and
        // getFilePath appends "/PersistentData.gd" to that.
        return UnityEngine.Application.persistentDataPath + "/_persistent_data";
    }
    public static string getFilePath()
    {
        return getDirPath() + "/PersistentData.gd";
    }

	public static string getJsonString()
	{
		return PersistentData.instance.toJSON().ToJson();
	}
	public static bool parseJsonString(string content)
	{
		try
		{
			JsonData jsonobj = JsonMapper.ToObject(content);
			if (jsonobj != null && jsonobj.IsObject)
			{
				return PersistentData.parseJsonData(jsonobj);
			}
			else
				return false;
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
			return false;
		}
	}
	public static bool parseJsonData(JsonData jsonobj)
	{
		try
		{
			// The instance is replaced before parsing, so a parse failure leaves a new, partly
			// filled instance rather than the earlier data.
			PersistentData.instance = new PersistentData();
			return PersistentData.instance.parseJSON(jsonobj);
		}
		catch (System.Exception e)
		{
			Utils.logError("get exception: " + e);
			return false;
		}
	}

	public static void save()
	{
		try
		{
			if (PersistentData.instance != null)
			{
				string dir = PersistentData.getDirPath();
				// The directory is created first so the file path below has an existing parent
				// folder.
				System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(dir);
				if(dirInfo != null)
				{
					if (!dirInfo.Exists)
					{
						dirInfo.Create();
					}
				}
				string content = PersistentData.instance.toJSON().ToJson();
				
				// encrypt the data
				content = AES.Encrypt(content, "PLACEHOLDER_ENCRYPTION_KEY");
				
				string path = PersistentData.getFilePath();
				Utils.writeFile(path, content);
			}
			else
			{
				Utils.logWarning("there is no instance existed! can't save data...");
			}
		}
		catch (System.Exception e)
		{
			Utils.logWarning("get an exception: " + e);
		}
	}

	public static PersistentData load(bool bForce = false)
	{
		// With bForce an already loaded instance is reread from disk; otherwise the cached
		// instance is returned untouched.
		if (PersistentData.instance == null || bForce)
		{
			try
			{
                string path = PersistentData.getFilePath();
                if (System.IO.File.Exists(path))
				{
					long size = Utils.getFileSize(path);
					size = size / 1024;	// convert size from byte to KB
					string content = Utils.readFile(path);

					// decrypt the file contents
					content = AES.Decrypt(content, "PLACEHOLDER_ENCRYPTION_KEY");
					
					PersistentData.parseJsonString(content);
				}
				else
				{
					Utils.logWarning("cannot find the game data file!");

					// A missing file starts a fresh empty save instead of leaving instance null.
					reset();
				}
			}
			catch (System.Exception e)
			{
				// On a read or decryption exception instance is left as it was, which is null on a
				// first load.
				Utils.logWarning("get an exception: " + e);
			}
		}

		return PersistentData.instance;
    }

    public override JsonData toJSON()
    {
        JsonData jd = new JsonData();
		jd.SetJsonType(JsonType.Object);

        // These key names must match the ones parseJSON reads.
        jd["overallElapsedTime"] = new JsonData(overallElapsedTime);
        jd["transactions"] = List2JsonArray<IAPTransaction>(transactions);

        return jd;
    }
    public override bool parseJSON(JsonData jsonData)
	{
		try
		{
            IDictionary<string, JsonData> content = jsonData.AsObject;

            // Both keys are required; a missing one throws, is logged, and returns false, possibly
            // after overallElapsedTime has already been overwritten.
            overallElapsedTime = content["overallElapsedTime"].AsFloat;
            transactions = JsonArray2List<IAPTransaction>(content["transactions"]);

            return true;
		}
		catch (System.Exception e)
		{
			Utils.logError ("get exception: " + e);
		}
		return false;
	}
}
