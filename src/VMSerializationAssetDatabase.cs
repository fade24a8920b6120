/*
 * Keeps a registry of VMScriptableObject assets keyed first by exact runtime type and then by
 * asset name. TryGetAsset and IsAsset read from it, and AddAssetToDictionary fills it. A new entry
 * is refused when it is null or when its name is already taken in its type. A name that fails the
 * allowed pattern is logged but still added. GenerateChecksums makes two lowercase MD5 hex
 * strings: one over a binary-serialized list of asset GUIDs, and one over the JSON of every
 * registered asset. Checksums are only made when CalculateChecksums is set and the application is
 * not playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Sirenix.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IXRANEX {
    [CreateAssetMenu(fileName = "VMSerializationAssetDatabase",
        menuName = "IXRANEX/Serialization Asset Database")]
    public class VMSerializationAssetDatabase : VMScriptableObject {
        private const string AllowedAssetNameRegex = "^[a-z0-9_.]([a-z0-9_. ]*[a-z0-9_.])?$";
        /// <summary>
        /// The outer key is the exact runtime type, so an asset registered as a subclass is not
        /// found by a lookup with its base type.
        /// </summary>
        [SerializeField] private Dictionary<Type, Dictionary<string, VMScriptableObject>> Assets = new Dictionary<Type, Dictionary<string, VMScriptableObject>>();
        [SerializeField] private bool VMAssetOnlyFromAssetSet;
        [SerializeField] private bool AutoRefresh = true;
        [SerializeField] private bool LogUnregisteredAssets = false;
        
        [field: SerializeField] public bool CalculateChecksums { get; private set; }
        [field: SerializeField] public string QuantityChecksum { get; private set; }
        [field: SerializeField] public string TotalChecksum { get; private set; }

        /// <summary>
        /// Returns false with asset left null when either the type or the name is missing; the
        /// inner TryGetValue also resets asset to null on a miss.
        /// </summary>
        public bool TryGetAsset(Type type, string name, out VMScriptableObject asset) {
            asset = null;

            var exists = Assets.TryGetValue(type, out var assetsByName);

            if (!exists) {
                return false;
            }

            exists = assetsByName.TryGetValue(name, out asset);

            if (!exists) {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Looks up by GameObjectName rather than by name, and answers true only when the
        /// registered entry is this same object, so a different instance with the same name gives
        /// false.
        /// </summary>
        public bool IsAsset(VMScriptableObject scriptableObject) {
            var exists = Assets.TryGetValue(scriptableObject.GetType(), out var assetsByName);

            if (!exists) {
                return false;
            }

            exists = assetsByName.TryGetValue(scriptableObject.GameObjectName, out var loadedAsset);

            if (!exists) {
                return false;
            }

            return scriptableObject == loadedAsset;
        }

        public void AutoRefreshAssets() {
        }

        /// <summary>
        /// assetsCounter is only incremented when the asset is actually stored; contextObject is
        /// only used for the null-asset log.
        /// </summary>
        public void AddAssetToDictionary(VMScriptableObject asset, ref int assetsCounter, Object contextObject = null) {
            if (asset == null) {
                Debug.LogError("Asset is null", contextObject);
                return;
            }

            var type = asset.GetType();
            // Inner dictionaries are created on the first asset of each type.
            if (!Assets.TryGetValue(type, out var assetsByType)) {
                assetsByType = new Dictionary<string, VMScriptableObject>();
                Assets.Add(type, assetsByType);
            }

            assetsByType.TryGetValue(asset.name, out var loadedAsset);

            // This uses Unity's equality, so a destroyed entry counts as null and gets replaced
            // through the indexer below instead of being reported as a duplicate.
            if (loadedAsset != null) {
                // Both the existing and the new asset are logged so each can be selected from its
                // log entry; the existing one stays registered.
                Debug.LogError(
                    $"There is already different asset with same name: {asset.name} ({type.FullName})", loadedAsset);
                Debug.LogError(
                    $"There is already different asset with same name: {asset.name} ({type.FullName})", asset);
                return;
            }
                

            if (!Regex.IsMatch(asset.name, AllowedAssetNameRegex, RegexOptions.IgnoreCase)) {
                Debug.LogError(
                    $"[{asset.name}] asset contains not allowed characters. Please remove them!",
                    asset);
            }

            // The indexer is used rather than Add so that a destroyed entry left under this name
            // is overwritten without throwing.
            assetsByType[asset.name] = asset;
            assetsCounter++;
        }

        /// <summary>
        /// The total checksum depends on dictionary enumeration order as well as content, because
        /// the JSON strings are concatenated in that order.
        /// </summary>
        private void GenerateChecksums(List<string> assetGuids) {
            if (!CalculateChecksums || Application.isPlaying) {
                return;
            }

            QuantityChecksum = GetObjectHash(assetGuids);
                    Debug.Log("Assets Database Quantity Checksum: " + QuantityChecksum);
            TotalChecksum = GetUnityObjectHash(
                Assets.Values.SelectMany(v => v.Values).ToList());
            Debug.Log("Assets Database Total Checksum: " + TotalChecksum);
        }

        /// <summary>
        /// Serializes the value to binary with the Odin serializer, then hashes those bytes; the
        /// call below picks the byte[] overload because bytes is a byte array.
        /// </summary>
        private string GetObjectHash(object input) {
            var bytes = SerializationUtility.SerializeValue(input, DataFormat.Binary);
            return GetObjectHash(bytes);
        }

        private string GetUnityObjectHash(List<VMScriptableObject> unityObjects) {
            var strBuilder = new StringBuilder();

            if (unityObjects != null) {
                foreach (var asset in unityObjects) {
                    strBuilder.Append(JsonUtility.ToJson(asset));
                }
            }

            // An empty or null list hashes the empty string's UTF-8 bytes.
            return GetObjectHash(Encoding.UTF8.GetBytes(strBuilder.ToString()));
        }

        /// <summary>
        /// MD5 gives 16 bytes, written as 32 lowercase hex characters; "x2" pads each byte, so 0x0A
        /// becomes "0a".
        /// </summary>
        private string GetObjectHash(byte[] input) {
            using (var md5 = MD5.Create()) {
                var hashBytes = md5.ComputeHash(input);

                var strBuilder = new StringBuilder();
                foreach (var b in hashBytes) {
                    strBuilder.Append(b.ToString("x2"));
                }

                return strBuilder.ToString();
            }
        }
    }
}
