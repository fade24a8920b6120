/*
 * Tests three Json.NET converters together: one for dictionaries, one for Vector2Int and one for
 * delegates. A holder is saved and then loaded into a different, already filled holder. Dictionary
 * JSON with bad keys, bad values or null values is read to see which entries are skipped and what
 * gets logged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace IXRANEX.Tests
{
    public class ScoreTable : Dictionary<string, int>
    {
    }

    public class RewardTable : Dictionary<string, SaveTarget>
    {
    }

    /// <summary>
    /// IDictionaryWithNullValueAllowed is what keeps a null value from producing a warning in the
    /// dictionary test.
    /// </summary>
    public class OptionalRewardTable : Dictionary<string, SaveTarget>, IDictionaryWithNullValueAllowed
    {
    }

    public class SaveTarget : VMSerializableScriptableObject
    {
        [JsonProperty] public int Hits;

        public void Hit()
        {
            Hits++;
        }

        public Action Anonymous()
        {
            // Returns a lambda, so the delegate holds an anonymous method. The converter warns
            // about this when saving.
            return () => Hits += 100;
        }
    }

    public class SaveHolder : VMSerializableScriptableObject
    {
        [JsonProperty] public ScoreTable Scores = new ScoreTable();
        [JsonProperty] public ConcurrentDictionary<int, string> Names = new ConcurrentDictionary<int, string>();
        [JsonProperty] public Vector2Int Cell;
        [JsonProperty] public SaveTarget Target;
        [JsonProperty] public Action OnHit;
    }

    [Collection("Unity")]
    public class ConverterTests
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new VMSerializationDictConverter(), new VMSerializationVector2IntConverter(), new VMSerializationDelegateConverter() }
        };

        private static SaveHolder CreateHolder()
        {
            var holder = ScriptableObject.CreateInstance<SaveHolder>();
            holder.Target = ScriptableObject.CreateInstance<SaveTarget>();
            return holder;
        }

        [Fact]
        public void SaveAndLoadRestoresDictionariesVectorAndDelegate()
        {
            var saved = CreateHolder();
            saved.Scores["gold"] = 7;
            saved.Names[3] = "three";
            saved.Cell = new Vector2Int(4, -2);
            saved.OnHit = saved.Target.Hit;
            // OnHit now holds two calls: Hit on the target and the anonymous +100.
            saved.OnHit += saved.Target.Anonymous();
            string json;
            using (var log = new LogCapture())
            {
                json = JsonConvert.SerializeObject(saved, Settings);
                Assert.Contains(log.Entries, e => e.Type == LogType.Warning && e.Message.Contains("anonymous"));
            }

            // A new holder with its own Target shows that the loaded delegate is bound to the
            // loaded target, not the saved one.
            var loaded = CreateHolder();
            var scores = loaded.Scores;
            var existingCalls = 0;
            // This handler exists before loading, so the test can check that loading keeps it.
            loaded.OnHit = () => existingCalls++;
            // PopulateObject fills the existing holder. The test expects the same ScoreTable
            // object to receive the entries, and the earlier OnHit handler to remain next to the
            // loaded one.
            JsonConvert.PopulateObject(json, loaded, Settings);
            loaded.OnHit();

            // A dictionary is written as two parallel arrays, k for keys and v for values.
            Assert.Contains("\"Scores\":{\"k\":[\"gold\"],\"v\":[7]}", json);
            Assert.Same(scores, loaded.Scores);
            Assert.Equal(7, loaded.Scores["gold"]);
            Assert.Equal("three", loaded.Names[3]);
            Assert.Equal(new Vector2Int(4, -2), loaded.Cell);
            // One call reached the old handler and one reached Hit on the loaded target. Hits of 1
            // rather than 101 shows the anonymous part was not restored. The saved target was
            // never called.
            Assert.Equal(1, existingCalls);
            Assert.Equal(1, loaded.Target.Hits);
            Assert.Equal(0, saved.Target.Hits);
        }

        [Fact]
        public void DictionaryEntryThatFailsIsSkippedAndNullValueIsWarnedUnlessAllowed()
        {
            using var log = new LogCapture();
            // A null value in a table that allows nulls loads silently.
            var optional = JsonConvert.DeserializeObject<OptionalRewardTable>("{\"k\":[\"a\"],\"v\":[null]}", Settings);
            Assert.Empty(log.Entries);

            // The null value is kept under key "a", but it logs the single NO VALUE warning.
            var rewards = JsonConvert.DeserializeObject<RewardTable>("{\"k\":[\"a\"],\"v\":[null]}", Settings);
            // The entry b fails because "x" is not an int, and is skipped.
            var scores = JsonConvert.DeserializeObject<ScoreTable>("{\"k\":[\"a\",\"b\"],\"v\":[1,\"x\"]}", Settings);
            // The key "z" is not an int, so that entry is skipped as well. These two skipped
            // entries are the two expected errors.
            var ids = JsonConvert.DeserializeObject<Dictionary<int, int>>("{\"k\":[\"z\",2],\"v\":[1,2]}", Settings);

            Assert.True(optional.ContainsKey("a") && rewards.ContainsKey("a"));
            Assert.Single(log.Entries, e => e.Type == LogType.Warning && e.Message.Contains("NO VALUE"));
            Assert.Equal(new[] { "a" }, scores.Keys.ToArray());
            Assert.Equal(new[] { 2 }, ids.Keys.ToArray());
            Assert.Equal(2, log.Entries.Count(e => e.Type == LogType.Error));
        }
    }
}
