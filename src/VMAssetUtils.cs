/*
 * Builds or refreshes a list of ScriptableObject assets from rows of sheet data. It reuses any
 * asset the loaded serialization database already holds for a row's ID, and otherwise creates one
 * and registers it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityQuickSheet;
using IXRANEX;

public static class VMAssetUtils
{
    public static void CreateAssets<T1, T2>(ref List<T1> assetList, T2[] dataArray, Func<T2, string> getPath, ScriptableObject dataHolder) where T1 : VMAsset<T2> where T2 : IBaseData
    {
        var assetPaths = new List<string>();

        if (assetList == null)
        {
            assetList = new List<T1>();
        }
        else
        {
            assetList.Clear();
        }

        for (var i = 0; i < dataArray.Length; i++)
        {
            var dataVar = dataArray[i];
            T1 tempAsset = default;
            var newAssetPath = getPath(dataVar);

            tempAsset = CreateAssetAtRuntime<T1, T2>(dataVar);

            tempAsset.Data = dataVar;

            tempAsset.InitializeScriptableObject();
            // Rows sharing an ID resolve to the same asset, so the list keeps one entry and the
            // last row's Data wins.
            if (!assetList.Contains(tempAsset))
            {
                assetList.Add(tempAsset);
            }
            assetPaths.Add(newAssetPath);
        }
    }

    private static T1 CreateAssetAtRuntime<T1, T2>(T2 data) where T1 : VMAsset<T2> where T2 : IBaseData
    {
        // Takes the first loaded database; with none loaded the index throws.
        var db = Resources.FindObjectsOfTypeAll(typeof(VMSerializationAssetDatabase))[0] as VMSerializationAssetDatabase;

        db.TryGetAsset(typeof(T1), data.ID, out var obj);
        var myObj = (T1)obj;

        if (myObj == null)
        {
            int index = 0;
            myObj = ScriptableObject.CreateInstance<T1>();

            myObj.name = data.ID;
            db.AddAssetToDictionary(myObj, ref index, null);
        }

        return myObj;
    }
}
