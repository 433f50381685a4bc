/*
 * Keeps three score boards in memory, loaded first from the cache provider and then refreshed from
 * the leaderboard service when their timers run out. Each board has a two-minute timer, and its
 * cache key is the lowercase board name. LoadData picks the shown board and may refetch it, adding
 * the player's own rows when they fall below the top ten. Campaign status has its own
 * fifteen-second timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace FreeTheFruit.Core
{
	public class LeaderboardViewModel
	{
		public Dictionary<LeaderboardType, Score[]> ScoresData { get; private set; }

		readonly LeaderboardService service;
		readonly ICacheDataProvider cache;
		readonly Dictionary<LeaderboardType, CacheExpiry> cacheExpiry;
		readonly CacheExpiry campaignStatusExpiry;
		CampaignStatus campaignStatus;

		public LeaderboardType SelectedKey { get; set; }

		public LeaderboardViewModel(ICacheDataProvider cache)
		{
			cacheExpiry = new Dictionary<LeaderboardType, CacheExpiry> 
			{
				{ LeaderboardType.ThisWeek, new CacheExpiry(LeaderboardType.ThisWeek.ToString().ToLower(), TimeSpan.FromMinutes(2)) },
				{ LeaderboardType.LastWeek, new CacheExpiry(LeaderboardType.LastWeek.ToString().ToLower(), TimeSpan.FromMinutes(2)) },
				{ LeaderboardType.AllTime, new CacheExpiry(LeaderboardType.AllTime.ToString().ToLower(), TimeSpan.FromMinutes(2)) }
			};

			campaignStatusExpiry = new CacheExpiry("campaign_status", TimeSpan.FromSeconds(15));
			this.cache = cache;
			service = new LeaderboardService();
			// Every board starts as an empty array, so Scores can be read before Init or any load.
			ScoresData = new Dictionary<LeaderboardType, Score[]>
			{
				{ LeaderboardType.ThisWeek, new Score[0] },
				{ LeaderboardType.LastWeek, new Score[0] },
				{ LeaderboardType.AllTime, new Score[0] },
			};
		}

		public void Init()
		{
			LeaderboardType[] values = { LeaderboardType.ThisWeek, LeaderboardType.LastWeek, LeaderboardType.AllTime };

			foreach(var key in values)
			{
				var cacheKey = key.ToString().ToLower();
				// These lowercase names match the keys LoadData writes under, and a cache miss
				// gives an empty board.
				ScoresData[key] = cache.Get<Score[]>(cacheKey) ?? new Score[0];
			}
		}
		
		public Score[] Scores { 
			get
			{
				return ScoresData[SelectedKey];
			}
		}

		public async Task ReloadData(LeaderboardType type)
		{
			// Clears the timestamp of all three boards, not only type.
			foreach(var data in cacheExpiry) 
				data.Value.LastUpdated = null;

			await LoadData(type);
		}

		public async Task LoadData(LeaderboardType type)
		{
			// Set before the expiry check, so Scores follows type even when nothing is fetched.
			SelectedKey = type;

			if(cacheExpiry[type].IsExpired)
			{		
				// Stamped before the await, so the timestamp stays set even when the fetch returns
				// null.
				cacheExpiry[type].LastUpdated = DateTime.Now;

				var data = await FetchData(type);

				if(data != null)
				{
					if(!string.IsNullOrEmpty(AppSettings.FacebookID))
					{
						var ranking = await service.Ranking(type);
						if(ranking != null)
						{
							// has ranking outside top 10
							if(ranking.Any(x => x.rank > 10))
							{
								var currentList = data.ToList();

								// Only the ranks below the top ten are appended: ranks 9 to 13
								// add 11, 12 and 13.
								currentList.AddRange(ranking.Where(x => x.rank > 10));
								data = currentList.ToArray();
							}
						}
					}

					ScoresData[type] = data;

					cache.Set(cacheExpiry[type].Key, data, cacheExpiry[type].Duration);
				}
			}
		}

		async Task<Score[]> FetchData(LeaderboardType type)
		{
			switch(type)
			{
				case LeaderboardType.AllTime:
					return await service.AllTime();

				case LeaderboardType.LastWeek:
					return await service.LastWeek();

				case LeaderboardType.ThisWeek:
					return await service.ThisWeek();

				default:
					return new Score[0];
			}
		}

		public async Task<CampaignStatus> Campaign(bool showAlert = false)
		{
			// showAlert forces a fetch. A null result is still stored and returned, and it leaves
			// the timer unstamped.
			if(campaignStatusExpiry.IsExpired || showAlert) {

				campaignStatus = await service.Campaign();

				if(campaignStatus != null) {
					campaignStatusExpiry.LastUpdated = DateTime.Now;

					Millipede.Core.Logger.Debug("Campaign", "{0} {1} {2}", campaignStatus.ServerTime.ToDate(), campaignStatus.CampaignClosed, campaignStatus.CouponsClosed);
				}
			}

			return campaignStatus;
		}
	}
}
