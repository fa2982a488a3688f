// Stand-in for the company's web API: the race (LAN battle) modes the race mode screen lists, from raceModes.json.
using System.Text.Json.Nodes;

namespace WebApi
{
    public sealed partial class Server
    {
        private Reply RaceModeList(Req r) => Reply.Ok(LoadData("raceModes.json") as JsonArray ?? new JsonArray());
    }
}
