using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace LordeVio.Tests
{
    public class DataTests
    {
        [Fact]
        public void DataMapRules()
        {
            DataMap map = new DataMap();
            map.Set("kept", "first", true, true);
            // With the third argument false, an existing value is left alone, so "kept" stays
            // "first".
            map.Set("kept", "second", false, true);
            // An empty string with the last argument false, a null, and an empty map are each left
            // out or removed, as the checks below show.
            map.Set("empty", "", true, false);
            map.Set("gone", "value", true, true);
            map.Set("gone", null, true, true);
            map.Set("emptyMap", new DataMap(), true, true);
            Assert.Equal("first", map.Get("kept", ""));
            Assert.False(map.ContainsKey("empty"));
            Assert.False(map.ContainsKey("gone"));
            Assert.False(map.ContainsKey("emptyMap"));

            // deltas: what is missing or different, not what is the same
            DataMap newer = new DataMap();
            newer.Set("kept", "first", true, true);
            newer.Set("changed", 2, true, true);
            newer.Set("added", true, true, true);
            map.Set("changed", 1, true, true);
            // "kept" is equal in both maps, so it is left out.
            Assert.Equal("{\"changed\":2,\"added\":true}", map.GetDeltas(newer).Stringify());

            // payload: protected keys hidden, data/ keys and the data map under data, the rest at the top
            DataMap nested = new DataMap();
            nested.Set("inner", 1, true, true);
            // The URL given to the post does not appear in its payload.
            Post post = new Post("event", "http://127.0.0.1/tracker");
            post.Set("data/event_name", "Opened", true, true);
            post.Set("data", nested, true, true);
            Assert.Equal("{\"action\":\"event\",\"data\":{\"event_name\":\"Opened\",\"inner\":1}}", post.GetFormattedPayload());

            // read back from its string, a nested map is a map again
            Assert.Equal(1, new Post(post.Stringify()).GetNested("data").Get("inner", 0));

            // another thread's changes while the payload, deltas and combined map are made
            Thread writer = new Thread(delegate () { for (int i = 0; i < 100000; i++) { post.Set("data/key" + i % 10, i, true, true); post.RemoveKey("data/key" + (i + 5) % 10); } });
            writer.Start();
            while (writer.IsAlive)
            {
                post.GetFormattedPayload();
                map.GetDeltas(post);
                new DataMap().CombineWithDataMap(post);
            }
        }

        [Fact]
        public void DataPointsAreCollectedAgainOnlyWhenStale()
        {
            DataDirector.InitializeCache(false);
            bool ready;

            // once a session: a value already collected is kept
            DataDirector.SetCacheValue("platform", "kept");
            Assert.Equal("kept", DataDirector.GetDataPoint(null, "platform", out ready));
            DataDirector.ResetCollection("platform");
            // After the reset the platform is collected again, which assumes a Windows host.
            Assert.Equal("windows", DataDirector.GetDataPoint(null, "platform", out ready));

            // every time: collected again on each call
            DataDirector.SetCacheValue("usertime", 1L);
            Assert.NotEqual(1L, DataDirector.GetDataPoint(null, "usertime", out ready));

            // still being collected: not ready until it arrives or times out
            DataDirector.PrepareForAsyncCollection("location", 10);
            Assert.Null(DataDirector.GetDataPoint(null, "location", out ready));
            Assert.False(ready);
            // A timeout of -1 has already passed, so the point counts as ready.
            DataDirector.PrepareForAsyncCollection("location", -1);
            DataDirector.GetDataPoint(null, "location", out ready);
            Assert.True(ready);

            // An unknown point gives null but counts as ready, so nothing waits on it.
            Assert.Null(DataDirector.GetDataPoint(null, "no_such_point", out ready));
            Assert.True(ready);
        }
    }
}
