using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Reads the signed-in account, stored as account.json in the persistent data folder.
/// </summary>
public class AccountManager
{
    [Serializable]
    public class Account
    {
        public string klasse;
    }

    public static Account GetJson()
    {
        return JsonUtility.FromJson<Account>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "account.json")));
    }
}
