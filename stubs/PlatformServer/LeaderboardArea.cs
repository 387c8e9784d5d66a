// Leaderboards: a reported score keeps the player's best, an accumulated one adds to it, properties are kept per player
// (and subkey); ranks are 1-based, by score from the highest (equal scores by who reached them first). Season 0 is the
// running season; other seasons hold no scores.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class LeaderboardArea
    {
        public static void Register(Api api, PlayerState state)
        {
            api.Add("leaderboard://v4/reportScore", "POST", "v5/leaderboard/score/report", call => Score(state, call, "score", (old, value) => old > value ? old : value));
            api.Add("leaderboard://v4/accumulateScore", "POST", "v5/leaderboard/score/accumulate", call => Score(state, call, "delta", (old, value) => old + value));
            api.Add("leaderboard://v4/putProperty", "POST", "v5/leaderboard/putProperty", call => WithPlayer(state, call, player =>
            {
                var key = $"{call.AppId}|{player.PlayerId}|{call["subkey"]}";
                if (!state.Properties.TryGetValue(key, out var properties))
                    state.Properties[key] = properties = new JsonObject();
                foreach (var pair in call.Body["property"] as JsonObject ?? new JsonObject())
                    properties[pair.Key] = pair.Value?.DeepClone();
                return ApiReply.Ok(new JsonObject());
            }));
            api.Add("leaderboard://v4/getRank", "POST", "v5/leaderboard/rank/get", call => WithPlayer(state, call, player =>
            {
                var ranked = Ranked(state, call);
                var index = ranked.FindIndex(r => r.Key == player.PlayerId);
                if (index < 0)
                    return new ApiReply(406, "no score of the player");
                var entry = Entry(state, call, ranked[index], index + 1);
                entry["cardinality"] = ranked.Count;
                return ApiReply.Ok(entry);
            }));
            // scores of the players asked, highest first; the client numbers them
            api.Add("leaderboard://v4/getScores", "POST", "v5/leaderboard/score/getList", call => WithPlayer(state, call, player =>
            {
                var asked = PlayerState.List(call, "playerIds");
                var scores = new JsonArray(Ranked(state, call).Where(r => asked.Contains(r.Key)).Select(r => (JsonNode)Entry(state, call, r, null)).ToArray());
                return ApiReply.Ok(new JsonObject { ["scores"] = scores });
            }));
            api.Add("leaderboard://v4/getRankedScores", "POST", "v5/leaderboard/rank/getList", call => WithPlayer(state, call, player =>
            {
                var ranked = Ranked(state, call);
                long from = PlayerState.Long(call, "fromRank", 1), to = PlayerState.Long(call, "toRank", ranked.Count);
                if (from < 1 || to < from)
                    return new ApiReply(400, "wrong rank range");
                var scores = new JsonArray();
                for (var rank = from; rank <= to && rank <= ranked.Count; rank++)
                    scores.Add(Entry(state, call, ranked[(int)rank - 1], (int)rank));
                return ApiReply.Ok(new JsonObject { ["scores"] = scores, ["cardinality"] = ranked.Count });
            }));
        }

        private static ApiReply WithPlayer(PlayerState state, ApiCall call, System.Func<PlayerState.Player, ApiReply> then) =>
            AuthArea.Locked(state, () =>
            {
                var player = state.PlayerOfCall(call);
                if (player == null)
                    return new ApiReply(401, "unknown player");
                return string.IsNullOrEmpty(call["leaderboardId"]) && call.Body["property"] == null
                    ? new ApiReply(400, "leaderboardId is missing") : then(player);
            });

        private static ApiReply Score(PlayerState state, ApiCall call, string key, System.Func<long, long, long> combine) =>
            WithPlayer(state, call, player =>
            {
                var boardKey = $"{call.AppId}|{call["leaderboardId"]}|{call["subkey"]}";
                if (!state.Scores.TryGetValue(boardKey, out var board))
                    state.Scores[boardKey] = board = new Dictionary<string, long>();
                var value = PlayerState.Long(call, key);
                board[player.PlayerId] = board.TryGetValue(player.PlayerId, out var old) ? combine(old, value) : value;
                return ApiReply.Ok(new JsonObject());
            });

        private static List<KeyValuePair<string, long>> Ranked(PlayerState state, ApiCall call)
        {
            if (PlayerState.Long(call, "seasonSeq") != 0 || !state.Scores.TryGetValue($"{call.AppId}|{call["leaderboardId"]}|{call["subkey"]}", out var board))
                return new List<KeyValuePair<string, long>>();
            return board.Select((pair, order) => (pair, order)).OrderByDescending(p => p.pair.Value).ThenBy(p => p.order).Select(p => p.pair).ToList();
        }

        private static JsonObject Entry(PlayerState state, ApiCall call, KeyValuePair<string, long> score, int? rank)
        {
            state.Properties.TryGetValue($"{call.AppId}|{score.Key}|{call["subkey"]}", out var properties);
            var entry = new JsonObject { ["playerId"] = score.Key, ["score"] = score.Value, ["properties"] = properties?.DeepClone() ?? new JsonObject() };
            if (rank != null)
                entry["rank"] = rank.Value;
            return entry;
        }
    }
}
