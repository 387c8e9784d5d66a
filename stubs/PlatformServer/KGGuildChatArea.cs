// The guild chat link of the older generation (Midavex.Impl): guildchat://v3/chat/sendLink | v3/guildchat/chat/sendLink
// {appId, playerId, worldId, guildId, templateId, extra?, linkVersion?}. The sender must be an Obnenix player of the app;
// world, guild and template ids are positive numbers. Sent links are kept in the order sent.
using System.Text.Json.Nodes;

namespace PlatformServer
{
    public static class KGGuildChatArea
    {
        public static void Register(Api api, KGSocialState state)
        {
            KGApi.Of(api).Add("guildchat://v3/chat/sendLink", "v3/guildchat/chat/sendLink", call => state.Locked(() =>
                {
                    var user = state.ObnenixUserOf(state.Caller(call, "playerId"));
                    if (user == null)
                        return new ApiReply(401, "not an Obnenix player of the app");
                    foreach (var key in new[] { "worldId", "guildId", "templateId" })
                        if (!long.TryParse(call[key], out var id) || id <= 0)
                            return new ApiReply(400, "invalid " + key);
                    var sent = call.Body.DeepClone().AsObject();
                    sent["sender"] = user;
                    state.GuildMessages.Add(sent);
                    return ApiReply.Ok(new JsonObject());
                }));
        }
    }
}
