/*
 * Builds friend rankings from the first ten registered friends returned by NZMidaVexAPI, giving
 * them consecutive ranks and falling scores. Both methods fill a response captured by the closure
 * and call back from inside the RequestRegisteredFriends callback, so the result arrives after the
 * method has returned; both report seasonSeq 1.
 */
using System;
using System.Collections.Generic;
using Midavex.Base;

namespace Midavex.Impl.Unity
{
	public class NZObnenixFriendLeaderboard
	{
        public static void LoadFriendRankings(string leaderboardId, Action<NZResult, NZObnenixFriendRankingResponse> callback)
        {
            var rankingResponse = new NZObnenixFriendRankingResponse();
            rankingResponse.seasonSeq = 1;
            rankingResponse.friendRankingInfos = new List<NZObnenixFriendRankingInfo>();

            NZMidaVexAPI.RequestRegisteredFriends(0, 10, (NZResult result, NZObnenixFriendsResponse friends) =>
            {
                int order = 1;
                foreach (var friendInfo in friends.friendInfoList)
                {
                    var info = new NZObnenixFriendRankingInfo();
                    info.friendInfo = friendInfo;
                    info.isLocalPlayer = false;
                    // order++ yields the rank before it increments, so the score uses the
                    // incremented value: the first friend gets rank 1 and score 98, the second
                    // rank 2 and score 97, so score is 99 minus rank.
                    info.ranking = order++;
                    info.score = 100 - order;
                    rankingResponse.friendRankingInfos.Add(info);
                }

                // The result from RequestRegisteredFriends is not checked; this callback reports
                // 200 with an empty message.
                callback(new NZResult(200, ""), rankingResponse);
            });
        }

        public static void LoadFriendLastSeasonRankings(string leaderboardId, Action<NZResult, NZObnenixFriendRankingResponse> callback)
        {
            var rankingResponse = new NZObnenixFriendRankingResponse();
            rankingResponse.seasonSeq = 1;
            rankingResponse.friendRankingInfos = new List<NZObnenixFriendRankingInfo>();

            NZMidaVexAPI.RequestRegisteredFriends(0, 10, (NZResult result, NZObnenixFriendsResponse friends) =>
            {
                int order = 1;
                foreach (var friendInfo in friends.friendInfoList)
                {
                    var info = new NZObnenixFriendRankingInfo();
                    info.friendInfo = friendInfo;
                    info.isLocalPlayer = false;
                    info.ranking = order++;
                    info.score = 100 - order;
                    rankingResponse.friendRankingInfos.Add(info);
                }

                callback(new NZResult(200, ""), rankingResponse);
            });
        }
	}
}
