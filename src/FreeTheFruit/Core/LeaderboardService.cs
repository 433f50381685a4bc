/*
 * Fetches leaderboard scores and campaign status from the game's API and turns each JSON response
 * into objects. Each method sends an HTTP GET and then deserializes the reply. A
 * FlurlHttpException is reported to analytics and the method returns null, so callers must treat
 * null as a failed request.
 */
using System.Threading.Tasks;
using Flurl.Http;

namespace FreeTheFruit.Core
{
	public class LeaderboardService
	{
		public LeaderboardService()
		{
		}

		public async Task<Score[]> AllTime()
		{
			try
			{
				var response = await Api.Url("leaderboard/alltime").GetAsync();
				return await Api.DeserializeJson<Score[]>(response);
			}
			catch(FlurlHttpException ex)
			{
				// Only FlurlHttpException is caught, so any other exception reaches the awaiting
				// caller.
				Analytics.Instance.TrackError(ex);
			}
			return null;
        }

		public async Task<Score[]> LastWeek()
		{
			try
			{
				var response = await Api.Url("leaderboard/lastweek").GetAsync();
				return await Api.DeserializeJson<Score[]>(response);
			}
			catch (FlurlHttpException ex)
			{
                Analytics.Instance.TrackError(ex);
            }
            return null;
		}

		public async Task<Score[]> ThisWeek()
		{
			try
			{
				var response = await Api.Url("leaderboard/thisweek").GetAsync();
				return await Api.DeserializeJson<Score[]>(response);
			}
			catch (FlurlHttpException ex)
			{
                Analytics.Instance.TrackError(ex);
            }
            return null;
		}

		public async Task<CampaignStatus> Campaign()
		{
			try
			{
				var response = await Api.Url("leaderboard/campaign").GetAsync();
				return await Api.DeserializeJson<CampaignStatus>(response);
			}
			catch (FlurlHttpException ex)
			{
                Analytics.Instance.TrackError(ex);
			}
            return null;
		}

		public async Task<Score[]> Ranking(LeaderboardType leaderboardType)
		{
			try
			{
				// The leaderboard is chosen by the enum member's name, lowercased, as the query
				// value, and this request goes through UrlWithToken instead of Url.
				var type = leaderboardType.ToString().ToLower();
				var response = await Api.UrlWithToken("players/ranking?leaderboard={0}", type).GetAsync();
				return await Api.DeserializeJson<Score[]>(response);
            }
            catch (FlurlHttpException ex)
            {
                Analytics.Instance.TrackError(ex);
            }
            return null;
        }
	}
}
