// The older generation's leaderboards (leaderboard://v4/... | /kg/service/v3/leaderboard/...), for the app's "leaderboards"
// of the data file: {id: {sortingType "DESC" (highest first, the default) or "ASC", seasonStartTime (ms), seasonLengthSec
// (0: one endless season)}}. Scores are kept per leaderboard and season: a reported score keeps the player's best, an
// accumulated one adds to it. Ranks are 1-based; equal scores share a rank, in the order the players reached them.
// seasonSeq 0 asks for the running season, -1 for the one before. Ranking properties are kept per player.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class KGLeaderboardArea
    {
        public static void Register(KGServiceRoutes.Routes routes)
        {
            var state = routes.State;
            routes.Add("leaderboard://v4/reportScore", "v3/leaderboard/score/report", (call, app, playerId) =>
                Report(state, call, app, playerId, "score", (board, old, value) => Better(board, value, old) ? value : old));
            routes.Add("leaderboard://v4/accumulateScore", "v3/leaderboard/score/accumulate", (call, app, playerId) =>
                Report(state, call, app, playerId, "delta", (board, old, value) => old + value));
            routes.Add("leaderboard://v4/putProperty", "v3/leaderboard/putProperty", (call, app, playerId) =>
            {
                if (!(call.Body["property"] is JsonObject property))
                    return new ApiReply(400, "property is missing");
                var key = $"{call.AppId}|{playerId}";
                if (!state.RankingProperties.TryGetValue(key, out var properties))
                    state.RankingProperties[key] = properties = new JsonObject();
                foreach (var pair in property)
                    properties[pair.Key] = pair.Value?.DeepClone();
                return ApiReply.Ok(new JsonObject());
            });
            routes.Add("leaderboard://v4/getRank", "v3/leaderboard/rank/get", (call, app, playerId) => WithBoard(call, app, (board, season) =>
            {
                var ranked = Ranked(state, call, board, season);
                var index = ranked.FindIndex(r => r.PlayerId == playerId);
                if (index < 0)
                    return new ApiReply(404, "the player has no score in this season");
                var entry = Entry(state, call, ranked, index, true);
                entry["cardinality"] = ranked.Count;
                return ApiReply.Ok(entry);
            }));
            routes.Add("leaderboard://v4/getRankedScores", "v3/leaderboard/rank/getList", (call, app, playerId) => WithBoard(call, app, (board, season) =>
            {
                var ranked = Ranked(state, call, board, season);
                long from = KGServiceRoutes.Long(call, "fromRank", 1), to = KGServiceRoutes.Long(call, "toRank", ranked.Count);
                if (from < 1 || to < from)
                    return new ApiReply(400, "wrong rank range");
                var scores = new JsonArray();
                for (var position = from; position <= to && position <= ranked.Count; position++)
                    scores.Add(Entry(state, call, ranked, (int)position - 1, true));
                return ApiReply.Ok(new JsonObject { ["scores"] = scores, ["cardinality"] = ranked.Count });
            }));
            routes.Add("leaderboard://v4/getScores", "v3/leaderboard/score/getList", (call, app, playerId) => WithBoard(call, app, (board, season) =>
            {
                var asked = KGServiceRoutes.List(call, "playerIds");
                var ranked = Ranked(state, call, board, season);
                var scores = new JsonArray(Enumerable.Range(0, ranked.Count).Where(i => asked.Contains(ranked[i].PlayerId))
                    .Select(i => (JsonNode)Entry(state, call, ranked, i, false)).ToArray());
                return ApiReply.Ok(new JsonObject { ["scores"] = scores, ["sortingType"] = SortingType(board) });
            }));
        }

        private static string SortingType(JsonObject board) => ((string)board["sortingType"])?.ToUpperInvariant() == "ASC" ? "ASC" : "DESC";

        private static bool Better(JsonObject board, long score, long than) => SortingType(board) == "ASC" ? score < than : score > than;

        /// <summary>The running season: 1 from seasonStartTime on, one more each seasonLengthSec.</summary>
        private static long CurrentSeason(JsonObject board)
        {
            var length = KGServiceRoutes.Number(board["seasonLengthSec"], 0) * 1000L;
            var start = KGServiceRoutes.Number(board["seasonStartTime"], 0);
            return length <= 0 ? 1 : (PlayerState.Now - start) / length + 1;
        }

        private static ApiReply WithBoard(ApiCall call, JsonObject app, System.Func<JsonObject, long, ApiReply> then)
        {
            if (!((app["leaderboards"] as JsonObject)?[call["leaderboardId"] ?? ""] is JsonObject board))
                return new ApiReply(404, "no such leaderboard");
            var seasonSeq = KGServiceRoutes.Long(call, "seasonSeq");
            return then(board, seasonSeq > 0 ? seasonSeq : CurrentSeason(board) + seasonSeq);
        }

        private static ApiReply Report(KGGameState state, ApiCall call, JsonObject app, string playerId, string key,
            System.Func<JsonObject, long, long, long> combine) => WithBoard(call, app, (board, season) =>
            {
                if (!long.TryParse(call[key], out var value))
                    return new ApiReply(400, key + " is missing");
                var boardKey = $"{call.AppId}|{call["leaderboardId"]}|{season}";
                if (!state.Scores.TryGetValue(boardKey, out var scores))
                    state.Scores[boardKey] = scores = new Dictionary<string, KGGameState.Score>();
                if (!scores.TryGetValue(playerId, out var score))
                    scores[playerId] = new KGGameState.Score { Value = value, Time = PlayerState.Now };
                else if (combine(board, score.Value, value) != score.Value)
                {
                    score.Value = combine(board, score.Value, value);
                    score.Time = PlayerState.Now;
                }
                return ApiReply.Ok(new JsonObject());
            });

        private static List<(string PlayerId, KGGameState.Score Score)> Ranked(KGGameState state, ApiCall call, JsonObject board, long season)
        {
            if (!state.Scores.TryGetValue($"{call.AppId}|{call["leaderboardId"]}|{season}", out var scores))
                return new List<(string, KGGameState.Score)>();
            var ascending = SortingType(board) == "ASC";
            return scores.Select(s => (s.Key, s.Value)).OrderBy(s => ascending ? s.Value.Value : -s.Value.Value).ThenBy(s => s.Value.Time).ToList();
        }

        private static JsonObject Entry(KGGameState state, ApiCall call, List<(string PlayerId, KGGameState.Score Score)> ranked, int index, bool withRank)
        {
            var (playerId, score) = ranked[index];
            state.RankingProperties.TryGetValue($"{call.AppId}|{playerId}", out var properties);
            var entry = new JsonObject { ["playerId"] = playerId, ["score"] = score.Value, ["property"] = properties?.DeepClone() ?? new JsonObject() };
            if (withRank)
                entry["rank"] = ranked.TakeWhile(r => r.Score.Value != score.Value).Count() + 1;
            return entry;
        }
    }
}
